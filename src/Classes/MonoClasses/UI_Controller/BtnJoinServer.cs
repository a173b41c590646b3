using UnityEngine;

/// <summary>
/// Button:JoinServer
/// wechselt die Maske auf; ServerLobby
/// 
/// Alle Methoden benutzent "OnClick"
/// </summary>
public class BtnJoinServer : MonoBehaviour {
	[SerializeField]
	private GameObject serverLobby;
	[SerializeField]
	private GameObject startMenu;
	[SerializeField]
	private UIInput serverURL;	
	
	private UIButton uiButton;

	// Use this for initialization
	void Start () {
		uiButton = gameObject.GetComponent<UIButton>();
	}
	
	// Update is called once per frame
	void Update () {
		if(uiButton != null){
			// "-" is the value BtnLeaveServer stores for no server, so it is treated like an empty
			// field.
			uiButton.isEnabled = (
				serverURL.value != string.Empty && 
				serverURL.value != "-"
			);
		}
	}
	
	/// <summary>
	/// Raises the click event.
	/// zeigt die ServerLobby
	/// versteckt das Startmenü
	/// </summary>
	void OnClick () {
		Debug.Log ("actualServer:" + PlayerPrefs.GetString("actualServer"));
		// Checks the stored "actualServer" preference, not the input field, so an enabled button
		// can still do nothing.
		if (PlayerPrefs.GetString ("actualServer") == string.Empty ||
		    	PlayerPrefs.GetString ("actualServer") == "-") {
				    	return;
		}
		
		serverLobby.SetActive(true);
		startMenu.SetActive(false);
	}
}
