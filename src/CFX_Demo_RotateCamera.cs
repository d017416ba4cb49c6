/*
 * While the shared static rotating flag is set, orbits the object around rotationCenter on world
 * up at speed degrees per second.
 */
using UnityEngine;

public class CFX_Demo_RotateCamera : MonoBehaviour {

	public static bool rotating = true;

	public float speed = 30.0f;

	public Transform rotationCenter;

	// Update is called once per frame
	void Update () 
	{
		if (rotating)
		{	
			transform.RotateAround(rotationCenter.position, Vector3.up, speed * Time.deltaTime);			
		}
	}
}
