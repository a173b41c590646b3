using UnityEngine;

/// <summary>
/// Button:StartServer
/// wechselt die Maske auf; ServerLobby
/// </summary>
public class BtnStartServer : MonoBehaviour {
	[SerializeField]
	private GameObject serverLobby;
	[SerializeField]
	private GameObject startMenu;
		
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Raises the click event.
	/// PlayerPrefs StartServer Werte auf die Playerprefs
	/// zeigt die ServerLobby
	/// versteckt das Startmenü
	/// </summary>
	void OnClick () {
		
		// Any value other than empty or "-" lets BtnJoinServer open the lobby.
		PlayerPrefs.SetString ("actualServer", "localhost");
		PlayerPrefs.Save();
		
		serverLobby.SetActive(true);
		startMenu.SetActive(false);
	}
}
