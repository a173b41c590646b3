using UnityEngine;

/// <summary>
/// Button:LeaveServer invokes the OnPlayerLeave method.
/// Herunterfahren des Servers
/// rüchwechsel auf das Hauptmenü
/// Verbindung abbrechen
/// </summary>
public class BtnLeaveServer : MonoBehaviour {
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
	/// PlayerLeaving
	/// da player verlässt
	/// 	serverLobby inaktiv
	/// 	startMenu aktiv
	/// 	playerpref auf none
	/// 	wenn client -> connection schließen
	/// 	wenn server -> server schließen
	/// </summary>
	void OnClick () {
		// The lobby is told about the leave while it is still active and before the connection
		// closes.
		serverLobby.GetComponent<ServerLobby>().OnPlayerLeave();
		
		// "-" is the marker the join button and the server list treat as no server.
		PlayerPrefs.SetString ("actualServer", "-");
		PlayerPrefs.Save();
		
		serverLobby.SetActive(false);
		startMenu.SetActive(true);
		
		if(Network.isClient){
			Network.CloseConnection(Network.connections[0], true);
		}
		if(Network.isServer){
			// The server drops buffered RPCs in all three groups before disconnecting, with a 500
			// ms notification timeout.
			Network.RemoveRPCsInGroup((int)GameSettings.NetGroup.General);
			Network.RemoveRPCsInGroup((int)GameSettings.NetGroup.ServerLobby);
			Network.RemoveRPCsInGroup((int)GameSettings.NetGroup.InGame);
			Network.Disconnect(500);
		}
	}
}
