/*
 * Runs one level on each client: it spawns starting forces, handles camera and selection input
 * every frame, and keeps the shared escape-level and input-ignore state. Start registers combined
 * key bindings and, on the server, imports the chosen map. Over the network, mapLoaded reports the
 * client ready, and placePlayer retries until a spawnpoint exists, then spawns the local player's
 * units (and, on the server, computer players' units) and announces the player as playing. Each
 * Update steps the escape-level cascade, then runs InputHandlerNotOverGUI and InputHandler, which
 * move the camera, build box and class selections, and manage numbered unit groups and patrol
 * routes. Slot 0 of the groups array is always the current selection, and slots 1 to 10 hold
 * groups bound to number keys. Static members (escape level, input-ignore flag, instance) let
 * other scripts query or change this state without a reference.
 */
using System;
using UnityEngine;

public class LevelEngine : MonoBehaviour
{
    /// <summary>
    /// Count of nested layers that Escape should close; callers raise it with EscLevelUp, Update
    /// lowers it, and Start resets it to 0. Escape opens the game menu only when it is 0.
    /// </summary>
    private static int escapeLevel;

    /// <summary>
    /// Its direct children are looked up by name in GetNwITemplate.
    /// </summary>
    public Transform templateHolder;

    /// <summary>
    /// Each entry is spawned in order for the local player and for non-pirate computer players, 15
    /// units apart along the spawnpoint's local x axis, with its cargo if that is not empty.
    /// </summary>
    [SerializeField]
    private StartUnits[] startUnits;
    /// <summary>
    /// Spawned only for CompPirate players, each with a fixed cargo and an AIPSpawn component.
    /// </summary>
    [SerializeField]
    private UnitTemplate[] startPirateUnits;

    [SerializeField]
    private Map levelMap;

    [SerializeField]
    private UnitGUI unitGUI;

    [SerializeField]
    private GroupGUI groupGUI;

    [SerializeField]
    private DetectLeaks detectLeaks;

    public GameObject MainMenuUIPanel;

    [SerializeField]
    private UIPanel stratIcons;
    /// <summary>
    /// The inactive "PrefabGroup" child of stratIcons, found in Start and cloned by
    /// AddNewStratGroupIcon for every new group icon.
    /// </summary>
    private GameObject prefabStratGroup;

    /// <summary>
    /// Last object hit by a selection or centering raycast.
    /// </summary>
    private GameObject hitedObj;

    /// <summary>
    /// Floored screen position where the box drag began; Vector2.zero means no box drag is in
    /// progress, which is why it is reset when the box is released.
    /// </summary>
    private Vector2 selectionMouseStart = Vector2.zero;

    /// <summary>
    /// Time.time of the last right mouse button press; Update counts a release within 0.2 s of it
    /// as a click.
    /// </summary>
    private float timeLRMBD;

    //Camera center and position related
    private CamMovement camMovement;
    /// <summary>
    /// Set by CenterCam; if the object is destroyed, InputHandler switches following off.
    /// </summary>
    private Transform camFollowT; //Transform to Follow
    /// <summary>
    /// Toggled by FollowTarget and cleared by map dragging or wheel zoom.
    /// </summary>
    private bool camFollow; //When true cam centers on camFollow

    /// <summary>
    /// Toggled by ToggleDebugScreen, together with detectLeaks.enabled.
    /// </summary>
    private bool showDebugInfo = false;

    //tells if esc was released between last reached esclevel and a lower one
    private static bool escLShouldBeTriggered = false;

    /// <summary>
    /// Found with FindObjectOfType in Start, so RPCs and input that use it rely on Start having
    /// run.
    /// </summary>
    private NetworkMaster networkMaster;

    /// <summary>
    /// Attempts made by placePlayer; reset on success and in Start. After more than 50 attempts at
    /// 0.25 s apart (about 12.5 s) the client closes its connection.
    /// </summary>
    private static int placeTrys;

    /// <summary>
    /// Eleven slots created in Awake. Slot 0 is the current selection, and slots 1 to 10 are bound
    /// to keys 1 to 9 and 0 (key 0 maps to slot 10). The same icon can sit in slot 0 and in a
    /// numbered slot at once.
    /// </summary>
    private StratGroupIcon[] groups;

    /// <summary>
    /// Drag rectangle whose localPosition, width and height are set directly in screen pixels from
    /// Input.mousePosition; on release the same values are compared with WorldToScreenPoint
    /// results.
    /// </summary>
    [SerializeField]
    private UISprite selectionBox;

    /// <summary>
    /// Parent of every patrol route; each new route is named "Patrol" plus the child count after it
    /// is added, so the first one on an empty root is "Patrol1".
    /// </summary>
    [SerializeField]
    private Transform patrolsRoot;
    /// <summary>
    /// Route being built while PatrolKey is held. Child 0 is the PathMarker line, and the children
    /// after it are the points, the last one being the point still being moved.
    /// </summary>
    private Transform aPatrol;

    [SerializeField]
    private GameObject movementTargetPrefab;
    /// <summary>
    /// Instantiated as the PathMarker child of each patrol; its renderer is cast to LineRenderer
    /// when the path is drawn.
    /// </summary>
    [SerializeField]
    private GameObject partolPathPrefab;
    /// <summary>
    /// One is instantiated under playerGroupsRoot for every new group icon and tied to that icon's
    /// unit group.
    /// </summary>
    [SerializeField]
    private GameObject groupHandlePrefab;

    [SerializeField]
    private Transform playerRoot;
    /// <summary>
    /// The "Groups" child of playerRoot, found in Start; parent of group position handles.
    /// </summary>
    private Transform playerGroupsRoot;

    /// <summary>
    /// if true inputs will be ignored
    /// </summary>
    private static float ignoreInputsSince;
    /// <summary>
    /// While true, both input handlers return at once. Update clears it on any mouse button release
    /// or once 0.5 s have passed since IgnoreInputs.
    /// </summary>
    private static bool ignoreInputs;

    /// <summary>
    /// The first LevelEngine to run Awake; later ones do not replace it.
    /// </summary>
    private static LevelEngine instance;

    public static float currentTimeScale = 1;

    /// <summary>
    /// Returns null when no instance exists yet or templateHolder has no direct child with that
    /// name; otherwise it returns that child's UnitTemplate component.
    /// </summary>
    public static UnitTemplate GetNwITemplate(string templateName)
    {
        if (instance == null)
            return null;

        Transform nwi = instance.templateHolder.FindChild(templateName);
        if (nwi == null)
            return null;

        return nwi.GetComponent<UnitTemplate>();
    }

    public static int EscapeLevel { get { return escapeLevel; } }
    /// <summary>
    /// Raises the escape level by one and returns the new value.
    /// </summary>
    public static int EscLevelUp()
    {
        escapeLevel = Mathf.Clamp(escapeLevel + 1, 0, int.MaxValue);
        return escapeLevel;
    }

    /// <summary>
    /// Sets the cascade flag from the level before the decrement, so while Update keeps calling it
    /// the level falls one step per frame until it reaches 0 or EscLevelReached clears the flag.
    /// Example: from 3 it goes 2, 1, 0 over three frames, and the flag becomes false on the call
    /// made at 0.
    /// </summary>
    private static int EscLevelDown()
    {
        escLShouldBeTriggered = escapeLevel > 0;
        return escapeLevel = Mathf.Clamp(escapeLevel - 1, 0, int.MaxValue);
    }

    /// <summary>
    /// True if EscapeLevel is lower then given escaplevel
    /// </summary>
    public static bool EscLevelReached(int localEscapeLevel)
    {
        if (EscapeLevel < localEscapeLevel)
            escLShouldBeTriggered = false; //look at comment above definition

        return EscapeLevel < localEscapeLevel;
    }

    /// <summary>
    /// Records the start time so Update can re-enable input after 0.5 s even if no mouse button is
    /// released.
    /// </summary>
    public static void IgnoreInputs()
    {
        ignoreInputs = true;
        ignoreInputsSince = Time.time;
    }

    public static void AcceptInputs()
    {
        ignoreInputs = false;
    }

    public static bool inputsIgnored
    {
        get { return ignoreInputs; }
    }

    public static LevelEngine Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Only the first instance registers itself; the groups array must exist before any input
    /// handler indexes it.
    /// </summary>
    void Awake()
    {
        if (!instance)
            instance = this;

        groups = new StratGroupIcon[11];
    }

    /// <summary>
    /// GameSettings.Init runs before anything that reads settings. Static counters are reset here
    /// because static fields keep their values when a scene is loaded again.
    /// </summary>
    void Start()
    {
        // Sets the draw order for this object's OnGUI calls.
        GUI.depth = 300;

        GameSettings.Init();

        MainMenuUIPanel.SetActive(false);

        escapeLevel = 0;
        placeTrys = 0;

        camMovement = gameObject.GetComponent<CamMovement>();
        networkMaster = (NetworkMaster)FindObjectOfType(typeof(NetworkMaster));

        {
            // Each combined binding joins two existing named combos under a new name that
            // InputHandler checks, e.g. "SelectGroupBox" is SelectGroupMod together with
            // SelectTarget. The base combos must already be registered for GetKeyCombo to find
            // them.
            KeyCombination k;

            k = KeyCombination.Combine(KeyCombinationsHandler.Instance.GetKeyCombo("MousePosVMod"), KeyCombinationsHandler.Instance.GetKeyCombo("MouseMapDrag"), "MouseMapDragV");
            KeyCombinationsHandler.Instance.RegisterKeyCombo(k);

            k = KeyCombination.Combine(KeyCombinationsHandler.Instance.GetKeyCombo("SelectGroupMod"), KeyCombinationsHandler.Instance.GetKeyCombo("SelectTarget"), "SelectGroupBox");
            KeyCombinationsHandler.Instance.RegisterKeyCombo(k);

            k = KeyCombination.Combine(KeyCombinationsHandler.Instance.GetKeyCombo("SelectTargetClassMod"), KeyCombinationsHandler.Instance.GetKeyCombo("SelectTarget"), "SelectTargetClass");
            KeyCombinationsHandler.Instance.RegisterKeyCombo(k);

            k = KeyCombination.Combine(KeyCombinationsHandler.Instance.GetKeyCombo("SelectTargetClassMod"), KeyCombinationsHandler.Instance.GetKeyCombo("DeleteTarget"), "DeleteTargetWhole");
            KeyCombinationsHandler.Instance.RegisterKeyCombo(k);

            k = KeyCombination.Combine(KeyCombinationsHandler.Instance.GetKeyCombo("AppendOrderMod"), KeyCombinationsHandler.Instance.GetKeyCombo("SelectTarget"), "SelectTargetQueue");
            KeyCombinationsHandler.Instance.RegisterKeyCombo(k);
        }

        // Only the server imports the map, from GameSettings.pathMap plus the file name saved in
        // PlayerPrefs under "PlayerMap".
        if (Network.isServer)
        {
            levelMap.ImportFromXML(GameSettings.pathMap + PlayerPrefs.GetString("PlayerMap"));
        }

        // The prefab icon and the whole strategic icon panel start hidden; wheel zoom shows the
        // panel again at full distance.
        prefabStratGroup = stratIcons.transform.FindChild("PrefabGroup").gameObject;
        prefabStratGroup.SetActive(false);
        stratIcons.gameObject.SetActive(false);

        playerGroupsRoot = playerRoot.FindChild("Groups");
        detectLeaks.enabled = false;
    }

    /// <summary>
    /// Is called when the map is loaded on all clients
    /// </summary>
    [RPC]
    private void mapLoaded()
    {
        // Marks the local player ready locally, then tells the other peers with a buffered RPC, so
        // peers that connect later also receive it.
        networkMaster.PlayerReady(Network.player);
        networkMaster.networkView.RPC("PlayerReady", RPCMode.OthersBuffered, Network.player);
    }

    /// <summary>
    /// Is called when server wants to place a player. Does it client sided and tells him back tht he is actually playing but sets his position.
    /// </summary>
    [RPC]
    private void placePlayer()
    {
        // Counted before the checks, so the 51st call is the one that disconnects.
        placeTrys++;

        // playerSpot is counted from 1, GetPlayerSpawn is counted from 0
        Transform playerSpawn = levelMap.GetSpawnpoint(NetworkMaster.LocalPlayer.Spawnpoint - 1);

        // Closes this client's own connection and sends a disconnection notification.
        if (placeTrys > 50)
        {
            Network.CloseConnection(Network.player, true);
            Debug.Log("Could not place player");
            return;
        }

        // A spawnpoint that is missing or still at the origin counts as not yet ready, so the call
        // is retried in 0.25 s.
        if (playerSpawn == null)
        {
            Invoke("placePlayer", 0.25f);
            return;
        }
        if (playerSpawn.position == Vector3.zero)
        {
            Invoke("placePlayer", 0.25f);
            return;
        }
        placeTrys = 0;

        // Centers the camera on the spawnpoint and turns it to the spawnpoint's yaw before units
        // appear.
        camMovement.setCenterHard(playerSpawn.transform.position);
        camMovement.SetLRRotationHard(playerSpawn.transform.rotation.eulerAngles.y);

        // Translate moves the spawnpoint Transform itself, so three start units stand at local x
        // offsets 0, 15 and 30, and the spawnpoint stays shifted afterwards.
        for (int i = 0; i < startUnits.Length; i++)
        {
            GameObject spawnUnit = startUnits[i].startUnitTemplate.GetAssembledGlobalUnit(playerSpawn.transform, NetworkMaster.LocalPlayer.ID);
            if (!MCargo.IsEmpty(startUnits[i].startCargo))
            {
                // Passes the result of GetGoodsCopy rather than the serialized startCargo array.
                spawnUnit.GetComponent<Unit>().CargoTransfer(MCargo.GetGoodsCopy(startUnits[i].startCargo));
            }
            playerSpawn.transform.Translate(15, 0, 0);
        }


        // Begins the mission only after the local player's units exist.
        MissionHandler.Instance.BeginMission();

        if (Network.isServer)
        {
            // Only the server spawns computer players' units, using the same spawnpoint indexing
            // (Spawnpoint minus 1) as the local player.
            AFPlayer[] comPlayers = networkMaster.GetComputerPlayer();
            if (comPlayers != null)
            {
                foreach (AFPlayer player in comPlayers)
                {
                    Transform comSpawn = levelMap.GetSpawnpoint(player.Spawnpoint - 1);
                    if (player.playerType != AFPlayer.Type.CompPirate)
                    {
                        for (int i = 0; i < startUnits.Length; i++)
                        {
                            GameObject startUnit = startUnits[i].startUnitTemplate.GetAssembledGlobalUnit(comSpawn.transform, player.ID);
                            if (startUnits.Length > i && !MCargo.IsEmpty(startUnits[i].startCargo))
                            {
                                startUnit.GetComponent<Unit>().CargoTransfer(MCargo.GetGoodsCopy(startUnits[i].startCargo));
                            }
                            comSpawn.transform.Translate(15, 0, 0);
                        }
                    }
                    else //player is pirate
                    {
                        // Every pirate unit receives this same fixed cargo of ship parts,
                        // Stemmater and chemicals.
                        MCargo.CargoBox[] pirateCargo = new MCargo.CargoBox[3];
                        pirateCargo[0] = new MCargo.CargoBox(MCargo.CargoType.ShipParts, 250);
                        pirateCargo[1] = new MCargo.CargoBox(MCargo.CargoType.Stemmater, 6750);
                        pirateCargo[2] = new MCargo.CargoBox(MCargo.CargoType.Chemical, 7000);

                        for (int i = 0; i < startPirateUnits.Length; i++)
                        {
                            GameObject pirUnit = startPirateUnits[i].GetAssembledGlobalUnit(comSpawn.transform, player.ID);
                            pirUnit.GetComponent<Unit>().CargoTransfer(pirateCargo);
                            // Each pirate unit gets its own AIPSpawn, loaded from CompEasy.xml in
                            // the AI tier folder.
                            pirUnit.AddComponent<AIPSpawn>().LoadTiersFromXMLFile(GameSettings.pathAIPlayerTiers + "CompEasy.xml"); //the pirates' AI player
                            comSpawn.transform.Translate(15, 0, 0);
                        }
                    }
                }
            }
        }

        // Sent to all peers and buffered, so peers that connect later also learn that this player
        // is playing.
        networkMaster.networkView.RPC("PlayerPlaying", RPCMode.AllBuffered, Network.player);
    }


    // Update is called once per frame
    void Update()
    {
        // Becomes true only for a short right-click that hits nothing.
        bool inputIsSelect = false; //for selecting the pointer on game scene

        if (!Screen.fullScreen)
        {
            // In windowed mode an odd dimension is reduced by one pixel, e.g. 1023x767 becomes
            // 1022x766.
            if (Screen.width % 2 != 0 || Screen.height % 2 != 0)
                Screen.SetResolution(Screen.width % 2 != 0 ? Screen.width - 1 : Screen.width, Screen.height % 2 != 0 ? Screen.height - 1 : Screen.height, Screen.fullScreen);
        }

        if (KeyCombinationsHandler.Check("ToggleDebugScreen"))
        {
            showDebugInfo = !showDebugInfo;
            detectLeaks.enabled = showDebugInfo;
        }

        if (showDebugInfo)
        {
            // avgFPS holds a sum of per-frame rates, divided by framesAdded for display.
            avgFPS += 1 / Time.deltaTime;
            framesAdded++;

            DebugLiveMsg.SetMsg(
                "FPS:" + (avgFPS / framesAdded).ToString("###.##")
                + "\nTime:" + Time.time);
            // True in the first frame after each half-second boundary. With deltaTime 0.016 and
            // Time.time 10.004, 10.004 % 0.5 is 0.004, so the sums are reset and each displayed
            // average covers about half a second.
            if (Time.time % 0.5f < Time.deltaTime)
            {
                avgFPS = 0;
                framesAdded = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            timeLRMBD = Time.time;
        }

        //true when mouse2 pressed without select.
        if (Input.GetKeyUp(KeyCode.Mouse1))
        {
            // Release within 0.2 s of the press: pressed at 5.00 and released at 5.15 gives 5.20 >
            // 5.15, so it is a click.
            if (timeLRMBD + 0.2f > Time.time)
            {
                // Casts up to 1000 units, ignoring layer 10; the click counts as a select only
                // when nothing is hit.
                Ray select = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                //if something obtructs ray
                inputIsSelect = !Physics.Raycast(select, out hit, 1000, ~(1 << 10));
            }
        }

        //if the esc esc esc. is/should not fit to pressung 3 times the esc key?
        if (escLShouldBeTriggered)
        {
            // Continues the one-step-per-frame descent started by an earlier EscLevelDown.
            EscLevelDown();
        }

        //if esc or mouse clicked not at gui else if camera is not following
        if ((Input.GetKeyDown(KeyCode.Escape) && escapeLevel > 0) || (inputIsSelect && !CursorOverGUIHandler.CursorOverGUI))
        {
            // Escape with open layers, or a short right-click on empty space outside the GUI,
            // closes one layer. The return skips every other input this frame, including
            // CursorOverGUIHandler.Reset and the ignoreInputs timeout.
            EscLevelDown();
            return;
        }
        else if (KeyCombinationsHandler.Check("CenterOnMainU") && unitGUI.ActiveUnit == null)
        {
            // Centers on the first unit in the local player's unit list, and only when no single
            // unit is active.
            camMovement.setCenterHard(NetworkMaster.LocalPlayer.PlayerUnits[0].transform.position);
        }

        // Both handlers read CursorOverGUI before Reset clears it for the next frame.
        InputHandlerNotOverGUI();


        InputHandler();
        CursorOverGUIHandler.Reset();

        if (ignoreInputs)
        {
            // Any mouse button release, or 0.5 s since IgnoreInputs, turns input back on; the
            // check runs after the handlers, so this frame's input is still ignored.
            if (Input.GetKeyUp(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse1) || Input.GetKeyUp(KeyCode.Mouse2))
                ignoreInputs = false;

            if (Time.time - ignoreInputsSince > 0.5f)
                AcceptInputs();
        }

    }

    /// <summary>
    /// Is a InputHandler for inputs which are only checked when the cursor is not over the user interface.
    /// </summary>
    void InputHandlerNotOverGUI()
    {
        // Every key action below is skipped while input is ignored or the cursor is over the GUI.
        // Speeds are multiplied by Time.deltaTime so movement does not depend on frame rate.
        if (ignoreInputs || CursorOverGUIHandler.CursorOverGUI)
            return;

        //toggle following to unit (when possible)
        if (KeyCombinationsHandler.Check("FollowTarget"))
        {
            // Only toggles the flag; the target is camFollowT, set by CenterCam.
            camFollow = !camFollow;
        }
        //Rotate Camera on keypress

        if (KeyCombinationsHandler.Check("KeyCamRotateLeft"))
        {
            camMovement.rotateLRBy(-GameSettings.CamTurnSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyCamRotateRight"))
        {
            camMovement.rotateLRBy(GameSettings.CamTurnSpeed.GetVal() * Time.deltaTime);
        }

        if (KeyCombinationsHandler.Check("KeyCamRotateUp"))
        {
            camMovement.rotateUDBy(GameSettings.CamTurnSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyCamRotateDown"))
        {
            camMovement.rotateUDBy(-GameSettings.CamTurnSpeed.GetVal() * Time.deltaTime);
        }

        //Scroll Camera on keypress
        if (KeyCombinationsHandler.Check("KeyMapScrollIn"))
        {
            camMovement.moveFBBy(GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyMapScrollOut"))
        {
            camMovement.moveFBBy(-GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyMapScrollLeft"))
        {
            camMovement.moveLRBy(-GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyMapScrollRight"))
        {
            camMovement.moveLRBy(GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyMapScrollUp"))
        {
            camMovement.moveUDBy(GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        if (KeyCombinationsHandler.Check("KeyMapScrollDown"))
        {
            camMovement.moveUDBy(-GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }

        //Center to active Unit
        if (KeyCombinationsHandler.Check("CenterOnTarget"))
        {
            // Centers on what is under the cursor and makes it the follow target.
            CenterCam();
        }

        //Select active Unit
        if (KeyCombinationsHandler.Check("SelectTarget"))
        {
            SelectActiveUnit();
        }
        else if (KeyCombinationsHandler.Check("SelectTargetClass"))
        {
            // Runs only if the cursor is on an own, non-phantom unit, which then becomes the
            // active unit.
            if (SelectActiveUnit())
            {
                // The radius grows with camera distance: a factor of 0 gives 600, 0.5 gives 3800
                // and 1 gives 7000.
                float selDist = 600.0f + camMovement.GetCamDistanceFac() * 6400.0f;


                // Collects own units within that radius that have the same name as the active
                // unit.
                Unit[] selection = NetworkMaster.LocalPlayer.PlayerUnitsNear(unitGUI.getActiveUnit().transform.position, selDist, unitGUI.getActiveUnit().name);

                if (selection.Length > 0)
                {
                    // The old selection icon is only removed from slot 0, not destroyed.
                    groupGUI.Deselect();
                    if (groups[0] != null)
                        DeselectSelection();

                    groups[0] = AddNewStratGroupIcon();

                    // Adds at most UnitGroup.MaxGroupsize units, in the order PlayerUnitsNear
                    // returned them.
                    for (int i = 0; i < selection.Length && i < UnitGroup.MaxGroupsize; i++)
                        groups[0].UGroup.Add(selection[i].gameObject);

                    // Places the group's handle at the average unit position before the group is
                    // selected and shown.
                    groups[0].UGroup.PositionHandler.SetToAvgGroupPosition();

                    SelectActiveGroup(0);

                    groups[0].gameObject.SetActive(true);
                }
            }
        }

    }

    void InputHandler()
    {
        if (ignoreInputs) return;

        // Edge scrolling when the mouse is within scrollBorder pixels of an edge; screen y starts
        // at the bottom, so the lower edge moves backward.
        if (Input.mousePosition.x < GameSettings.scrollBorder)
        {
            camMovement.moveLRBy(-GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        else
            if (Input.mousePosition.x > Screen.width - GameSettings.scrollBorder)
            {
                camMovement.moveLRBy(GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
            }

        if (Input.mousePosition.y < GameSettings.scrollBorder)
        {
            camMovement.moveFBBy(-GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
        }
        else
            if (Input.mousePosition.y > Screen.height - GameSettings.scrollBorder)
            {
                camMovement.moveFBBy(GameSettings.CamMoveSpeed.GetVal() * Time.deltaTime);
            }

        // Maps the camera distance factor to a shared scale: 0 gives 0.2, and 1 gives 3.2.
        GameSettings.distanceFac = camMovement.GetCamDistanceFac() * 3.0f + 0.2f;

        Vector3 mouseDelta = GameSettings.GetMouseDelta();

        // The drag modes exclude each other in this order; the MouseMapDrag check comes first and
        // also stops following.
        if (KeyCombinationsHandler.Check("MouseMapDrag"))
        {
            camFollow = false;
            if (mouseDelta.x != 0)
                camMovement.moveLRBy(mouseDelta.x);
            if (mouseDelta.y != 0)
                camMovement.moveFBBy(mouseDelta.y);
        }
        else if (KeyCombinationsHandler.Check("MouseMapDragV"))
        {
            if (mouseDelta.y != 0)
                camMovement.moveUDBy(mouseDelta.y);
        }
        else
        {
            if (KeyCombinationsHandler.Check("MouseCamRotate"))
            {
                if (mouseDelta.x != 0)
                    camMovement.rotateLRBy(mouseDelta.x);
                if (mouseDelta.y != 0)
                    camMovement.rotateUDBy(-mouseDelta.y);
            }
            //zoom camera to axis z in/out depending on mouse wheel input
            if (mouseDelta.z != 0)
            {
                // Each wheel step changes the distance by -6 times the wheel delta, so scrolling
                // forward brings the camera closer, and zooming stops following.
                camFollow = false;
                camMovement.setCamDistanceBy(-6 * mouseDelta.z);
                //Only show strat icons when zoomed in level 3
                stratIcons.gameObject.SetActive(camMovement.GetCamDistanceFac() == 1.0f);
            }
        }

        //Handle camfollow
        if (camFollow)
        {
            // Following recenters the camera every frame; a destroyed target switches following
            // off.
            if (camFollowT != null)
                camMovement.setCenterHard(camFollowT.position);
            else
                camFollow = false;
        }

        // When the modifier goes down, slot 0 becomes the group being edited: the active group's
        // icon if there is one, otherwise a new empty icon.
        if (KeyCombinationsHandler.Check("SelectGroupMod", KeyCombination.WhenEvent.OnPress))
        {
            if (groups[0] != null)
                DeselectSelection();

            if (groupGUI.ActiveGroup != null)
            {
                groups[0] = groupGUI.ActiveGroup.StratIcon;
            }
            else
            {
                groups[0] = AddNewStratGroupIcon();
            }
        }
        if (KeyCombinationsHandler.Check("SelectGroupMod", KeyCombination.WhenEvent.While))
        {
            //add units to new selection

            if (KeyCombinationsHandler.Check("SelectGroupBox", KeyCombination.WhenEvent.OnPress))
            {
                // Starts the box at the floored mouse pixel with a 1x1 size.
                selectionBox.gameObject.SetActive(true);
                selectionMouseStart.x = Mathf.Floor(Input.mousePosition.x);
                selectionMouseStart.y = Mathf.Floor(Input.mousePosition.y);

                selectionBox.transform.localPosition = new Vector3(Mathf.Floor(selectionMouseStart.x), Mathf.Floor(selectionMouseStart.y), selectionBox.transform.localPosition.z);
                selectionBox.width = 1;
                selectionBox.height = 1;
            }

            //update the selectionbox
            if (selectionMouseStart != Vector2.zero)
            {
                // The box's corner is the lower-left of the start and current points, and its size
                // is at least 1. Example: start (100,200) and mouse (40,260) give corner (40,200)
                // and a 60x60 size.
                Vector2 mousePos = new Vector2(Mathf.Floor(Input.mousePosition.x), Mathf.Floor(Input.mousePosition.y));
                if (selectionMouseStart != mousePos)
                {
                    selectionBox.transform.localPosition = new Vector3(Mathf.Min(selectionMouseStart.x, mousePos.x), Mathf.Min(selectionMouseStart.y, mousePos.y), selectionBox.transform.localPosition.z);
                    selectionBox.width = Mathf.Max(Mathf.Max(Mathf.CeilToInt(selectionMouseStart.x), Mathf.CeilToInt(mousePos.x)) - Mathf.CeilToInt(selectionBox.transform.localPosition.x), 1);
                    selectionBox.height = Mathf.Max(Mathf.Max(Mathf.CeilToInt(selectionMouseStart.y), Mathf.CeilToInt(mousePos.y)) - Mathf.CeilToInt(selectionBox.transform.localPosition.y), 1);
                }
            }

            // On release the box is ended. Units tagged "Unit" are added if their screen point
            // lies inside the box and they are in front of the camera at a depth of at most 1000.
            if (KeyCombinationsHandler.Check("SelectGroupBox", KeyCombination.WhenEvent.OnRelease) && groups[0] != null)
            {
                selectionMouseStart = Vector2.zero;

                Vector2 boxStart = selectionBox.transform.localPosition;
                Vector2 boxEnd = selectionBox.transform.localPosition + new Vector3(selectionBox.width, selectionBox.height, 0);

                Unit[] playerUnits = NetworkMaster.LocalPlayer.PlayerUnits;
                // The handle is recentered only for a group that started empty, so adding to an
                // existing group leaves its handle where it is.
                bool wasEmpty = (groups[0].UGroup.Count == 0);
                for (int i = 0; i < playerUnits.Length; i++)
                {
                    if (playerUnits[i].tag == "Unit")
                    {
                        Vector3 unitPoint = Camera.main.WorldToScreenPoint(playerUnits[i].transform.position);

                        if (unitPoint.x >= boxStart.x && unitPoint.x <= boxEnd.x
                            && unitPoint.y >= boxStart.y && unitPoint.y <= boxEnd.y
                            && unitPoint.z > 0 && unitPoint.z <= 1000)
                        {
                            groups[0].UGroup.Add(playerUnits[i].gameObject);
                        }
                    }
                }

                selectionBox.gameObject.SetActive(false);

                //Add Object to selection, if not already owned by a group and not already a task?
                Ray selectObj = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit selection;
                // The own unit directly under the cursor is also added, so a click without
                // dragging still selects it.
                if (Physics.Raycast(selectObj, out selection, 1000, ~(1 << 10)))
                {
                    hitedObj = selection.collider.gameObject;
                    if (hitedObj.tag == "Unit" && hitedObj.GetComponent<Unit>().Owner.IsLocalPlayer())
                    {
                        groups[0].UGroup.Add(hitedObj);
                    }
                }
                if ((groups[0] != null))
                {
                    if (groups[0].UGroup.Count > 0)
                    {
                        if (wasEmpty)
                        {
                            groups[0].UGroup.PositionHandler.SetToAvgGroupPosition();
                        }
                        SelectActiveGroup(0);
                        groups[0].gameObject.SetActive(true);
                    }
                    else
                    {
                        // An empty selection's icon is destroyed instead of being shown.
                        Destroy(groups[0].gameObject);
                    }
                }
            }
        }
        // Releasing the modifier hides the box and drops the selection icon if it stayed empty.
        if (KeyCombinationsHandler.Check("SelectGroupMod", KeyCombination.WhenEvent.OnRelease))
        {
            selectionBox.gameObject.SetActive(false);

            if ((groups[0] != null) && groups[0].UGroup.Count == 0)
                Destroy(groups[0].gameObject);
        }
        //move to group (when holding strg)
        //Add group (when holding shift)
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            // Ctrl plus a digit binds the current selection to that slot, destroys a different
            // icon already stored there, sets the GroupId, and sends a "GUI-GA|n" message.
            if (groups[0] != null)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    //delete group if old group on index
                    if ((groups[1] != null) && groups[1] != groups[0])
                        Destroy(groups[1].gameObject);

                    groups[1] = groups[0];
                    groups[1].GroupId = 1;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|1", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    //delete group if old group on index
                    if ((groups[2] != null) && groups[2] != groups[0])
                        Destroy(groups[2].gameObject);

                    groups[2] = groups[0];
                    groups[2].GroupId = 2;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|2", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    //delete group if old group on index
                    if ((groups[3] != null) && groups[3] != groups[0])
                        Destroy(groups[3].gameObject);

                    groups[3] = groups[0];
                    groups[3].GroupId = 3;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|3", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    //delete group if old group on index
                    if ((groups[4] != null) && groups[4] != groups[0])
                        Destroy(groups[4].gameObject);

                    groups[4] = groups[0];
                    groups[4].GroupId = 4;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|4", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    //delete group if old group on index
                    if ((groups[5] != null) && groups[5] != groups[0])
                        Destroy(groups[5].gameObject);

                    groups[5] = groups[0];
                    groups[5].GroupId = 5;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|5", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha6))
                {
                    //delete group if old group on index
                    if ((groups[6] != null) && groups[6] != groups[0])
                        Destroy(groups[6].gameObject);

                    groups[6] = groups[0];
                    groups[6].GroupId = 6;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|6", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha7))
                {
                    //delete group if old group on index
                    if ((groups[7] != null) && groups[7] != groups[0])
                        Destroy(groups[7].gameObject);

                    groups[7] = groups[0];
                    groups[7].GroupId = 7;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|7", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha8))
                {
                    //delete group if old group on index
                    if ((groups[8] != null) && groups[8] != groups[0])
                        Destroy(groups[8].gameObject);

                    groups[8] = groups[0];
                    groups[8].GroupId = 8;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|8", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha9))
                {
                    //delete group if old group on index
                    if ((groups[9] != null) && groups[9] != groups[0])
                        Destroy(groups[9].gameObject);

                    groups[9] = groups[0];
                    groups[9].GroupId = 9;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|9", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    //delete group if old group on index
                    if ((groups[10] != null) && groups[10] != groups[0])
                        Destroy(groups[10].gameObject);

                    groups[10] = groups[0];
                    groups[10].GroupId = 10;
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GA|10", null, null);
                }
            }

        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            //move to group where group is empty
            if (groups[0] != null)
            {
                // Shift plus a digit merges the selection into that slot through
                // AddSelectionToGroup and sends a "GUI-GP|n" message.
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    AddSelectionToGroup(1);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|1", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    AddSelectionToGroup(2);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|2", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    AddSelectionToGroup(3);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|3", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    AddSelectionToGroup(4);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|4", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    AddSelectionToGroup(5);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|5", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha6))
                {
                    AddSelectionToGroup(6);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|6", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha7))
                {
                    AddSelectionToGroup(7);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|7", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha8))
                {
                    AddSelectionToGroup(8);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|8", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha9))
                {
                    AddSelectionToGroup(9);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|9", null, null);
                }
                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    AddSelectionToGroup(10);
                    NetworkMaster.LocalPlayer.MessageHandler("GUI-GP|10", null, null);
                }
            }
        }
        else
        {
            //Select group by number key
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                // A plain digit selects the stored group; an empty slot only clears the group GUI.
                SelectActiveGroup(1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                SelectActiveGroup(2);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                SelectActiveGroup(3);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                SelectActiveGroup(4);
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                SelectActiveGroup(5);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                SelectActiveGroup(6);
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                SelectActiveGroup(7);
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                SelectActiveGroup(8);
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                SelectActiveGroup(9);
            }
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                SelectActiveGroup(10);
            }
        }

        //Patrol key
        if (KeyCombinationsHandler.Check("PatrolKey", KeyCombination.WhenEvent.OnPress))
        {
            // On press, a new route starts with a hidden path line and its first point at the
            // camera center.
            UIMouseCursor.Set(UIMouseCursor.Mode.drag);

            aPatrol = new GameObject().transform;
            aPatrol.transform.parent = patrolsRoot;
            aPatrol.name = "Patrol" + patrolsRoot.childCount;

            GameObject lineDrawer = (GameObject)Instantiate(partolPathPrefab);
            lineDrawer.name = "PathMarker";
            lineDrawer.transform.parent = aPatrol.transform;

            lineDrawer.renderer.enabled = false;

            GameObject newPoint = (GameObject)Instantiate(movementTargetPrefab, camMovement.getCenter(), Quaternion.identity);
            // The name is taken before the point is parented, and PathMarker is already a child,
            // so the first point is "Point1".
            newPoint.name = "Point" + aPatrol.transform.childCount;
            newPoint.tag = "PatrolTarget";
            newPoint.transform.parent = aPatrol.transform;
            newPoint.GetComponent<MovementTarget>().SetType(MovementTarget.MovementType.patrol);
        }
        if (KeyCombinationsHandler.Check("PatrolKey", KeyCombination.WhenEvent.While))
        {
            // While the key is held, the newest point follows the mouse: vertically with
            // MousePosVMod, otherwise in the horizontal plane.
            Transform lineDrawer = aPatrol.FindChild("PathMarker");
            Transform curPoint = aPatrol.GetChild(aPatrol.childCount - 1);
            //add points
            mouseDelta = GameSettings.GetMouseDelta();
            if (KeyCombinationsHandler.Check("MousePosVMod"))
            {
                //set lengths change vertical
                curPoint.Translate(0, mouseDelta.y, 0);
            }
            else
            {
                //set normal
                Vector3 transf = new Vector3(mouseDelta.x, 0, mouseDelta.y);
                // Rotates the mouse delta by the full camera rotation and then keeps only x and z,
                // so dragging follows the view direction.
                transf = Camera.main.transform.rotation * transf;
                curPoint.Translate(transf.x, 0, transf.z);
            }

            // Line vertex childCount - 2 is the newest point: with PathMarker and two points it is
            // vertex 1. The bound keeps the index at 49 or below.
            if (aPatrol.childCount < 52)
            {
                ((LineRenderer)lineDrawer.renderer).SetPosition(aPatrol.childCount - 2, curPoint.position);
            }

            if (KeyCombinationsHandler.Check("SelectTarget"))
            {
                // SelectTarget fixes the current point by enabling its collider, and the next
                // point starts at the same position.
                curPoint.collider.enabled = true;

                GameObject newPoint = (GameObject)Instantiate(movementTargetPrefab, curPoint.position, Quaternion.identity);
                newPoint.name = "Point" + aPatrol.transform.childCount;
                newPoint.tag = "PatrolTarget";
                newPoint.transform.parent = aPatrol.transform;
                newPoint.GetComponent<MovementTarget>().SetType(MovementTarget.MovementType.patrol);

                // When the second point is added, the line appears and vertices 2 to 49 are set to
                // the first point, so the path draws back to its start until more points fill
                // those vertices.
                if (aPatrol.transform.childCount == 3)
                {
                    LineRenderer l = (LineRenderer)lineDrawer.renderer;
                    l.renderer.enabled = true;
                    Vector3 mid = aPatrol.GetChild(1).position;
                    for (int i = 2; i < 50; i++)
                    {
                        l.SetPosition(i, mid);
                    }
                }
            }
        }
        if (KeyCombinationsHandler.Check("PatrolKey", KeyCombination.WhenEvent.OnRelease))
        {
            // A route with only its first point is discarded. Otherwise the point being moved is
            // kept and made final by enabling its collider.
            if (aPatrol.childCount <= 2)
            {
                Destroy(aPatrol.gameObject);
                UIMouseCursor.Set(UIMouseCursor.Mode.standart);
            }
            else
            {
                Transform curPoint = aPatrol.GetChild(aPatrol.childCount - 1);
                curPoint.collider.enabled = true;

                UIMouseCursor.Set(UIMouseCursor.Mode.standart);
            }
        }


        //toggle game menu
        if (Input.GetKeyDown(KeyCode.Escape) && escapeLevel == 0)
        {
            // Escape at level 0, or F10, opens the game menu; time is paused only in singleplayer.
            if (networkMaster.IsSingleplayer)
                Time.timeScale = 0;
            MainMenuUIPanel.SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.F10))
        {
            if (networkMaster.IsSingleplayer)
                Time.timeScale = 0;
            MainMenuUIPanel.SetActive(true);
        }
    }
    /// <summary>
    /// Merges the selection's units into an existing group, or stores the selection icon itself in
    /// an empty slot. It then clears slot 0 and selects that slot's group.
    /// </summary>
    private void AddSelectionToGroup(int index)
    {
        if (groups[index] != null)
        {
            groups[index].UGroup.Add(groups[0].UGroup);
        }
        else
        {
            groups[index] = groups[0];
        }
        if (index != 0)
            groups[index].GroupId = index;

        DeselectSelection();
        SelectActiveGroup(index);
    }

    /// <summary>
    /// Makes sGI the current selection: the previous group is deselected in the GUI, any single
    /// active unit is deselected, and the GUI shows sGI's unit group.
    /// </summary>
    public void SelectActiveGroup(StratGroupIcon sGI)
    {
        if (sGI == null)
            return;

        if (groups[0] != null)
            groupGUI.Deselect();

        groups[0] = sGI;
        unitGUI.deselectUnit();
        groupGUI.SetActiveGroup(sGI.UGroup);
    }

    /// <summary>
    /// An empty slot clears the group GUI but leaves slot 0 unchanged.
    /// </summary>
    private void SelectActiveGroup(int index)
    {
        if (groups[index] != null)
            SelectActiveGroup(groups[index]);
        else
            groupGUI.Deselect();
    }

    /// <summary>
    /// The icon panel is activated while the icon is cloned and left inactive afterwards, whatever
    /// its earlier state. A group handle under playerGroupsRoot is initialized with the icon's unit
    /// group.
    /// </summary>
    public StratGroupIcon AddNewStratGroupIcon()
    {
        //Create new group icon
        stratIcons.gameObject.SetActive(true);

        GameObject go = NGUITools.AddChild(stratIcons.gameObject, prefabStratGroup);

        StratGroupIcon sg = go.GetComponent<StratGroupIcon>();
        sg.gameObject.SetActive(true);

        //creates the groupmarker
        GameObject gPH = (GameObject)Instantiate(groupHandlePrefab);
        gPH.transform.parent = playerGroupsRoot;
        gPH.GetComponent<GroupPositionHandler>().Init(sg.UGroup);

        stratIcons.gameObject.SetActive(false);
        return sg;
    }

    /// <summary>
    /// Only releases the slot 0 reference; the icon and its group remain, for example in a numbered
    /// slot.
    /// </summary>
    public void DeselectSelection()
    {
        if (groups[0] == null)
            return;

        groups[0] = null;
    }

    //Select the own unit at the mouse position
    private bool SelectActiveUnit()
    {
        // Raycasts up to 1000 units, ignoring layer 10. Only an own, non-phantom unit becomes
        // active, and the return value tells SelectTargetClass whether that happened.
        Vector3 currentMousePosition = Input.mousePosition;

        Ray ray = Camera.main.ScreenPointToRay(currentMousePosition);
        RaycastHit selection;
        if (Physics.Raycast(ray, out selection, 1000, ~(1 << 10))) //if there is one, check if we are pointing at an own unit
        {
            hitedObj = selection.collider.gameObject;

            if (hitedObj.tag == "Unit" && hitedObj.GetComponent<Unit>().Owner.IsLocalPlayer() && !hitedObj.GetComponent<Unit>().IsPhantom())
            {
                unitGUI.setActiveUnit(hitedObj);
                return true;
            }
        }

        return false;
    }

    //Center the camera to the unit at your mouse position
    private void CenterCam()
    {
        // Accepts units of any owner, asteroids and mission objects. It sets the follow target but
        // does not switch following on.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit selection;
        if (Physics.Raycast(ray, out selection, 1000, ~(1 << 10))) //if there is one, check if we are pointing at an every unit
        {
            hitedObj = selection.collider.gameObject;

            if (hitedObj.tag == "Unit" || hitedObj.tag == "Asteroid" || hitedObj.tag == "MissionObject")
            {
                camFollowT = hitedObj.transform;
                camMovement.setCenterHard(hitedObj.transform.position);
            }
        }
    }

    /// <summary>
    /// Gives other scripts the mouse movement as a world-space delta in the same drag modes as the
    /// patrol tool.
    /// </summary>
    public static Vector3 GetPositionDelta()
    {

        //if mouserotation activ no positiondelta
        if (KeyCombinationsHandler.Check("MouseCamRotate"))
            return Vector3.zero;

        Vector3 mouseDelta = GameSettings.GetMouseDelta();

        //if Vmod
        if (KeyCombinationsHandler.Check("MousePosVMod"))
            return new Vector3(0, mouseDelta.y, 0);

        //normal movement
        if (CamMovement.Instance != null)
        {
            // Rotates (x, 0, y) by the camera's yaw only, so horizontal dragging matches the way
            // the camera faces; without a CamMovement instance the raw screen-plane delta is
            // returned.
            return Quaternion.Euler(0, CamMovement.Instance.GetYRotation(), 0) * new Vector3(mouseDelta.x, 0, mouseDelta.y);
        }
        else
            return new Vector3(mouseDelta.x, mouseDelta.y, 0);

    }

    /// <summary>
    /// Serializable so start units and their cargo can be set in the inspector.
    /// </summary>
    [Serializable]
    class StartUnits
    {
        public UnitTemplate startUnitTemplate;
        public MCargo.CargoBox[] startCargo;
    }


    /// <summary>
    /// Running sum of per-frame rates and its frame count, reset every half second in Update.
    /// </summary>
    float avgFPS = 0;
    int framesAdded = 0;
}
