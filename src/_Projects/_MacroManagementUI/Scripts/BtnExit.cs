using UnityEngine;

public class BtnExit : MonoBehaviour {
	
	// Some replacement for the ESC Key, will close the game...
	void OnClick()
	{
		// Application.Quit is ignored in the editor, so only a built player closes.
		Application.Quit ();
	}
}
