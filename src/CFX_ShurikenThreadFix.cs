using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour {

	ParticleSystem[] systems;

	// Use this for initialization
	void OnEnable () {
		//Restart all systems to fix the thread bug
		systems = GetComponentsInChildren<ParticleSystem>();		
		foreach (var ps in systems) {
			ps.Stop(true);
			ps.Clear(true);						
		}		
		StartCoroutine("WaitFrame");  
	}
	
	IEnumerator WaitFrame() {
		// Waits one frame after Stop and Clear before replaying every child system.
		yield return null;
		foreach (var ps in systems) {
			ps.Play(true);						
		}
	}
}
