using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Lobby for host and clients. It holds up to eight player rows that mirror the scene's PlayerSlot1
/// to PlayerSlot8. Rows are found by name: "PRow_" plus the NetworkPlayer for humans, "CRow_" plus
/// the id for computer players.
/// </summary>
public class ServerLobby : MonoBehaviour {

    [SerializeField]
    private NetworkMaster networkMaster;
    [SerializeField]
    private GameObject playerSlots;
    [SerializeField]
    private GameObject playerRowDummy;
    [SerializeField]
    private GameObject playerRowDummyForeign;
    [SerializeField]
    private GameObject playerRowDummyComputer;
    [SerializeField]
    private GameObject inputInput;
    [SerializeField]
    private Chat lobbyChat;
    [SerializeField]
    private GameObject btnStartServer;
    [SerializeField]
    private GameObject popupMap;
    [SerializeField]
    private Texture2D mapDefaultTex;
    [SerializeField]
    private UIPopupList plMission;
    [SerializeField]
    private UILabel labMissionDesc;

    private string serverURL;
    private int serverPort;

    private bool initialized;

    private GameObject[] playerRows;

    private void Awake()
    {
        // initialize server settings from file or create new file
        GameSettings.Init();
        // One entry per slot, indexed 0 to 7 for PlayerSlot1 to PlayerSlot8.
        playerRows =  new GameObject[8];
        // deactivate player rows
        playerRowDummy.SetActive(false);
        playerRowDummyForeign.SetActive(false);
        serverPort = GameSettings.serverPort;
        if ( networkMaster == null )
            networkMaster = GameObject.Find("_NetworkMaster").GetComponent<NetworkMaster>();
        if (instance == null)
            instance = this;
        
    }

    /// <summary>
    /// The first lobby to run Awake keeps the static instance; later ones do not replace it.
    /// </summary>
    private static ServerLobby instance = null;
    //Getter
    public static ServerLobby Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Chooses a role from the "actualServer" preference: "-" or empty means no server, "localhost"
    /// means host, and anything else is a server address to join. Then it fills the mission and map
    /// lists.
    /// </summary>
    private void Initialize()
    {
        // initialize lobby net group 
        // set all other network groups disabled for sending
        networkView.group = (int)GameSettings.NetGroup.ServerLobby;
        // Lobby and chat traffic stay enabled while in-game traffic is switched off.
        Network.SetSendingEnabled((int)GameSettings.NetGroup.ServerLobby, true);
        Network.SetSendingEnabled((int)GameSettings.NetGroup.Chat, true);
        Network.SetSendingEnabled((int)GameSettings.NetGroup.InGame, false);

        // set maxconnection variable
        Network.maxConnections = GameSettings.maxPlayer;

        // deactivate chat input
        inputInput.SetActive( false );

        serverURL = PlayerPrefs.GetString("actualServer");
        if (serverURL == "-" || serverURL == string.Empty)
        {
            lobbyChat.AddNewSystemMessage("NM-NSS"); // no Server to connect 
            initialized = true;
            return;
        }
        else if (serverURL == "localhost")
        {
            Network.InitializeServer(GameSettings.maxPlayer, serverPort, false);

            // activate start server button
            btnStartServer.SetActive(true);
            // activate map popup list to select a map
            popupMap.GetComponent<UIButton>().isEnabled = true; 
            // activate mission popup list to select a mission
            plMission.gameObject.GetComponent<UIButton>().isEnabled = true;

            // deactivate player slot type toggle and activate the lobby player slot by default
            playerSlots.transform.FindChild( "PlayerSlot1Type" ).gameObject.SetActive( false );
            // On the host, slot 1 is always the host's own slot, so it is shown as open and has no
            // type toggle.
            playerSlots.transform.FindChild( "PlayerSlot1BG" ).GetComponent<UISprite>().spriteName = "frame_3px";
            // activate all other player slot type toggles and set the player slots open
            for ( int i = 2; i < 9; i++ )
            {
                Transform player = playerSlots.transform.FindChild("PlayerSlot" + i + "Type");
                player.gameObject.SetActive(true);
                player.GetComponent<UIToggleSpriteList>().SelectedIndex = 0; 
                playerSlots.transform.FindChild( "PlayerSlot" + i + "BG" ).GetComponent<UISprite>().spriteName = "frame_3px";
            }

            // lobby is initialized
            initialized = true;
        }
        else // join server
        {
            // System messages are a key followed by '|'-separated arguments.
            lobbyChat.AddNewSystemMessage("NM-T2C|" + serverURL + "|" + serverPort);
            Network.Connect(serverURL, serverPort);  

            // deactivate start server button
            btnStartServer.SetActive(false);
            // deactivate map popup list to select a map
            popupMap.GetComponent<UIButton>().isEnabled = false;
            // deactivate mission popup list to select a mission
            plMission.gameObject.GetComponent<UIButton>().isEnabled = false;
            // deactivate all player slot type toggles
            for (int i = 1; i < 9; i++)
            {
                playerSlots.transform.FindChild("PlayerSlot" + i + "Type").gameObject.SetActive(false);
                playerSlots.transform.FindChild("PlayerSlot" + i + "BG").GetComponent<UISprite>().spriteName = "frame_3px";
            }
            // lobby is initialized
            initialized = true;
        }

        // find file paths
        plMission.isLocalized = false; // needed for updating the list
        // Non-localised items are shown as the raw mission names.
        plMission.items.Clear();
        string[] fileEntries = Directory.GetFiles(GameSettings.pathMissions);
        if (fileEntries.Length > 0)
        {
            for (int i = 0; i < fileEntries.Length; i++)
            {
                string[] fileParts = fileEntries[i].Split('/');
                string[] fileEnding = fileParts[fileParts.Length - 1].Split('.');
                // The extension is the text after the last dot in the part after the last '/'.
                if (fileEnding[fileEnding.Length - 1] == "xml")
                {
                    Mission mission = new Mission(fileEntries[i]);
                    if (mission != null)
                    {
                        plMission.items.Add(mission.Name); 
                        // The first file found becomes the default. After the sort it may no
                        // longer be the first item in the list.
                        if (plMission.items.Count == 1)
                            plMission.value = mission.Name; // set the first entry as default value
                    }
                }
            }
            plMission.items.Sort();
        }
        else
        {
            // "-" stands in as the only item when the folder has no files.
            plMission.items.Add("-");
            plMission.value = "-"; // set default value
            lobbyChat.AddNewSystemMessage("NM-NMissions|" + GameSettings.pathMissions);
        }
        
        UIPopupList mapList = popupMap.GetComponent<UIPopupList>();
        mapList.isLocalized = false; // needed for updating the list
        mapList.items.Clear();
        string[] mapFiles = Directory.GetFiles(GameSettings.pathMap);
        if (mapFiles.Length > 0)
        {
            for (int i = 0; i < mapFiles.Length; i++)
            {
                string[] fileParts = mapFiles[i].Split('/');
                string[] fileEnding = fileParts[fileParts.Length - 1].Split('.');
                // Map names with extra dots, such as "a.b.xml", are skipped, and the list shows
                // the name without ".xml".
                if ( fileEnding.Length == 2 && fileEnding[1] == "xml" )
                {
                    mapList.items.Add( fileEnding[0] );
                    if ( mapList.items.Count == 1 )
                        mapList.value = fileEnding[0]; // set the first entry as default value
                }
            }
            mapList.items.Sort();
        }
        else
        {
            mapList.items.Add("-");
            mapList.value = "-"; // set default value
            lobbyChat.AddNewSystemMessage("NM-NMaps|" + GameSettings.pathMap);
        }
    }

    /// <summary>
    /// Initialisation runs lazily from the first Update and again after each re-enable, because
    /// OnDisable clears the flag.
    /// </summary>
    void Update()
    {
        if ( !initialized )
            Initialize();
    }

    void OnDisable()
    {
        initialized = false;
        // update GUI
        clearPlayerRows();
    }

    void OnServerInitialized()
    {
        lobbyChat.AddNewSystemMessage("NM-SUp"); // "Server up!"
        
        inputInput.SetActive(true);

        // add the local player to server player list
        int envID = networkMaster.AddEnviromentAFPlayerServer();
        // server requests to be added into client player lists
        networkView.RPC( "PlayerJoin", RPCMode.AllBuffered, PlayerPrefs.GetString("PlayerName"), Network.player );
        // direct mode call. server handles the spawning assignment for local player 
        AssignPlayerSpawn(0); // set default spawn to "1"
        
        // Buffered so that clients connecting later also learn the host's environment player.
        networkMaster.networkView.RPC("SetEnviromentPlayer", RPCMode.OthersBuffered, Network.player, envID);
    }

    void OnConnectedToServer()
    {
        // if this server is for fetching server info only then return after connetion is established
        if (networkMaster.IsFetchingServerInfo())
            return;
        lobbyChat.AddNewSystemMessage("NM-UJ"); // user joined
        
        // request to be added into player lists
        networkView.RPC("PlayerJoin", RPCMode.AllBuffered, PlayerPrefs.GetString("PlayerName"), Network.player);
        // ask the server for a player spawn index
        networkView.RPC("RequestPlayerSpawn", RPCMode.Server, Network.player);

        inputInput.SetActive(true);

    }

    [RPC]
    private void RequestPlayerSpawn(NetworkPlayer player)
    {
        if (Network.isClient)
            return;
        // call raquesting player and assign a free spawn index
        networkView.RPC("AssignPlayerSpawn", player, FindFreePlayerSpawn() - 1);
    }

    [RPC]
    private void CheckLocalVersion(string version)
    {
        if (GameSettings.version != version)
        {
            lobbyChat.AddNewSystemMessage( "NM-Version|" + version + "|" + GameSettings.version );
        }
        // check version on server
        networkView.RPC("CheckClientVersion", RPCMode.Server, Network.player, GameSettings.version);
    }

    [RPC]
    private void CheckClientVersion(NetworkPlayer player, string version)
    {
        if (Network.isClient) // not for the client!
            return;

        if ( GameSettings.version != version )
        {
            lobbyChat.AddNewSystemMessage("NM-Version|" + GameSettings.version + "|" + version);

            // Kick
            Network.CloseConnection(player, true);
        }
    }

    private void OnPlayerConnected(NetworkPlayer player)
    {
        // check player connection version on the new player
        networkView.RPC("CheckLocalVersion", player, GameSettings.version );
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        lobbyChat.AddNewSystemMessage("NM-SErr|" + error);
    }

    // client was in chat, server only commit a message or ...
    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        if (Network.isServer)
        {
            lobbyChat.AddNewSystemMessage("NM-LSC");
        }
        else if (info == NetworkDisconnection.LostConnection)
        {
            lobbyChat.AddNewSystemMessage("NM-CL");
        }
        else
        {
            lobbyChat.AddNewSystemMessage("NM-SD");
        }

        // deactivate chat input
        inputInput.SetActive( false );
    }

    private int FindFreePlayerRow()
    {
        // find a free player line
        for (int i = 0; i < playerRows.Length; i++)
        {
            // A row is free only when its slot holds no row object and its background still shows
            // the open sprite "frame_3px". Closed slots use "frame_3px_60W", so they are never
            // handed out even when empty.
            if (playerRows[i] == null && playerSlots.transform.FindChild("PlayerSlot"+(i+1)+"BG").GetComponent<UISprite>().spriteName == "frame_3px")
                return i;
        }
        return -1; // no free player line found
    }

    private int FindPlayerRow(NetworkPlayer player)
    {
        // find the player's line
        for (int i = 0; i < playerRows.Length; i++)
        {
            if ( playerRows[i] != null && playerRows[i].name == "PRow_" + player.ToString() )
                return i;
        }
        return -1; // no player line found
    }

    private int FindPlayerRow(int ComputerId)
    {
        // find the computer's line
        for (int i = 0; i < playerRows.Length; i++)
        {
            if (playerRows[i] != null && playerRows[i].name == "CRow_" + ComputerId)
                return i;
        }
        return -1; // no player line found
    }

    private int FindFreePlayerSpawn()
    {
        if (Network.isClient) // not for the client
            return -1;

        // Spawns are numbered 1 to 8 here. Each one used by a row is overwritten with -1, and the
        // first survivor is returned as a 1-based number, or -1 when all eight are taken. For
        // example, rows on spawns 1 and 3 give 2.
        int[] spawns = new int[8];
        for (int i = 0; i < spawns.Length; i++)
            spawns[i] = i+1;

        int localPlayerRow = FindPlayerRow(Network.player);

        for (int i = 0; i < playerRows.Length; i++)
        {
            int spawnIndex = 0;
            if (playerRows[i] != null)
            {
                // The local row and, on the server, computer rows carry an editable popup; every
                // other row shows its spawn in a plain label. All row names start with a
                // 5-character prefix ("PRow_" or "CRow_"), so Substring(0,5) has enough
                // characters.
                if (i == localPlayerRow || ( Network.isServer && playerRows[i].name.Substring(0,5) == "CRow_" ) )
                { // pick string from popuplist
                    // The shown text is 1-based, so subtracting 1 gives the array index. It must
                    // be a digit string, because Convert.ToInt32 throws on anything else.
                    spawnIndex = Convert.ToInt32(playerRows[i].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>().value) - 1;
                }
                else
                { // take remote string label
                    spawnIndex = Convert.ToInt32(playerRows[i].transform.FindChild("LabelPlayerSpawn").GetComponent<UILabel>().text) - 1;
                }
                if (spawnIndex >= 0 && spawnIndex < spawns.Length)
                {
                    // mark the spawn index as taken if any row uses the specific spawn index
                    spawns[spawnIndex] = -1;
                }
            }
        }

        // search a free spawn
        for (int i = 0; i < spawns.Length; i++)
        {
            if (spawns[i] != -1)
                return spawns[i];
        }
        return -1; // no free spawn found
    }

    private string GetFreePlayerSpawnpoints()
    {
        // Unlike FindFreePlayerSpawn, this counts how many rows use each spawn. A spawn is listed
        // as free only when its count stays 0.
        int[] spawns = new int[8];

        int localPlayerRow = FindPlayerRow(Network.player);

        for (int i = 0; i < playerRows.Length; i++)
        {
            int spawnIndex = 0;
            if (playerRows[i] != null)
            {
                if (i == localPlayerRow || ( Network.isServer && playerRows[i].name.Substring(0,5) == "CRow_" ) )
                { // pick string from popuplist
                    spawnIndex = Convert.ToInt32(playerRows[i].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>().value) - 1;
                }
                else
                { // take remote string label
                    spawnIndex = Convert.ToInt32(playerRows[i].transform.FindChild("LabelPlayerSpawn").GetComponent<UILabel>().text) - 1;
                }
                if (spawnIndex >= 0 && spawnIndex < spawns.Length)
                {
                    // mark the spawn index as taken if any row uses the specific spawn index
                    spawns[spawnIndex]++;
                }
            }
        }

        string freeSpawns = string.Empty;
        // search free spawns
        for (int i = 0; i < spawns.Length; i++)
        {
            if (spawns[i] == 0)
                freeSpawns += "," + (i + 1);
        }

        // Every entry is written with a leading comma, and Substring(1) drops the first one. For
        // example, spawns 2 and 5 taken gives "1,3,4,6,7,8"; all eight taken gives an empty
        // string.
        return freeSpawns.Length > 1 ? freeSpawns.Substring(1) : string.Empty;
    }

    // server requests close connection
    [RPC]
    public void OnReconnectOfListed()
    {
        lobbyChat.AddNewSystemMessage("NM-DC"); // you were disconnected.
        // On a client the only connection is the one to the server.
        Network.CloseConnection(Network.connections[0], true);
    }
  
    // server requests close connection
    [RPC]
    public void ServerFull()
    {
        lobbyChat.AddNewSystemMessage("NM-ServFull");
        Network.CloseConnection(Network.connections[0], true);
    }

    // called by remote player when loading lobby level
    [RPC]
    public void PlayerJoin(string playerName, NetworkPlayer player)
    {
        // Joins without a name are ignored. On clients this RPC changes nothing.
        if (playerName == null || playerName == string.Empty)
            return;

        if (Network.isServer)
        {
            // check for proper reconnect
            int playerRow = FindPlayerRow(player);
            // A player still listed under the same NetworkPlayer is told to disconnect instead of
            // being added twice.
            if ( playerRow >= 0 ) // player is still listed, may be disconnected but not removed
            {
                // request the player don't reconnect
                networkView.RPC( "OnReconnectOfListed", player );
                lobbyChat.AddNewSystemMessage("NM-DCSM|" + playerName + "|" + player.ipAddress );
                return;
            }
            // A full server is refused before the player is registered.
            if (FindFreePlayerRow() < 0) // server is full: refuse before the player is announced
            { networkView.RPC("ServerFull", player); return; }

            // add player to server player list
            int afPlayerID = networkMaster.AddNewPlayerServer(player, playerName);
            // add the player to client side player lists
            networkMaster.networkView.RPC("AddNewPlayerClient", RPCMode.OthersBuffered, player, playerName, afPlayerID);
        }
    }

    public void CreatePlayerRow(string playerName, NetworkPlayer player)
    {
        int row = FindFreePlayerRow();
        if (row < 0)
        {
            networkView.RPC("ServerFull", player);
            return;
        }

        GameObject dummy;
        if (player == Network.player)
        { dummy = NGUITools.AddChild(gameObject, playerRowDummy); }
        else
        { dummy = NGUITools.AddChild(gameObject, playerRowDummyForeign); }

        // Rows are stacked 24 units apart below the template, so row index 2 sits 48 units lower.
        dummy.transform.localPosition = new Vector3(playerRowDummy.transform.localPosition.x, playerRowDummy.transform.localPosition.y - row * 24.0f, playerRowDummy.transform.localPosition.z);
        // FindPlayerRow matches on this exact name, and kick handling reads the id back from the
        // text after the 5-character prefix.
        dummy.name = "PRow_" + player.ToString(); // name it by NetworkPlayer info

        dummy.transform.FindChild( "LabelPlayerName" ).GetComponent<UILabel>().text = playerName;
        lobbyChat.AddNewSystemMessage( "NM-PJ|" + playerName ); // user joined
        dummy.SetActive( true );

        playerRows[row] = dummy;
    }

    public void OnPlayerLeave()
    {
        // offline mode: do nothing
        if (Network.peerType == NetworkPeerType.Disconnected)
            return;

        // call everyone
        networkView.RPC("PlayerLeave", RPCMode.OthersBuffered, PlayerPrefs.GetString("PlayerName"), Network.player);
    }

    // called by remote player when leaving lobby level
    [RPC]
    public void PlayerLeave(string playerName, NetworkPlayer player )
    {
        // remove whereever an instance of a player with the given id exists
        networkMaster.RemovePlayer(player);
        // The player is removed from networkMaster even when no row shows them.
        int row = FindPlayerRow(player);
        if (row < 0)
            return;

        // say goodbye
        lobbyChat.AddNewSystemMessage("NM-PL|" + playerName);

        // remove player row
        if (playerRows[row] != null)
            Destroy(playerRows[row]);
    }

    // called by remote host if local player is kicked out
    [RPC]
    public void OnLocalPlayerKick()
    {
        if ( Network.isServer ) // server can't be kicked out
            return;
        if ( Network.peerType == NetworkPeerType.Disconnected )
            return;

        // call everyone
        networkView.RPC("PlayerKicked", RPCMode.OthersBuffered, PlayerPrefs.GetString("PlayerName"), Network.player );

        // delete current connection and close socket
        PlayerPrefs.SetString("actualServer", "-");
        PlayerPrefs.Save();
        // update GUI
        clearPlayerRows();
        if ( Network.isClient )
        {
            Network.CloseConnection( Network.connections[0], true );
        }

        lobbyChat.AddNewSystemMessage( "NM-PLK" );
    }

    // called by remote player when kicked from server
    [RPC]
    public void PlayerKicked(string playerName, NetworkPlayer player )
    {
        if ( player == Network.player ) // remote player should not kick the local player!!
            return;
        // remove whereever an instance of a player with the given id exists
        networkMaster.RemovePlayer( player );

        int row = FindPlayerRow(player);
        if ( row < 0 )
            return;

        lobbyChat.AddNewSystemMessage("NM-PK|" + playerName);

        // remove player row
        if (playerRows[row] != null)
            Destroy(playerRows[row]);
    }

    private void clearPlayerRows()
    {
        // remove player rows
        for (int i = 0; i < playerRows.Length; i++)
        {
            if (playerRows[i] != null)
                Destroy(playerRows[i]);
        }
    }

    private int CreateComputer(AFPlayer.Type cType, int rowNumber)
    {
        // Computer players are created only on the server and then announced to clients with
        // buffered RPCs.
        if (Network.isClient) // only server should do this
            return -1;

        // create the computer player
        int computerID = networkMaster.AddNewComputerServer("C.G.H.P.", cType);
        // this computer should be known on all clients
        networkMaster.networkView.RPC("AddNewComputerClient", RPCMode.OthersBuffered, Network.player, "C.G.H.P.", computerID, (int)cType);

        // each client shoud show the information of this computer player
        networkView.RPC("ComputerJoin", RPCMode.AllBuffered, computerID, rowNumber);

        return computerID;
    }

    private string FindUnusedColor(int excludePlayerRowIndex = -1)
    {
        List<string> freeColorVals = new List<string>();
        foreach (string color in PlayerMaterial.validColors)
            freeColorVals.Add(color);

        for (int i = 0; i < playerRows.Length; i++)
        {
            if (i != excludePlayerRowIndex && playerRows[i] != null)
            {
                Transform labelColor = playerRows[i].transform.FindChild("LabelPlayerColor");
                if (labelColor != null)
                {
                    // Network player rows store their colour as the localisation key of a label;
                    // computer rows on the server store it as a popup value.
                    int index = freeColorVals.IndexOf(labelColor.GetComponent<UILocalize>().Key); // by id if its a network player
                    if (index >= 0)
                        freeColorVals.RemoveAt(index);
                }
                else
                {
                    Transform popupColor = playerRows[i].transform.FindChild("PopupList PlayerColor");
                    if (popupColor != null)
                    {
                        int index = freeColorVals.IndexOf(popupColor.GetComponent<UIPopupList>().value); // by value if its a computer player
                        if (index >= 0)
                            freeColorVals.RemoveAt(index);
                    }
                }
            }
        }
        // Picks the first unused entry in validColors order, or an empty string when every colour
        // is taken. ComputerJoin then falls back to "White".
        return freeColorVals.Count > 0 ? freeColorVals[0] : string.Empty;
    }

    [RPC]
    private void ComputerJoin( int computerID, int rowNumber )
    {
        // A client works out its own 1-based row from its first free row instead of trusting the
        // number sent by the server.
        if (Network.isClient) // do not use the passed row number!
        {
            rowNumber = FindFreePlayerRow() + 1; // keep the row number sync on all clients
        }

        AFPlayer afPlayer = networkMaster.GetAfPlayer(computerID);

        GameObject dummy;
        if ( Network.isServer )
        {
            dummy = NGUITools.AddChild(gameObject, playerRowDummyComputer);
            dummy.SetActive(true);
            dummy.GetComponent<ComputerPRowHandler>().Init(rowNumber, computerID);

            int spawnIndex = FindFreePlayerSpawn();
            dummy.transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>().value = spawnIndex.ToString();

            string colorVal = FindUnusedColor();
            dummy.transform.FindChild("PopupList PlayerColor").GetComponent<UIPopupList>().value = colorVal != string.Empty ? colorVal : "White";
        }
        else // all clients should see the computer
        {
            dummy = NGUITools.AddChild(gameObject, playerRowDummyForeign);
            dummy.SetActive(true);

            string type = string.Empty;
            switch (afPlayer.playerType)
            {
                case AFPlayer.Type.CompEasy:
                    type = Localization.instance.Get("Easy");
                    break;
                case AFPlayer.Type.CompNormal:
                    type = Localization.instance.Get("Normal");
                    break;
                case AFPlayer.Type.CompHard:
                    type = Localization.instance.Get("Hard");
                    break;
                case AFPlayer.Type.CompPirate:
                    type = Localization.instance.Get("Pirate"); ;
                    break;
                default:
                    Debug.Log("Unknown CompPlayerType");
                    break;
            }
            dummy.transform.FindChild("LabelPlayerName").GetComponent<UILabel>().text = type;
            dummy.transform.FindChild("CBPlayerReady").gameObject.SetActive(false);
        }

        // rowNumber is 1-based and rows are stacked 24 units apart below the computer template.
        // For example, row 3 sits 48 units below it.
        dummy.transform.localPosition = new Vector3(playerRowDummyComputer.transform.localPosition.x, playerRowDummyComputer.transform.localPosition.y - (rowNumber - 1) * 24.0f, playerRowDummyComputer.transform.localPosition.z);
        dummy.name = "CRow_" + computerID; // name it by computer player info

        playerRows[rowNumber - 1] = dummy;
    }

    [RPC]
    private void RemoveComputer(int computerID)
    {
        int row = FindPlayerRow(computerID);

        networkMaster.RemovePlayer(computerID);

        // remove player row
        if (playerRows[row] != null)
            Destroy(playerRows[row]);
        // Clearing the slot here makes the row free at once, without waiting for the deferred
        // Destroy.
        playerRows[row] = null;
        UpdateLocalSpawnPointSelection();
    }

    public void OnSlotTypeChange( string rowNumberStr )
    {
        // Converts the 1-based slot text from the UI into a 0-based row index.
        int rownumber = Mathf.Clamp( Convert.ToInt32( rowNumberStr ) - 1, 0, 8);
        int val = playerSlots.transform.FindChild("PlayerSlot" + rowNumberStr + "Type").GetComponent<UIToggleSpriteList>().SelectedIndex;
      
        if (FindPlayerRow(Network.player) == rownumber) // check for local player row
            return;

        // Toggle index 0 means open, 1 means closed, and 2 means computer. Only index 1 shows the
        // slot as closed.
        SetPSlotStatus( rownumber + 1, !(val == 1) );

        // delete old selection
        if (playerRows[rownumber] != null)
        {
            if ( playerRows[rownumber].name.Substring(0, 5) == "PRow_") // players network id (from Network.player.ToString())
            {
                // Any choice other than "open" removes a human player from this slot.
                if ( val != 0 ) // kick!
                    networkView.RPC("OnLocalPlayerKick", networkMaster.GetNwPlayer( playerRows[rownumber].name.Substring( 5 ) ) );
                else
                    return;
            }
            else if ( playerRows[rownumber].name.Substring(0, 5) == "CRow_") // computer id
            {
                // Choosing "computer" on a slot that already holds one keeps it; any other choice
                // removes it on every peer.
                if ( val != 2 ) // remove computer
                    networkView.RPC("RemoveComputer", RPCMode.AllBuffered, Convert.ToInt32(playerRows[rownumber].name.Substring(5)) );
                else
                    return;
            }
        }
        if (val == 2) // create computer player
        {
            CreateComputer(AFPlayer.Type.CompPirate, rownumber+1);
        }
    }

    [RPC]
    private void SetPSlotStatus( int rownumber, bool open )
    {
        playerSlots.transform.FindChild("PlayerSlot" + rownumber + "BG").GetComponent<UISprite>().spriteName = open ? "frame_3px" : "frame_3px_60W";
    }

    public void OnPlayerColorChange()
    {
        int localPlayerRow = FindPlayerRow(Network.player);
        // if the players row is yet not created, on server or client side
        if ( localPlayerRow < 0 )
            return;

        // NGUI sets UIPopupList.current only while it is invoking this change callback.
        string val = UIPopupList.current.value;
        
        // check if the color is already taken by checking all player rows
        bool colorAvalible = true;
        for (int i = 0; i < playerRows.Length && colorAvalible; i++)
        {
            if (playerRows[i] != null && i != localPlayerRow)
            {
                // On a client, every foreign row, including computer rows, shows its colour
                // through the LabelPlayerColor key.
                if ( playerRows[i].name.Substring(0, 5) == "PRow_" || Network.isClient ) //locke player row || client side
                {
                    colorAvalible &= playerRows[i].transform.FindChild("LabelPlayerColor").GetComponent<UILocalize>().Key != val;
                }
                else if ( playerRows[i].name.Substring(0, 5) == "CRow_" )
                {
                    colorAvalible &= playerRows[i].transform.FindChild("PopupList PlayerColor").GetComponent<UIPopupList>().value != val;
                }
            }
        }

        if (!colorAvalible) // color is already in use
        {
            // select an unused color instead
            string freeColorVal = FindUnusedColor( localPlayerRow );
            if ( freeColorVal != string.Empty )
                UIPopupList.current.value = freeColorVal;
            return;
        }

        PlayerPrefs.SetString("PlayerColor", val);
        PlayerPrefs.Save();
        // update networkMaster referenced player's color (in both - server and client playerList)
        networkMaster.UpdatePlayerColor( Network.player, val );
        networkView.RPC("UpdatePlayerColor", RPCMode.OthersBuffered, val, Network.player);
    }

    // called remote when changing local player color
    [RPC]
    private void UpdatePlayerColor( string val, NetworkPlayer player )
    {
        // update networkMaster referenced player's color (in both - server and client playerList)
        networkMaster.UpdatePlayerColor(player,val);

        int row = FindPlayerRow( player );
        if ( row < 0 )
            return;

        // update player row
        playerRows[row].transform.FindChild("LabelPlayerColor").GetComponent<UILocalize>().Key = val;
    }

    public void OnPlayerTeamChange()
    {
        int localPlayerRow = FindPlayerRow(Network.player);
        if ( localPlayerRow < 0 )
            return;

        string val = playerRows[localPlayerRow].transform.FindChild("PopupList PlayerTeam").GetComponent<UIPopupList>().value;
        PlayerPrefs.SetString("PlayerTeam", val);
        // update networkMaster referenced player's team (in both - server and client playerList)
        networkMaster.UpdatePlayerTeam( Network.player, val == "-" ? 0 : Convert.ToInt32(val));
        PlayerPrefs.SetInt( "PlayerTeamI", val == "-" ? 0 : Convert.ToInt32(val));
        PlayerPrefs.Save();
        networkView.RPC("UpdatePlayerTeam", RPCMode.OthersBuffered, val, Network.player);
    }

    // called remote when changing local player team
    [RPC]
    private void UpdatePlayerTeam(string val, NetworkPlayer player)
    {
        // update networkMaster referenced player's team (in both - server and client playerList)
        networkMaster.UpdatePlayerTeam(player, val == "-" ? 0 : Convert.ToInt32(val));

        int row = FindPlayerRow(player);
        if (row < 0)
            return;

        // update player row
        playerRows[row].transform.FindChild("LabelPlayerTeam").GetComponent<UILabel>().text = val;
    }

    public void OnPlayerSpawnChange()
    {
        int localPlayerRow = FindPlayerRow(Network.player);
        if ( localPlayerRow < 0 )
            return;

        string val = playerRows[localPlayerRow].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>().value;

        // update networkMaster referenced player's spawnpoint (in both - server and client playerList)
        networkMaster.UpdatePlayerSpawnpoint( Network.player, Convert.ToInt32(val) );
        networkView.RPC("UpdatePlayerSpawn", RPCMode.OthersBuffered, val, Network.player);
    }

    [RPC]
    private void AssignPlayerSpawn(int spawnIndex)
    {
        int localPlayerRow = FindPlayerRow(Network.player);
        if (localPlayerRow < 0)
            return;
        // set spawn index to local players popuplist
        UIPopupList popup = playerRows[localPlayerRow].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>();
        // An unchanged spawn returns early, so the value is not saved or broadcast again.
        if (popup.value == (spawnIndex + 1).ToString())
            return;
        popup.value = (spawnIndex + 1).ToString();
        // save
        PlayerPrefs.SetInt("PlayerSpawn", spawnIndex);
        PlayerPrefs.Save();
        // rebuild selection
        UpdateLocalSpawnPointSelection();
        // call everyone
        networkView.RPC("UpdatePlayerSpawn", RPCMode.OthersBuffered, (spawnIndex + 1).ToString(), Network.player);
    }

    // called remote when changing local player spawnpoint
    [RPC]
    private void UpdatePlayerSpawn(string val, NetworkPlayer player)
    {
        // exclude the sender
        if (Network.player == player)
            return;

        // get the remote players  row
        int row = FindPlayerRow(player);
        if ( row < 0 )
            return;

        // this is only an up data for remote players
        // update networkMaster referenced player's spawnpoint
        networkMaster.UpdatePlayerSpawnpoint(player, Convert.ToInt32(val));
        // update player row label from remote player row
        playerRows[row].transform.FindChild("LabelPlayerSpawn").GetComponent<UILabel>().text = val;
        // update popup list
        UpdateLocalSpawnPointSelection();
    }

    private string[] UpdateLocalSpawnPointSelection()
    {
        // get local player's row
        int row = FindPlayerRow(Network.player);
        if (row < 0)
            return new string[0];

        string csp = GetFreePlayerSpawnpoints();

        UIPopupList popup = playerRows[row].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>();
        string selectedVal = popup.value;
        string[] values = csp.Split(',');

        popup.items.Clear();
        // The current selection goes first so it stays pickable even though it is counted as
        // taken. For example, selected "2" with free "1,3,4" gives items 2, 1, 3, 4.
        popup.items.Add(selectedVal); // save the last selected field
        foreach (string val in values)
        {
            popup.items.Add(val);
        }

        return values;
    }

    public void OnTogglePlayerReady()
    {
        int row = FindPlayerRow(Network.player);
        if ( row < 0 )
            return;

        // The controls are enabled while the player is not ready, so marking ready locks colour,
        // team and spawn.
        bool val = !UIToggle.current.value;

        playerRows[row].transform.FindChild("PopupList PlayerColor").GetComponent<UIButton>().isEnabled = val;
        playerRows[row].transform.FindChild("PopupList PlayerTeam").GetComponent<UIButton>().isEnabled = val;
        playerRows[row].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIButton>().isEnabled = val;

        if ( Network.isServer )
        {
            plMission.GetComponent<UIButton>().isEnabled = val;
            popupMap.GetComponent<UIButton>().isEnabled = val;
            //computer list
            AFPlayer[] computerPlayers = networkMaster.GetComputerPlayer();
            if ( computerPlayers != null )
            for (int i = 0; i < computerPlayers.Length; i++)
            {
                int rowComp = FindPlayerRow(computerPlayers[i].ID);
                if (rowComp >= 0)
                {
                    playerRows[rowComp].transform.FindChild("PopupList Difficulty").GetComponent<UIButton>().isEnabled = val;
                    playerRows[rowComp].transform.FindChild("PopupList PlayerColor").GetComponent<UIButton>().isEnabled = val;
                    playerRows[rowComp].transform.FindChild("PopupList PlayerTeam").GetComponent<UIButton>().isEnabled = val;
                    playerRows[rowComp].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIButton>().isEnabled = val;
                }
            }
            // disable slot type selection
            for (int i = 2; i < 9; i++)
            {
                playerSlots.transform.FindChild("PlayerSlot" + i + "Type").collider.enabled = val;
            }
        }

        // call everyone
        networkView.RPC("UpdatePlayerReady", RPCMode.OthersBuffered, UIToggle.current.value, Network.player);
        CheckReadyState();
    }

    // called remote when local player changes his readyState
    [RPC]
    private void UpdatePlayerReady(bool val, NetworkPlayer player)
    {
        int row = FindPlayerRow(player);
        if ( row < 0 )
            return;

        playerRows[row].transform.FindChild("CBPlayerReady").GetComponent<UIToggle>().value = val;
        CheckReadyState();
    }

    private void CheckReadyState()
    {
        if ( Network.isServer )
        {
            // can press start button if all players are ready
            bool canStart = true;
            for ( int i = 0; i < playerRows.Length && canStart; i++ )
            {
                // Only human rows must be ready; computer rows never block the start.
                if ( playerRows[i] != null && playerRows[i].name.Substring(0,5) != "CRow_" )
                    // for a CRow (= ComputerAFPlayer-Row), the user can always start
                    canStart &= playerRows[i].transform.FindChild("CBPlayerReady").GetComponent<UIToggle>().value;
            }
            // map must be selected
            canStart &= popupMap.GetComponent<UIPopupList>().value != "-";
            // enable start button
            btnStartServer.GetComponent<UIButton>().isEnabled = canStart;
        }
    }

    public void OnComputerDifficultyChange(int rownumber, int computerID, string val)
    {
        networkMaster.UpdateComputerDifficulty(computerID, AFPlayer.GetTypeFromString(val));
        networkView.RPC("UpdateComputerDifficulty", RPCMode.OthersBuffered, computerID, val);
    }

    [RPC]
    private void UpdateComputerDifficulty(int computerID, string val)
    {       
        int row = FindPlayerRow(computerID);

        networkMaster.UpdateComputerDifficulty(computerID, AFPlayer.GetTypeFromString(val));

        // update player row
        playerRows[row].transform.FindChild("LabelPlayerName").GetComponent<UILabel>().text = Localization.instance.Get( val );
    }

    public void OnComputerColorChange(int rownumber, int computerID, string val)
    {
        networkMaster.UpdatePlayerColor(computerID, val);
        networkView.RPC("UpdateComputerColor", RPCMode.OthersBuffered, computerID, val);
    }

    [RPC]
    private void UpdateComputerColor(int computerID, string val)
    {
        int row = FindPlayerRow(computerID);
        if ( row < 0 )
            return;

        networkMaster.UpdatePlayerColor( computerID, val );

        // update player row
        playerRows[row].transform.FindChild("LabelPlayerColor").GetComponent<UILocalize>().Key = val;
    }

    public void OnComputerSpawnChange(int rownumber, int computerID, string val)
    {
        networkMaster.UpdatePlayerSpawnpoint(computerID, Convert.ToInt32(val));
        networkView.RPC("UpdateComputerSpawn", RPCMode.OthersBuffered, computerID, val);

        // e.g. [1,2,3] -fi-> [1, 3] -ig-> [2, 3]
        // e.g. [2,3,4] -ig-> [3, 4] -fi-> [2, 3, 4]
        string[] values = UpdateLocalSpawnPointSelection();

        // this is a PC change and all clients has to update the spawns too
        for (int i = 0; i < playerRows.Length; i++)
        {
            if ( playerRows[i] != null && playerRows[i].name.Substring(0, 5) == "CRow_")
            {// update popup
                UIPopupList popup = playerRows[i].transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>();
                string selectedVal = popup.value;

                popup.items.Clear();
                popup.items.Add(selectedVal); // save the last selected field
                foreach (string v in values)
                {
                    popup.items.Add(v);
                }
            }
        }
    }

    [RPC]
    private void UpdateComputerSpawn(int computerID, string val)
    {
        int row = FindPlayerRow(computerID);
        if (row < 0)
            return;

        networkMaster.UpdatePlayerSpawnpoint(computerID, Convert.ToInt32(val));
        // update player row
        playerRows[row].transform.FindChild("LabelPlayerSpawn").GetComponent<UILabel>().text = val;
        UpdateLocalSpawnPointSelection();
    }

    public void OnComputerTeamChange(int rownumber, int computerID, string val)
    {
        int row = FindPlayerRow(computerID);
        if (row < 0)
            return;

        // "-" maps to team 0, as it does for human players.
        int v = val == "-" ? 0 : Convert.ToInt32(val);
        networkMaster.UpdatePlayerTeam( computerID, v );
        networkView.RPC("UpdateComputerTeam", RPCMode.OthersBuffered, computerID, v);
    }

    [RPC]
    private void UpdateComputerTeam(int computerID, int val)
    {
        int row = FindPlayerRow(computerID);
        if (row < 0)
            return;

        networkMaster.UpdatePlayerTeam(computerID, Convert.ToInt32(val));

        // update player row
        playerRows[row].transform.FindChild("LabelPlayerTeam").GetComponent<UILabel>().text = val.ToString();
    }

    public void OnMissionChange()
    {
        // Only the host picks the mission.
        if (Network.isClient)
            return;

        string saveFileName = string.Empty;
        string[] fileEntries = Directory.GetFiles( GameSettings.pathMissions );
        
        if (fileEntries.Length > 0)
        {
            // The search stops at the first mission file whose parsed name equals the selected
            // name. If nothing matches, an empty file name is saved and broadcast.
            for (int i = 0; i < fileEntries.Length && saveFileName == string.Empty; i++)
            {
                string[] fileParts = fileEntries[i].Split( new char[] { '/' } );
                string[] fileEnding = fileParts[fileParts.Length - 1].Split( new char[] { '.' } );
                if ( fileEnding[fileEnding.Length - 1] == "xml" )
                {
                    Mission mission = new Mission( fileEntries[i] );
                    if ( mission != null && mission.Name == plMission.value )
                    {
                        // Only the bare file name is stored. Receivers prepend pathMissions
                        // themselves, so that path has to end with a separator.
                        saveFileName = fileParts[fileParts.Length - 1];
                        labMissionDesc.text = mission.Desc;
                    }
                }
            }
        }

        PlayerPrefs.SetString("PlayerMission", saveFileName);
        PlayerPrefs.Save();
        networkView.RPC("UpdateMission", RPCMode.OthersBuffered, saveFileName );
    }

    [RPC]
    private void UpdateMission(string missionFileName)
    {
        Mission mission = new Mission(GameSettings.pathMissions + missionFileName);
        if (mission != null)
        {
            plMission.value = mission.Name;
            labMissionDesc.text = mission.Desc;
            PlayerPrefs.SetString("PlayerMission", missionFileName);
            PlayerPrefs.Save();
        }
        else
            lobbyChat.AddNewSystemMessage("SM-MiLoadFail|" + GameSettings.pathMissions + missionFileName);
    }

    public void OnMapChange()
    {
        string val = UIPopupList.current.value;
        // "-" is the placeholder item used when there are no maps.
        if ( val == "-" )
            return;

        string mapPath = GameSettings.pathMap + val + ".xml";
        // A map removed since the list was built is reported rather than loaded.
        if (!File.Exists(mapPath))
        {
            lobbyChat.AddNewSystemMessage("NM-MNE|" + mapPath);
            return;
        }
        UILabel label = popupMap.transform.FindChild("LabelMapDesc").GetComponent<UILabel>();
        UITexture tex = popupMap.transform.FindChild("MapImg").GetComponent<UITexture>();

        XmlDocument doc = new XmlDocument();
        // With no resolver, loading the map file does not fetch external DTDs or entities it
        // references.
        doc.XmlResolver = null;
        doc.Load(mapPath);
        XmlElement mapElem = doc.DocumentElement;

        // draw text
        Vector3 mapDim = XmlParserGameObject.GetVector3FromXmlElem((XmlElement)mapElem.GetElementsByTagName("mapDimensions")[0]);
        label.text = ((XmlElement)mapElem.GetElementsByTagName("description")[0]).InnerText + "\n"
            + "Spawnpoints: " + mapElem.GetAttribute("spawnpointCount") + "\n"
            + "Size: " + mapDim.x.ToString("#") + " x " + mapDim.z.ToString("#") + " x " + mapDim.y.ToString("#");

        // draw image
        string imgPath = GameSettings.pathMap + ((XmlElement)mapElem.GetElementsByTagName("imgName")[0]).InnerText;
        if (File.Exists(imgPath))
        {
            // LoadImage resizes the texture to the decoded image, so the size check below accepts
            // only images that are exactly 150 by 60.
            Texture2D mapTex = new Texture2D( 150, 60 );
            mapTex.LoadImage(File.ReadAllBytes(imgPath));
            if (mapTex.height == 60 && mapTex.width == 150)
            {
                // The default texture is kept and never replaced by null; any other shown texture
                // is dropped before the new one is assigned.
                if (tex.mainTexture != mapDefaultTex)
                    tex.mainTexture = null;
                tex.height = 60;
                tex.width = 150;
                tex.mainTexture = mapTex;
            }
            else
            {
                Debug.Log("file is not a valid image!");
                tex.mainTexture = mapDefaultTex;
            }
        }
        else
        {
            Debug.Log("file does not exist!");
            tex.mainTexture = mapDefaultTex;
        }

        // The popup holds the name without extension, and the preference keeps the full file name.
        PlayerPrefs.SetString("PlayerMap", val + ".xml"); // append the file ending
        PlayerPrefs.Save();
        // Clients also run this locally to preview the map, but only the server broadcasts the
        // choice and re-checks whether the game can start.
        if (Network.isServer)
        {
            networkView.RPC("UpdateMap", RPCMode.OthersBuffered, val);
            CheckReadyState();
        }
    }

    [RPC]
    private void UpdateMap(string val)
    {      
        // update ui but lock change event
        popupMap.GetComponent<UIPopupList>().value = val;
        PlayerPrefs.SetString("PlayerMap", val + ".xml");
        PlayerPrefs.Save();
    }

}
