using UnityEngine;

public class CFX_AutodestructWhenNoChildren : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// Also destroys at once if it starts with no children.
		if (transform.childCount == 0) Destroy(gameObject);
	}
}
