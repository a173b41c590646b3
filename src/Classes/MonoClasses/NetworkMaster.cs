using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Network master. 
/// Baut die Netzwerkverbindung auf
/// ruft klassen zum aufbauen der spiellobby auf
/// verwaltet eine Playerlist
/// </summary>
public class NetworkMaster : MonoBehaviour {
	/// <summary>
	/// Holds one reply to a server-info query: connection count, maximum connections, game status
	/// text and ping.
	/// </summary>
	public class ServerInfo {
		public int connectedPlayer;
		public int maxPlayers;
		public string status;
		public int ping;
	}
	
	public class PlayerData{
		public NetworkPlayer player;
		public string name;
		public Status status;
		public int spawnPoint;
		public string color;
		public string team;
		
		public enum Status{
			lobby,
			loading,
			waitingForGameStart,
			playing
		};
	}
	
	[SerializeField]
	private string disconnectedLevel = "StartMenu";
	[SerializeField]
	private string inGameLevel = "InGameMapview";
	/// <summary>
	/// Each level load uses the previous prefix plus one, so network views from an older level
	/// never share a prefix with the new one.
	/// </summary>
	private int lastLevelPrefix = 0;

	private BetterList<AFPlayer> afPlayers;
	
	//singelton
	private static NetworkMaster instance = null;
	
	//levelEngine
	private LevelEngine levelEngine;
	
	// ServerInfo
	private ServerInfo aServerInfo;
	/// <summary>
	/// Set by FetchServerInfo and cleared only when GetServerInfo hands out a reply, so a second
	/// connect is refused while one query is running.
	/// </summary>
	private bool isFetchingServerInfo = false;
	
	public static AFPlayer LocalPlayer {
		get { return localPlayer; }
	}

	private static AFPlayer localPlayer = null;
	
	/// <summary>
	/// Returns the first entry whose IsEnviroment is true, or null when no instance exists or no
	/// such entry is in the list.
	/// </summary>
	public static AFPlayer EnviromentPlayer{
		get{
			if (instance == null) {
				return null;
			}
			for(int i = 0; i < instance.afPlayers.size; i++){
				if(instance.afPlayers[i].IsEnviroment()){
					return instance.afPlayers[i];
				}
			}
			return null;
		}
	}
	
	public static NetworkMaster Instance {
		get { return instance; }
	}

	void Awake() {
		// DontDestroyOnLoad runs before the singleton check, so a duplicate is kept across loads
		// only until its own Destroy takes effect.
		DontDestroyOnLoad(this);
		networkView.group = GameSettings.NetGroup.General.GetHashCode();
		
		// The list is created before the singleton check, so OnDestroy of a duplicate still has a
		// list to clear.
		afPlayers = new BetterList<AFPlayer>();
		
		//singelton
		if(instance == null){
			instance = this;
		}else{
			Destroy(gameObject);
		}
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnDestroy(){
		// Only the registered instance clears the static field, so a destroyed duplicate leaves
		// the live singleton in place.
		if(instance == this){
			instance = null;
		}
		
		localPlayer = null;
		ClearPlayerList();
	}
	
	/// <summary>
	/// lädt für alle das Spielsklevel
	/// </summary>
	public void OnStartGame () {
		if(Network.peerType == NetworkPeerType.Disconnected){
			return;
		}
		
		// -1 limits connections to the number already open, so nobody new can join once the game
		// starts.
		Network.maxConnections = -1;
		
		// die Vor-Lobby leeren
		Network.RemoveRPCsInGroup(GameSettings.NetGroup.ServerLobby.GetHashCode());
		// die Spiel lobby leeren
		Network.RemoveRPCsInGroup(GameSettings.NetGroup.InGame.GetHashCode());
		
		// den Player auf loading stellen
		for (int i = 0; i < afPlayers.size; i++) {
			// Every entry goes to loading before the level RPC is sent; PlayerReady later moves
			// them on to waitingForGameStart.
			afPlayers[i].PStatus = AFPlayer.Status.loading;
		}		
		
		// AllBuffered also replays the load to peers that receive it later; the new prefix is the
		// last one plus one.
		networkView.RPC ("LoadLevel", RPCMode.AllBuffered, inGameLevel, lastLevelPrefix + 1);
	}

	/// <summary>
	/// beendet das Spiel für alle
	/// </summary>
	public void OnEndGame () {
		if(Network.peerType == NetworkPeerType.Disconnected){
			return;
		}
		
		// Alle message Löschen
		Network.RemoveRPCsInGroup((int)GameSettings.NetGroup.General);
		Network.RemoveRPCsInGroup((int)GameSettings.NetGroup.InGame);
		
		// Connectionstatus zurück aufs standartlevel
		if(Network.isClient){
			// On a client the only connection is the server, so index 0 is the server.
			Network.CloseConnection(Network.connections[0], true);
		}
		if(Network.isServer){
			Network.Disconnect(500);
		}
		
		DontDestroyOnLoad(this);
		// Called directly rather than as an RPC, so only this peer returns to the menu level.
		LoadLevel(disconnectedLevel, lastLevelPrefix + 1);
	}
	
	/// <summary>
	/// lädt ein Level aus dem LevelPrefix
	/// </summary>
	/// <param name="level">Level.</param>
	/// <param name="levelPrefix">Level prefix.</param>
	[RPC]
	public void LoadLevel(string level, int levelPrefix) {
		// Stored so that the next load, on any peer, counts on from the prefix the server chose.
		lastLevelPrefix = levelPrefix;

		// There is no reason to send any more data over the network on the default channel,
		// because we are about to load the level, thus all those objects will get deleted anyway
		Network.SetSendingEnabled(GameSettings.NetGroup.ServerLobby.GetHashCode(), false);
		Network.SetSendingEnabled(GameSettings.NetGroup.InGame.GetHashCode(), false);
		// We need to stop receiving because first the level must be loaded
		Network.isMessageQueueRunning = false;
		
		// Set the network level prefix
		Network.SetLevelPrefix (levelPrefix);
		
		// Load the level
		Application.LoadLevel(level);
		
		// levelEngine suchen
		levelEngine = ((LevelEngine)FindObjectOfType(typeof(LevelEngine)));
		
		// Let the tasty messages flow in!	
		Network.isMessageQueueRunning = true;
		// All network views loaded from a prefix will get a prefix applied
		// The prefix is set on the NetworkView component attached to the object
		Network.SetSendingEnabled(GameSettings.NetGroup.InGame.GetHashCode(), true);

	}

	/// <summary>
	/// fetch ServerInfo
	/// </summary>
	/// <returns>The server info pack and nill this; null while no reply has arrived.</returns>
	public ServerInfo GetServerInfo () {
		if (aServerInfo == null) return null;
		ServerInfo retVal = new ServerInfo ();
		retVal.connectedPlayer 	= aServerInfo.connectedPlayer;
		retVal.maxPlayers 		= aServerInfo.maxPlayers;
		retVal.status 			= aServerInfo.status;
		retVal.ping 			= aServerInfo.ping;

		aServerInfo = null;
		isFetchingServerInfo = false;
		return retVal;
	}

	/// <summary>
	/// ist der server busy?
	/// </summary>
	/// <returns><c>true</c>, if serverInfo was site, <c>false</c> otherwise.</returns>
	public bool IsFetchingServerInfo () {
		return isFetchingServerInfo;
	}

	/// <summary>
	/// fetch ServerInfo and call GetServerInfoCallback
	/// </summary>
	public void FetchServerInfo 	(string url, GameObject eventReceiver, string funcitionName) {
		if(Network.isServer) return;
		if(isFetchingServerInfo) return;
		isFetchingServerInfo = true;
		Network.Connect(url, GameSettings.serverPort);
	}

	/// <summary>
	/// wenn die verbindung aufgebaut wurde die ServerInfo anfragen
	/// </summary>
	void OnConnectedToServer () {
		// Only connections opened by FetchServerInfo ask for info; a normal join skips this.
		if (!isFetchingServerInfo)
			return;
		networkView.RPC ("GetServerInfo", RPCMode.Server);
	}

	[RPC]
	public void GetServerInfo (NetworkMessageInfo info) {
		// Answered by the server only, and only to the sender, with the status of the server's own
		// player entry.
		if (Network.isClient) return;
		
		networkView.RPC ("GetServerInfoCallback", info.sender, 
		                 Network.connections.Length,
		                 Network.maxConnections,
		                 GetGameStatus().ToString(),
		                 Network.GetLastPing(info.sender)
		                ); 
	}

	[RPC]
	public void GetServerInfoCallback (int connectedPlayer, 
	                                   int maxPlayers, 
	                                   string status, 
	                                   int ping) {
		aServerInfo 					= new ServerInfo ();
		aServerInfo.connectedPlayer 	= connectedPlayer;
		aServerInfo.maxPlayers 			= maxPlayers;
		aServerInfo.status 				= status;
		aServerInfo.ping 				= ping;
		
		// The connection existed only for this query, so it is closed as soon as the reply is
		// stored.
		Network.CloseConnection(Network.connections[0], true);
	}
	
	/// <summary>
	/// if disconnected, go back to startScreen
	/// </summary>
	void OnDisconnectedFromServer (){
		// Avoids reloading the menu when the peer is already in it.
		if (Application.loadedLevelName != disconnectedLevel) {
			Application.LoadLevel(disconnectedLevel);
		}
		
		// clear List
		ClearPlayerList();
		localPlayer = null;
	}
	
	/// <summary>
	/// löscht einen player, wenn er disconnected
	/// </summary>
	/// <param name="player">Player.</param>
	void OnPlayerDisconnected(NetworkPlayer player){
		// The player's network objects are destroyed first; the list entry is removed after.
		Network.DestroyPlayerObjects(player);
		
		RemovePlayer(player);
	}
	
	/// <summary>
	/// einen player auf "ready" stellen
	/// </summary>
	/// <param name="player">Player.</param>
	[RPC]
	public void PlayerReady (NetworkPlayer player) {
		// Every peer records the status; only the server decides whether the match can start.
		UpdatePlayerStatus(player, AFPlayer.Status.waitingForGameStart);
		// wenn alle ready sind, StarterSkript aufrufen
		if(Network.isServer){
			CheckReadyToStart();
		}
	}
	
	/// <summary>
	/// einen player auf "playing" stellen
	/// </summary>
	/// <param name="player">Player.</param>
	[RPC]
	public void PlayerPlaying (NetworkPlayer player) {
		 UpdatePlayerStatus(player, AFPlayer.Status.playing);
	}
	
	/// <summary>
	/// checks wether all players are readt to start the match
	/// </summary>
	private void CheckReadyToStart(){
		bool go = true;
		// wenn nicht alle "ready" sind, abbruch
		for(int i = 0; i < afPlayers.size; i++){
			// Every entry, including computer and environment players, must be
			// waitingForGameStart. With an empty list, go stays true.
			go &= (afPlayers[i].PStatus == AFPlayer.Status.waitingForGameStart);
		}
		// wenn alle ready sind, StarterSkript aufrufen
		if(go){
			// levelEngine suchen
			if(levelEngine == null){
				// A LevelEngine must exist in the loaded scene, otherwise the RPC call below has
				// nothing to call on.
				levelEngine = ((LevelEngine)FindObjectOfType(typeof(LevelEngine)));
			}
			
			// Server - Level ist bereit zum spielstart
			levelEngine.networkView.RPC("placePlayer", RPCMode.AllBuffered);
		}
	}

	/// <summary>
	/// Checks if is singleplayer.
	/// </summary>
	/// <value><c>true</c> if this play with all player local; otherwise, <c>false</c>.</value>
	public bool IsSingleplayer {
		// An empty list counts as singleplayer.
		get {
			for (int i = 0; i < afPlayers.size; i++) {
				if (!afPlayers[i].IsHandledByLocalClient ())
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Gets the AF player by the id.
	/// </summary>
	/// <returns>The AF player.</returns>
	/// <param name="ID">Identifier.</param>
	public AFPlayer GetAfPlayer(int id){
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == id)
				return afPlayers[index];
		}
		return null;
	}

	/// <summary>
	/// Gets the NW player string must be Network.player
	/// </summary>
	/// <returns>The nw player.</returns>
	/// <param name="nwPlayerStr">Nw player string.</param>
	public NetworkPlayer GetNwPlayer (string nwPlayerStr) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].NwPlayer.ToString() == nwPlayerStr)
				return afPlayers[index].NwPlayer;
		}
		Debug.Log ("Could not find correct NWPlayer!");
		return Network.player;
	}

	/// <summary>
	/// liste aller Computerspieler ohne toten.
	/// </summary>
	public AFPlayer[] GetComputerPlayer(){
		BetterList<AFPlayer> cPlayers = new BetterList<AFPlayer> ();
		for (int index = 0; index < afPlayers.size; index++) {
			// die menschen und die toten behalten wir nicht!!
			if(afPlayers[index].playerType != AFPlayer.Type.human && !afPlayers[index].IsEnviroment() &&
			   afPlayers[index].PStatus != AFPlayer.Status.dead){
				cPlayers.Add(afPlayers[index]);
			}
		}
		return cPlayers.ToArray();
	}
	
	/// <summary>
	/// liste aller Player
	/// </summary>
	public AFPlayer[] GetAllPlayer(){
		return afPlayers.ToArray();
	}

	/// <summary>
	/// Gets all team keys.
	/// </summary>
	/// <returns>The all team keys.</returns>
	/// <param name="includeEnviroment">If set to <c>true</c> include enviroment.</param>
	public int[] GetAllTeamKeys(bool includeEnviroment = false){
		List<int> teams = new List<int> ();
		for (int i = 0; i < afPlayers.size; i++) {
			if(!afPlayers[i].IsEnviroment() || includeEnviroment){
				if(!teams.Contains(afPlayers[i].TeamKey())){
					teams.Add(afPlayers[i].TeamKey());
				}
			}
		}
		return teams.ToArray();
	}
	
	/// <summary>
	/// array von Ally Players
	/// </summary>
	public AFPlayer[] GetAlliesOf(AFPlayer player){
		BetterList<AFPlayer> allies = new BetterList<AFPlayer> ();
		for (int index = 0; index < afPlayers.size; index++) {
			if(!afPlayers[index].IsEnemyOf(player)){
				allies.Add(afPlayers[index]);
			}
		}
		return allies.ToArray();
	}
		
	/// <summary>
	/// added einen neuen Umweltspieler
	/// </summary>
	public int AddEnviromentAFPlayerServer(){
		// Idempotent: returns the existing environment ID instead of adding a second environment
		// player.
		if(afPlayers.size > 0){
			foreach (AFPlayer afPlayer in afPlayers) {
				if(afPlayer.IsEnviroment()){
					// der Enviroment Spieler existiert bereits!
					return afPlayer.ID;
				}
			}
		}
		AFPlayer newPlayer = new AFPlayer ("Enviroment", Network.player);
		newPlayer.PStatus = AFPlayer.Status.lobby;
		newPlayer.playerType = AFPlayer.Type.enviroment;
		
		afPlayers.Add (newPlayer);
		return newPlayer.ID;
	}
	/// <summary>
	/// Clients replace any environment entry with one carrying the server's ID, so IDs match on
	/// every peer.
	/// </summary>
	[RPC]
	private void SetEnviromentPlayer(NetworkPlayer server, int playerID){
		// lösche vorhandenen Enviroment Spieler
		if(afPlayers.size > 0){
			for (int i = 0; i < afPlayers.size; i++) {
				if(afPlayers[i].IsEnviroment()){
					afPlayers.RemoveAt(i);
					// Steps back after RemoveAt so the entry that moved into slot i is checked
					// too.
					i--;
				}
			}
		}
		// Enviroment Spieler erstellen
		AFPlayer newPlayer = new AFPlayer ("Enviroment", server, playerID);
		newPlayer.PStatus = AFPlayer.Status.lobby;
		newPlayer.playerType = AFPlayer.Type.enviroment;
		
		afPlayers.Add (newPlayer);
	}
	
	/// <summary> 
	/// server - added einen neuen Computerspieler
	/// </summary>
	public int AddNewComputerServer (string playerName, AFPlayer.Type cType) {
		// Humans are refused with -1; they are added through AddNewPlayerServer.
		if(cType == AFPlayer.Type.human) return -1;

		// Computer players are created with the server's own NetworkPlayer, so they share it with
		// the host's entry.
		AFPlayer newPlayer = new AFPlayer (playerName, Network.player);
		newPlayer.PStatus = AFPlayer.Status.lobby;
		newPlayer.playerType = cType;
		
		afPlayers.Add (newPlayer);
		return newPlayer.ID;
	}
	
	[RPC]
	public void AddNewComputerClient (NetworkPlayer server, string playerName, int playerID, int cType) {
		// speichere den Spieler
		AFPlayer newPlayer = new AFPlayer (playerName, server, playerID);
		newPlayer.PStatus = AFPlayer.Status.lobby;
		newPlayer.playerType = (AFPlayer.Type)cType;
			
		afPlayers.Add (newPlayer);
	}
	
	/// <summary>
	/// server - fügt einen neuen Spieler hinzu
	/// </summary>
	public int AddNewPlayerServer (NetworkPlayer player, string playerName) {
		// speichere den Spieler
		AFPlayer newPlayer = new AFPlayer (playerName, player);
		newPlayer.PStatus = AFPlayer.Status.lobby;

		afPlayers.Add (newPlayer);
		
		// Only the first entry with this peer's NetworkPlayer becomes the local player.
		if(localPlayer == null && player == Network.player){
			localPlayer = newPlayer;
		}
		
		if(ServerLobby.Instance != null){
			ServerLobby.Instance.CreatePlayerRow(playerName, player);
		}
		
		return newPlayer.ID;
	}

	/// <summary>
	/// Only Client - ergänzt einen neuen Spieler zu seiner lokalen Liste
	/// </summary>
	[RPC]
	public void AddNewPlayerClient (NetworkPlayer player, string playerName, int playerID) {
		// speichere den Spieler
		AFPlayer newPlayer = new AFPlayer (playerName, player, playerID);
		newPlayer.PStatus = AFPlayer.Status.lobby;
		
		afPlayers.Add (newPlayer);
		
		if(localPlayer == null && player == Network.player){
			localPlayer = newPlayer;
		}
		
		if(ServerLobby.Instance != null){
			ServerLobby.Instance.CreatePlayerRow(playerName, player);
		}
	}

	/// <summary>
	/// overload int/NetworkPlayer entfernt den passenden AFPlayer aus der Liste
	/// </summary>
	/// <param name="player">NetworkPlayer.</param>
	[RPC]
	public void RemovePlayer (NetworkPlayer player) {
		// Removes only the first entry with this NetworkPlayer. On the server, the host's computer
		// and environment entries share it.
		for (int i = 0; i < afPlayers.size; i++) {
			if (afPlayers[i].NwPlayer == player) {
				afPlayers.RemoveAt(i);
				break;
			}
		}
		if(LocalPlayer != null && LocalPlayer.NwPlayer == player){
			localPlayer = null;
		}
	}
	
	/// <summary>
	/// overload int/NetworkPlayer entfernt den passenden AFPlayer aus der Liste
	/// </summary>
	/// <param name="ID">ID.</param>
	public void RemovePlayer (int ID) {
		for (int i = 0; i < afPlayers.size; i++) {
			if (afPlayers[i].ID == ID) {
				afPlayers.RemoveAt(i);
				return;
			}
		}
	}
	
	/// <summary>
	/// holt sich die PlayerData anhand des NetworkPlayer aus dem Liste der AFPlayers
	/// </summary>
	/// <returns>The player data.</returns>
	/// <param name="player">Player.</param>
	public AFPlayer GetPlayerData (NetworkPlayer player) {
		// Restricted to humans because computer and environment entries share the server's
		// NetworkPlayer.
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].NwPlayer == player && 
			   afPlayers[index].playerType == AFPlayer.Type.human){
				return afPlayers[index];
			}
		}
		return null;
	}

	/// <summary>
	/// syncronisiert einen geänderten Namen eines afPlayers
	/// </summary>
	public void UpdateAfPlayerName (int afPlayerID, string val) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == afPlayerID){
				afPlayers[index].PlayerName = val;
				return;
			}
		}
	}
		
	/// <summary>
	/// wird vom Server aufgerufen um den Status an der serverInfo wiederzugeben
	/// findet den Server in der AFPlayer Liste
	/// </summary>
	/// <returns>The game status.</returns>
	private AFPlayer.Status GetGameStatus () {
		// Clients always report playing. On the server, the first entry with its own NetworkPlayer
		// decides, so list order matters.
		if(Network.isClient){
			return AFPlayer.Status.playing;
		}
		for (int i = 0; i < afPlayers.size; i++) {
			if(afPlayers[i].NwPlayer == Network.player){
				return afPlayers[i].PStatus;
			}
		}
		return AFPlayer.Status.playing;
	}

	/// <summary>
	/// in der AfPlayerliste den Status aktualisieren
	/// </summary>
	/// <param name="player">Player.</param>
	/// <param name="val">Value.</param>
	private void UpdatePlayerStatus (NetworkPlayer player, AFPlayer.Status val) {
		for (int i = 0; i < afPlayers.size; i++) {
			// Updates every entry with this NetworkPlayer. On the server that includes the
			// computer and environment entries, so the host readying makes them ready too.
			if(afPlayers[i].NwPlayer == player)
				afPlayers[i].PStatus = val;
		}
	}

	/// <summary>
	/// syncronisiert ein geänderten Schwierigkeitsgrad(bzw ein umwandeln in einen anderen AF.Type) eines afPlayers
	/// </summary>
	public void UpdateComputerDifficulty (int afPlayerID, AFPlayer.Type val) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == afPlayerID){
				afPlayers[index].playerType = val;
				return;
			}
		}
	}
	/// <summary>
	/// syncronisiert ein geändertes SpawnPoint eines afPlayers (by Host)
	/// </summary>
	public void UpdatePlayerSpawnpoint (NetworkPlayer player, int val) {
		// The player must have a human entry; GetPlayerData returns null otherwise and .ID throws.
		UpdatePlayerSpawnpoint(GetPlayerData(player).ID, val);
	}
	/// <summary>
	/// syncronisiert ein geändertes SpawnPoint eines afPlayers (by Player)
	/// </summary>
	public void UpdatePlayerSpawnpoint (int afPlayerID, int val) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == afPlayerID){
				afPlayers[index].Spawnpoint = val;
				return;
			}
		}
	}
	/// <summary>
	/// syncronisiert ein geändertes Color eines afPlayers (by Host)
	/// </summary>
	public void UpdatePlayerColor (NetworkPlayer player, string val) {
		UpdatePlayerColor(GetPlayerData(player).ID, val);
	}
	/// <summary>
	/// syncronisiert ein geändertes Color eines afPlayers (by Player)
	/// </summary>
	public void UpdatePlayerColor (int afPlayerID, string val) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == afPlayerID){
				afPlayers[index].PColor = val;
				return;
			}
		}
	}
	/// <summary>
	/// syncronisiert ein geändertes Team eines afPlayers (by Host)
	/// </summary>
	public void UpdatePlayerTeam (NetworkPlayer player, int val) {
		UpdatePlayerTeam(GetPlayerData(player).ID, val);
	}
	/// <summary>
	/// syncronisiert ein geändertes Team eines afPlayers (by Player)
	/// </summary>
	public void UpdatePlayerTeam (int afPlayerID, int val) {
		for (int index = 0; index < afPlayers.size; index++) {
			if(afPlayers[index].ID == afPlayerID){
				afPlayers[index].TeamID = val;
				return;
			}
		}
	}
	
	/// <summary>
	/// räumt die Player List auf, falls man zurück ins Hauptmenü kommt
	/// </summary>
	private void ClearPlayerList () {
		if(afPlayers != null){
			afPlayers.Clear();
		}
	}
}
