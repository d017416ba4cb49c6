/*
 * Gives the object a random starting orientation, then moves it each frame along its local axis.
 */
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour {

    public float speed = 30;
	public Vector3 rotation = Vector3.forward; 
	public bool gravity = false;
	public Vector3 axis = Vector3.forward;
	
	Vector3 dir;

	// Use this for initialization
	void Start () {	
		dir = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
		// Each component of rotation scales its random angle, so (0,0,1) randomizes only the Z
		// angle.
		dir.Scale(rotation);
		transform.localEulerAngles = dir;
	}
	
	// Update is called once per frame
	void Update () {
		transform.Translate(axis * speed * Time.deltaTime, Space.Self);
    }
}
