/*
 * Loads a mission definition from a file and, on a timer, tests each non-environment player's
 * success and fail conditions. Depending on the result it marks players won or dead, loads
 * follow-up missions named by non-default actions, and notifies the mission GUI. BeginMission on
 * the server loads the file named in a PlayerPrefs entry and sends a buffered RPC, so clients load
 * the file named in their own PlayerPrefs. Mission objects are kept in a key-indexed dictionary on
 * every peer. The server network-instantiates them and registers them on clients by buffered RPC,
 * while client calls only look up an existing object and apply settings locally. The first
 * instance to run Awake becomes the static Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionHandler : MonoBehaviour
{

    /// <summary>
    /// Set by the first MissionHandler to run Awake; later instances still run but are not
    /// reachable through Instance.
    /// </summary>
    static MissionHandler instance = null;
    public static MissionHandler Instance
    {
        get
        {
            return instance;
        }
    }

    public float TimeStart
    {
        get
        {
            return timeStart;
        }
    }

    [SerializeField]
    private GUI_Mission missionGUI;
    [SerializeField]
    private Transform missionObjectRoot;
    /// <summary>
    /// Filled directly by the server in InstantiateMissionObject and by InitMissionObject on
    /// clients.
    /// </summary>
    private Dictionary<string, MissionObject> missionObjects;
    [SerializeField]
    private MissionObject[] missionObjectPrefabs;
    /// <summary>
    /// Seconds between Check calls once a mission has loaded.
    /// </summary>
    [SerializeField]
    private float ticLength = 0.5f;
    /// <summary>
    /// Name of the PlayerPrefs entry that holds the mission file name; when empty, neither
    /// BeginMission nor OnClientLoadMission loads anything.
    /// </summary>
    [SerializeField]
    private string PlayerPrefsVarKey = string.Empty;

    private float timeStart;
    private Mission actualMission;
    /// <summary>
    /// Path of the last successfully loaded mission, used again when a success or fail action
    /// builds the next Mission.
    /// </summary>
    private string filePath;

    /// <summary>
    /// Creates a mission object on the server and syncs it with all clients.
    /// On client it just trys to get the object with the given key.
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="position"></param>
    /// <param name="key"></param>
    /// <param name="localizedName"></param>
    /// <param name="scanRadius"></param>
    /// <param name="shrinkingDomination"></param>
    /// <param name="dominationCap"></param>
    /// <param name="fowMode"></param>
    /// <returns></returns>
    public MissionObject InstantiateMissionObject(string prefabName, Vector3 position, string key, string localizedName, float scanRadius, bool shrinkingDomination, int dominationCap, GamePiece.FoWModes fowMode)
    {
        // Returns null when no prefabs are configured, on clients as well, even though clients
        // only look up by key.
        if (missionObjectPrefabs == null)
        {
            return null;
        }
        if (Network.isServer)
        {
            //... and sync all clients
            if (missionObjects.ContainsKey(key))
            {
                // A repeated key logs a warning and returns the existing object without applying
                // the new settings.
                Debug.LogWarning("MissionKey already initialized: " + key);
                return missionObjects[key];
            }

            // Prefabs are matched by GameObject name and the first match is used; with no match
            // the method falls through to return null.
            for (int i = 0; i < missionObjectPrefabs.Length; i++)
            {
                if (missionObjectPrefabs[i].name == prefabName)
                {
                    MissionObject missionObj = ((GameObject)Network.Instantiate(missionObjectPrefabs[i].gameObject, position, Quaternion.identity, (int)GameSettings.NetGroup.InGame)).GetComponent<MissionObject>();
                    // These settings are set only on the server's instance; clients receive just
                    // the key by RPC and apply the rest when they call this method themselves.
                    missionObj.transform.parent = missionObjectRoot;
                    missionObj.key = key;
                    missionObj.localizedName = localizedName;
                    missionObj.ScanRadius = scanRadius;
                    missionObj.shrinkingDomination = shrinkingDomination;
                    missionObj.DominationCap = dominationCap;
                    missionObj.FoWMode = fowMode;
                    missionObjects.Add(key, missionObj);

                    // Buffered so clients that join later still register the object under its key.
                    networkView.RPC("InitMissionObject", RPCMode.OthersBuffered, missionObj.networkView.viewID, key);

                    return missionObj;
                }
            }
        }
        else //if client: initialize locally and dont sync
        {
            // Clients never create objects here; they get null until InitMissionObject has
            // registered the key.
            MissionObject missionObj = GetMissionObject(key);
            if (missionObj == null)
            {
                return null;
            }

            //sync new options with server
            missionObj.localizedName = localizedName;
            missionObj.ScanRadius = scanRadius;
            missionObj.shrinkingDomination = shrinkingDomination;
            missionObj.DominationCap = dominationCap;
            missionObj.FoWMode = fowMode;

            return missionObj;
        }

        return null;
    }

    [RPC]
    void InitMissionObject(NetworkViewID newMOViewId, string key)
    {
        // If no view is found for the id, the key is not registered and a chat message names it.
        NetworkView newMOView = NetworkView.Find(newMOViewId);
        if (newMOView != null)
        {
            newMOView.transform.parent = missionObjectRoot;
            MissionObject missionObj = newMOView.GetComponent<MissionObject>();
            missionObj.key = key;
            missionObjects.Add(key, missionObj);
        }
        else
        {
            Chat.Instance.AddNewSystemMessage("SM-MiLoadFail|missing MissionObject: " + key);
        }
    }

    public MissionObject GetMissionObject(string key)
    {
        MissionObject retVal = null;
        // Returns null for unknown keys.
        if (missionObjects.TryGetValue(key, out retVal))
        {
            return retVal;
        }
        return null;
    }

    public MissionObject[] GetMissionObjects(string keys)
    {
        if (!string.IsNullOrEmpty(keys))
        {
            // Keys are split on commas without trimming. Unknown keys are skipped, and a result
            // with no matches becomes null rather than an empty array. Example: "a,x,b" with only
            // a and b registered returns [a, b].
            string[] keysSplitted = keys.Split(new char[] { ',' });
            List<MissionObject> retVal = new List<MissionObject>();

            foreach (string key in keysSplitted)
            {
                MissionObject mo = MissionHandler.Instance.GetMissionObject(key);
                if (mo != null)
                {
                    retVal.Add(mo);
                }
            }
            if (retVal.Count > 0)
            {
                return retVal.ToArray();
            }
        }

        return null;
    }

    public string AMissionName
    {
        get
        {
            // Empty until a mission has been constructed.
            return actualMission != null ? actualMission.Name : string.Empty;
        }
    }

    public string AMissionDesc
    {
        get
        {
            return actualMission != null ? actualMission.Desc : string.Empty;
        }
    }


    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        // Created on every instance, including those that did not become Instance.
        missionObjects = new Dictionary<string, MissionObject>();
    }

    void Start()
    {
    }

    public void BeginMission()
    {
        // Recorded before the server check, so every peer that calls this keeps its own start
        // time.
        timeStart = Time.time;

        if (PlayerPrefsVarKey != string.Empty)
        {
            if (Network.isServer)
            {
                // The path is pathMissions plus the stored file name. The buffered RPC reaches
                // late joiners too, and each client reads the name from its own PlayerPrefs.
                LoadMission(GameSettings.pathMissions + PlayerPrefs.GetString(PlayerPrefsVarKey));
                networkView.RPC("OnClientLoadMission", RPCMode.OthersBuffered);
            }
        }
    }

    [RPC]
    void OnClientLoadMission()
    {
        if (PlayerPrefsVarKey != string.Empty)
        {
            if (Network.isClient)
            {
                LoadMission(GameSettings.pathMissions + PlayerPrefs.GetString(PlayerPrefsVarKey));
            }
        }
    }

    void Update()
    {
       
    }

    public bool LoadMission(string filePath)
    {
        // A missing file returns false with no chat message or loss screen, unlike a file that
        // fails to initialise.
        if (!System.IO.File.Exists(filePath))
        {
            return false;
        }

        actualMission = new Mission(filePath);
        // An uninitialised mission stays in actualMission; MissionStatusWin and MissionStatusFail
        // return empty strings for it.
        if (!actualMission.Initialized)
        {
            Chat.Instance.AddNewSystemMessage("SM-MiLoadFail|" + filePath);
            if (missionGUI)
            {
                missionGUI.OnLoose();
            }
            return false;
        }
        // Stored only after a successful load.
        this.filePath = filePath;

        //start checking for changes
        InvokeRepeating("Check", 0.5f, ticLength);
        return true;
    }

    /// <summary>
    /// Periodically checks this mission's status conditions
    /// </summary>
    private void Check()
    {
        // Skips the whole tick, including the GUI notification, while no NetworkMaster exists.
        if (NetworkMaster.Instance == null)
        {
            return;
        }

        //update mission objects' states
        foreach (string key in missionObjects.Keys)
        {
            // Mission object states are refreshed before any player is evaluated in the same tick.
            missionObjects[key].UpdateStatus();
        }
        //update players status on Screen
        //update local players status
        AFPlayer[] allPlayers = NetworkMaster.Instance.GetAllPlayer();
        for (int i = 0; i < allPlayers.Length; i++)
        {
            if (allPlayers[i].IsEnviroment())
            {
                //skip the environment (has no status)
                continue;
            }

            // Success is tested first, so a player who meets both conditions in one tick is
            // treated as succeeding.
            if (actualMission.CheckSuccsess(allPlayers[i]))
            {
                // "win" is the default success action; any other value names a follow-up mission
                // loaded from the same file.
                if (actualMission.SuccsessAction == "win") //default action
                {
                    // Remote players are marked won while checking goes on; only a win by the
                    // local player stops the timer and shows the win screen.
                    allPlayers[i].PStatus = AFPlayer.Status.won;

                    //do not check for anybody else on the local machine, although it would be posible
                    if (NetworkMaster.LocalPlayer.Equals(allPlayers[i]))
                    {
                        //stop iteration
                        CancelInvoke("Check");
                        if (missionGUI)
                        {
                            missionGUI.OnWin();
                        }
                    }
                }
                else
                {
                    //reload mission with succsess action e.g. load missionB
                    actualMission = new Mission(filePath, actualMission.SuccsessAction);
                    // The replacement takes effect at once, so players later in the array are
                    // checked against it in this tick. If it fails to initialise, the triggering
                    // player is marked dead and checking stops on this machine, whoever that
                    // player is.
                    if (!actualMission.Initialized)
                    {
                        //failed to load succsess action
                        allPlayers[i].PStatus = AFPlayer.Status.dead;

                        Chat.Instance.AddNewSystemMessage("SM-MiLoadFail|" + filePath);
                        CancelInvoke("Check");
                        if (missionGUI)
                        {
                            missionGUI.OnLoose();
                        }
                    }
                }
            }
            else if (actualMission.CheckFail(allPlayers[i]))
            {
                // "lose" is the default fail action; as with wins, only the local player's loss
                // stops checking and shows the loss screen.
                if (actualMission.FailAction == "lose") //default action
                {
                    allPlayers[i].PStatus = AFPlayer.Status.dead;

                    if (NetworkMaster.LocalPlayer.Equals(allPlayers[i]))
                    {
                        CancelInvoke("Check");
                        if (missionGUI)
                        {
                            missionGUI.OnLoose();
                        }
                    }
                }
                else
                {
                    // Any other fail action swaps in a follow-up mission the same way the success
                    // branch does.
                    actualMission = new Mission(filePath, actualMission.FailAction);
                    if (!actualMission.Initialized)
                    {
                        //failed to load fail action
                        allPlayers[i].PStatus = AFPlayer.Status.dead;

                        Chat.Instance.AddNewSystemMessage("SM-MiLoadFail|" + filePath);
                        CancelInvoke("Check");
                        if (missionGUI)
                        {
                            missionGUI.OnLoose();
                        }
                    }
                }
            }
        }

        //notify Mission GUI
        if (missionGUI)
        {
            // Called at the end of every tick, including the tick that stops checking.
            missionGUI.OnMissionStatusChecked();
        }
    }

    public string PlayerStatus()
    {
        if (NetworkMaster.Instance == null)
        {
            return string.Empty;
        }
        // Builds one line per remote, non-environment player from the team id or a space, colour
        // markup around the name, and a localized status. Any other status adds nothing after the
        // colon. Each line starts with a newline, and the first one is stripped at the end.
        // Example: a team-2 player P1 who is alive gives "2 [colour]P1[-]: " plus the MUI-PAlive
        // text.
        string retVal = string.Empty;
        AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
        for (int i = 0; i < allPlayer.Length; i++)
        {
            if (allPlayer[i].IsEnviroment() || allPlayer[i].IsLocalPlayer())
            {
                //skip the environment, we already printed local player state
                continue;
            }
            retVal += "\n" + (allPlayer[i].TeamID == 0 ? " " : allPlayer[i].TeamID.ToString()) + 
                " [" + PlayerMaterial.ColorStr(allPlayer[i].PColor) + 
                "]" + allPlayer[i].PlayerName + "[-]: ";
            switch (allPlayer[i].PStatus)
            {
                case AFPlayer.Status.playing:
                    retVal += Localization.instance.Get("MUI-PAlive");
                    break;
                case AFPlayer.Status.dead:
                    retVal += Localization.instance.Get("MUI-PDead");
                    break;
                case AFPlayer.Status.won:
                    retVal += Localization.instance.Get("MUI-PWon");
                    break;
                case AFPlayer.Status.loading:
                    retVal += Localization.instance.Get("MUI-PLoading");
                    break;
                case AFPlayer.Status.waitingForGameStart:
                    retVal += Localization.instance.Get("MUI-PWaiting");
                    break;
            }
        }
        return retVal != string.Empty ? retVal.Substring(1) : string.Empty;
    }

    public String MissionStatusWin(AFPlayer player)
    {
        // Empty when no mission is loaded or it failed to initialise; otherwise the mission builds
        // the string for the given player.
        if (actualMission == null || !actualMission.Initialized)
        {
            return string.Empty;
        }

        return actualMission.MissionStatusStringWin(player);
    }

    public String MissionStatusFail(AFPlayer player)
    {
        if (actualMission == null || !actualMission.Initialized)
        {
            return string.Empty;
        }

        return actualMission.MissionStatusStringFail(player);
    }

}
