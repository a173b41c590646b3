using UnityEngine;

/// <summary>
/// Button:StartGame.
/// lädt das Spiellevel
/// </summary>
public class BtnStartGame : MonoBehaviour {
	[SerializeField]
	private GameObject serverLobby;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Raises the click event.
	/// StartGame Funktion des NetzwerkController wird aufgerufen
	/// die lokale Lobby versteckt und
	/// dafür das Spiel angezeigt werden
	/// </summary>
	void OnClick () {
		// NetworkMaster.Instance must exist. OnStartGame returns without loading when
		// disconnected.
		serverLobby.SetActive(false);
		NetworkMaster.Instance.OnStartGame();
	}	
}
