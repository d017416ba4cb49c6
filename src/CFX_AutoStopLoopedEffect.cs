/*
 * Stops the particle effect and its children after effectDuration seconds from enable, and
 * disables any CFX_Demo_Translate on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour {

	public float effectDuration = 2.5f;
	float _durationLeft;

	// Use this for initialization
	void OnEnable () {
		_durationLeft = effectDuration;
	}

	// Update is called once per frame
	void Update () {
		// Once the time reaches zero, this check is false, so Stop runs only once per enable.
		if (_durationLeft > 0) {
			_durationLeft -= Time.deltaTime;
			if (_durationLeft <= 0) {
				GetComponent<ParticleSystem>().Stop(true);
				CFX_Demo_Translate translate = gameObject.GetComponent<CFX_Demo_Translate>();
				if (translate != null) translate.enabled = false;
			}
		}
	}
}
