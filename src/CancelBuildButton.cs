using UnityEngine;

/// <summary>
/// Has no behaviour of its own, because Start and Update are both empty.
/// </summary>
public class CancelBuildButton : MonoBehaviour 
{ 

    // Use this for initialization
    void Start () 
    {
                
        
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
