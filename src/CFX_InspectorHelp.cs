using UnityEngine;

public class CFX_InspectorHelp : MonoBehaviour {

	//Lock editing in the inspector
	public bool Locked;

	public string Title;
	//Helpbox text description
	public string HelpText;

	public int MsgType;

	/// <summary>
	/// Adds an inspector context-menu item that clears Locked.
	/// </summary>
	[ContextMenu("Unlock editing")]
	void Unlock()
	{
		Locked = false;
	}
}
