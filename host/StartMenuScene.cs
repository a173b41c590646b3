// Part of the host (the start): builds scene "StartMenu" in code, as Unity's scene file held it (see SCENES.md).
using System;
using System.Collections.Generic;
using UnityEngine;
using static SceneBuilder;

public static class StartMenuScene
{
    // where the version server stand-in listens: a setting (AF_VERSION_SERVER), this machine by default
    public static string VersionServerURL
    {
        // The variable is used as set, even when empty; only when it is missing does the local
        // default on port 8123 apply. LoginServerHandler receives it as its only server URL.
        get { return Environment.GetEnvironmentVariable("AF_VERSION_SERVER") ?? "http://127.0.0.1:8123/"; }
    }

    public static void Build()
    {
        // the network master lives on over scene loads
        if (NetworkMaster.Instance == null)
        {
            // Created only when no instance exists yet, so building the start menu again keeps the
            // one master instead of adding a second. The object is activated only after both level
            // names are set.
            GameObject nm = Obj("_NetworkMaster", null, false);
            nm.AddComponent<NetworkView>();
            NetworkMaster master = nm.AddComponent<NetworkMaster>();
            // These are the two scene names the master is given: StartMenu, the scene this class
            // builds, and InGameMapview.
            Set(master, "disconnectedLevel", "StartMenu");
            Set(master, "inGameLevel", "InGameMapview");
            nm.SetActive(true);
        }

        // The handler is activated only after its default bindings are in place, as with the other
        // objects built inactive here.
        GameObject keys = Obj("KeyCombinationsHandler", null, false);
        KeyCombinationsHandler handler = keys.AddComponent<KeyCombinationsHandler>();
        Set(handler, "defaultKeyCombinations", DefaultKeys());
        keys.SetActive(true);

        Obj("Localization").AddComponent<Localization>();
        GameObject cursor = Obj("MouseCursor", null, false);
        UIMouseCursor mouseCursor = cursor.AddComponent<UIMouseCursor>();
        // Each of the ten cursor fields gets its own blank 32x32 texture.
        foreach (string tex in new[] { "t2Dstandart", "t2DselectUnit", "t2DselectAsteroid", "t2DselectUnitAsteroid", "t2DselectUnitAsteroidEUnit",
                                       "t2DselectUnitAsteroidPPoint", "t2DselectEnemyUnit", "t2Ddrag", "t2DRotate", "t2DeditText" })
            Set(mouseCursor, tex, new Texture2D(32, 32));
        cursor.SetActive(true);

        // The UI root stays inactive until the end of Build, so everything under it starts at once
        // with its references already wired.
        GameObject root = Obj("UI Root", null, false);

        // the start menu, shown by the version gate
        GameObject startMenu = Obj("StartMenu", root, false);
        GUI_StartMenu gui = startMenu.AddComponent<GUI_StartMenu>();
        // Edits to the name input call OnSetPlayerName on the menu's GUI component, which also
        // keeps the input itself as uiIPlayerName.
        UIInput playerName = InputField(startMenu, "InputPlayerName", gui, "OnSetPlayerName");
        Set(gui, "uiIPlayerName", playerName);

        // The lobby is built before the start and join buttons, since both are given it along with
        // the start menu.
        GameObject serverLobby = LobbyScene.Build(root, startMenu);

        BtnStartServer startServer = Button(startMenu, "BtnStartServer").gameObject.AddComponent<BtnStartServer>();
        Set(startServer, "serverLobby", serverLobby);
        Set(startServer, "startMenu", startMenu);

        // server address: an input and a popup list of the saved addresses
        GameObject serverAddr = Obj("ServerAddr", startMenu, false);
        // The editable popup joins an address input and a list of saved addresses; both report
        // their changes to it, and it is pointed at OnSetServerAddr on the start menu object.
        UIEditablePopupList addrList = serverAddr.AddComponent<UIEditablePopupList>();
        UIInput addrInput = InputField(serverAddr, "InputServerAddr", addrList, "OnInputChange");
        // The popup starts with the single item "-".
        UIPopupList addrPopup = Popup(serverAddr, "PopupList ServerAddr", addrList, "OnPopupListChange", "-");
        Set(gui, "uiEPLServerAddr", addrList);
        Set(addrList, "eventReciver", startMenu);
        Set(addrList, "functionName", "OnSetServerAddr");
        Set(addrList, "inputField", addrInput);
        Set(addrList, "popupList", addrPopup);
        // The options page's server list is given these same two PlayerPrefs keys, so both point
        // at the same saved entries.
        Set(addrList, "playerPrefsKey_Default", "actualServer");
        Set(addrList, "playerPrefsKey_List", "serverList");
        serverAddr.SetActive(true);

        // The join button is turned off before its script is added and turned on again only after
        // the lobby, menu and address input are set, so the script starts with all three.
        GameObject joinGo = Button(startMenu, "BtnJoinServer").gameObject;
        joinGo.SetActive(false);
        BtnJoinServer join = joinGo.AddComponent<BtnJoinServer>();
        Set(join, "serverLobby", serverLobby);
        Set(join, "startMenu", startMenu);
        Set(join, "serverURL", addrInput);
        joinGo.SetActive(true);

        // The options, key bindings, credits and exit button all hang under the start menu object.
        BuildOptions(startMenu, gui, addrList);
        BuildKeyBindings(startMenu, handler);
        BuildCredits(startMenu);
        Button(startMenu, "BtnExit").gameObject.AddComponent<BtnExit>();

        // the version gate
        GameObject login = Obj("LoginServerHandler", root, false);
        // the warning confirms itself when clicked (OnVersionConfirm hides the object that sent it)
        GameObject warning = MessageButton(root, "VersionWarning", login, "OnVersionConfirm").gameObject;
        // Hidden from the start; the handler receives it below as versionWarning.
        warning.SetActive(false);
        Label(warning, "LabelMsg", string.Empty);
        // The handler is added after the warning exists so the warning can be handed to it, and
        // the login object is activated only once all its fields are set.
        LoginServerHandler loginHandler = login.AddComponent<LoginServerHandler>();
        // A one-element list holding the configured version server address.
        Set(loginHandler, "serverURLs", new[] { VersionServerURL });
        // The ping and version requests are given as bare names, not full addresses.
        Set(loginHandler, "pingURL", "ping");
        Set(loginHandler, "getVersionURL", "getVersion");
        Set(loginHandler, "startMenu", startMenu);
        Set(loginHandler, "versionWarning", warning);
        // The download button sits inside the warning and, like the warning, reports to the login
        // object.
        MessageButton(warning, "BtnDownload", login, "OnVersionDownload");
        login.SetActive(true);

        // Only objects already switched on come up with the root. The start menu itself was built
        // inactive and is never activated here; LoginServerHandler holds it as startMenu.
        root.SetActive(true);
    }

    static void BuildOptions(GameObject startMenu, GUI_StartMenu gui, UIEditablePopupList addrList)
    {
        // The options pages use the plain Obj call; only the server page and the music object are
        // built inactive and switched on after wiring.
        GameObject options = Obj("Options", startMenu);

        GameObject speeds = Obj("Options_Speeds", options);
        Slider(speeds, "SliderMouseWheel", gui, "OnMouseSpeedWheelChange");
        Slider(speeds, "SliderMouseX", gui, "OnMouseSpeedXChange");
        Slider(speeds, "SliderScrollSpeed", gui, "OnScrollSpeedChange");
        Slider(speeds, "SliderTurnSpeed", gui, "OnTurnSpeedChange");
        Button(speeds, "BtnDefault", gui, "OnSetSpeedsToDefault");

        GameObject audio = Obj("Options_Audio", options);
        Slider(audio, "SliderVolume", gui, "OnAudioVolChange");
        Slider(audio, "SliderVolumeSystem", gui, "OnAudioVolSystemChange");
        Slider(audio, "SliderVolumeMusik", gui, "OnAudioVolMusikChange");
        Slider(audio, "SliderVolumeEffect", gui, "OnAudioVolEffectChange");
        Button(audio, "BtnDefault", gui, "OnSetAudioToDefault");
        // the menu's music, its volume follows the settings
        GameObject music = Obj("Music", startMenu, false);
        music.AddComponent<AudioSource>();
        Set(music.AddComponent<UIAudioController>(), "audioControlType", UIAudioController.AudioControlType.Musik);
        music.SetActive(true);

        // The server page is activated only once its list handler has the grid, the row and the
        // address popup as serverListManager.
        GameObject server = Obj("Options_Server", options, false);
        ServerListHandler list = server.AddComponent<ServerListHandler>();
        // This row, with its URL input and remove button, is handed to the list as
        // serverRowPrefab.
        GameObject row = Obj("ServerRow", server);
        InputField(row, "InputServerURL", list, "OnEntryChanged");
        Button(row, "BtnRemove", list, "OnRemoveEntry");
        Set(list, "listGrid", Grid(server, "Grid"));
        Set(list, "serverRowPrefab", row);
        Set(list, "serverListManager", addrList);
        Set(list, "playerPrefsKey_Default", "actualServer");
        Set(list, "playerPrefsKey_List", "serverList");
        server.SetActive(true);

        GameObject general = Obj("Options_General", options);
        // The language popup offers two items, in this order.
        Popup(general, "PopupList Language", gui, "OnLanguageChange", "Deutsch (Ger)", "Enlish (UK)");
        GameObject versionCheck = Obj("VersionCheck", general);
        // Each of the three version toggles calls its own handler on the GUI component.
        Toggle(versionCheck, "Opt_Test", gui, "OnVersion_Test");
        Toggle(versionCheck, "Opt_Release", gui, "OnVersion_Release");
        Toggle(versionCheck, "Opt_Alpha", gui, "OnVersion_Alpha");
        Slider(general, "SliderDetailLevelDistance", gui, "OnLoDChange");

        // the buttons that open each options page
        foreach (GameObject page in new[] { speeds, audio, server, general })
        {
            // One button per page, named Btn plus the page name (e.g. BtnOptions_Audio). Its
            // ToggleActive targets that page, and the toggle reports to OnExternalChange.
            GameObject btn = Obj("Btn" + page.name, options, false);
            ToggleActive toggle = btn.AddComponent<ToggleActive>();
            Set(toggle, "target", page);
            Toggle(btn, null, toggle, "OnExternalChange");
            btn.SetActive(true);
        }
    }

    static void BuildKeyBindings(GameObject startMenu, KeyCombinationsHandler handler)
    {
        GameObject page = Obj("KeyBindings", startMenu, false);
        KeyCombinationsUI ui = page.AddComponent<KeyCombinationsUI>();
        // The page keeps this row as keyCombinationRowPrefab. The collider lets it receive clicks,
        // and a click calls OnSetCombo on the page's KeyCombinationsUI.
        GameObject row = Obj("KeyComboRow", page);
        row.AddComponent<BoxCollider>();
        EventDelegate.Add(row.AddComponent<UIButton>().onClick, new EventDelegate(ui, "OnSetCombo"));
        Label(row, "LabCombo", string.Empty);
        LocLabel(row, "LabComboName", string.Empty);
        Set(ui, "keyCombinationsHandler", handler);
        Set(ui, "keyCombinationsGrid", Grid(page, "Grid"));
        Set(ui, "keyCombinationRowPrefab", row);
        // The reset button's game object is kept rather than its button component, and its click
        // goes to OnReset.
        Set(ui, "buttonReset", Button(page, "BtnReset", ui, "OnReset").gameObject);
        page.SetActive(true);
    }

    static void BuildCredits(GameObject startMenu)
    {
        GameObject credits = Obj("Credits", startMenu);
        BtnCreditsLinkhandler links = credits.AddComponent<BtnCreditsLinkhandler>();
        // One button per public method whose name starts with OnLoad, named by dropping those six
        // letters; e.g. a method OnLoadX gives BtnX wired to OnLoadX. With no such method, the
        // credits page has no buttons.
        foreach (var m in typeof(BtnCreditsLinkhandler).GetMethods())
            if (m.Name.StartsWith("OnLoad")) Button(credits, "Btn" + m.Name.Substring(6), links, m.Name);
    }

    // the game's default key bindings (the scene's inspector list)
    public static KeyCombination[] DefaultKeys()
    {
        // The three trigger kinds: on press, on release, and for as long as held.
        var on = KeyCombination.WhenEvent.OnPress;
        var off = KeyCombination.WhenEvent.OnRelease;
        var hold = KeyCombination.WhenEvent.While;
        // Thirty bindings. Each one with KeyCode.None sets exactly one of the three leading flags,
        // and each one with a key leaves all three false. Mouse0 to Mouse2 appear as keys for
        // selecting, rotating and dragging.
        return new[]
        {
            new KeyCombination(false, true, false, KeyCode.None, "AppendOrderMod", hold),
            new KeyCombination(false, false, false, KeyCode.Home, "CenterOnMainU", off),
            new KeyCombination(false, false, false, KeyCode.Space, "CenterOnTarget", off),
            new KeyCombination(false, false, false, KeyCode.Delete, "DeleteTarget", on),
            new KeyCombination(false, false, false, KeyCode.T, "FollowTarget", off),
            new KeyCombination(false, false, false, KeyCode.R, "KeyCamRotateUp", hold),
            new KeyCombination(false, false, false, KeyCode.F, "KeyCamRotateDown", hold),
            new KeyCombination(false, false, false, KeyCode.Q, "KeyCamRotateLeft", hold),
            new KeyCombination(false, false, false, KeyCode.E, "KeyCamRotateRight", hold),
            new KeyCombination(false, false, false, KeyCode.UpArrow, "KeyMapScrollUp", hold),
            new KeyCombination(false, false, false, KeyCode.DownArrow, "KeyMapScrollDown", hold),
            new KeyCombination(false, false, false, KeyCode.LeftArrow, "KeyMapScrollLeft", hold),
            new KeyCombination(false, false, false, KeyCode.RightArrow, "KeyMapScrollRight", hold),
            new KeyCombination(false, false, false, KeyCode.PageUp, "KeyMapScrollIn", hold),
            new KeyCombination(false, false, false, KeyCode.PageDown, "KeyMapScrollOut", hold),
            new KeyCombination(false, false, false, KeyCode.Mouse1, "MouseCamRotate", hold),
            new KeyCombination(false, false, false, KeyCode.Mouse2, "MouseMapDrag", hold),
            new KeyCombination(false, false, true, KeyCode.None, "MousePosVMod", hold),
            new KeyCombination(false, false, false, KeyCode.P, "PatrolKey", hold),
            new KeyCombination(true, false, false, KeyCode.None, "SelectGroupMod", hold),
            new KeyCombination(false, false, false, KeyCode.Mouse0, "SelectTarget", on),
            new KeyCombination(false, false, true, KeyCode.None, "SelectTargetClassMod", hold),
            new KeyCombination(false, false, false, KeyCode.C, "TargetToCenter", off),
            new KeyCombination(false, false, false, KeyCode.F3, "ToggleDebugScreen", off),
            new KeyCombination(false, false, false, KeyCode.A, "UnitIAttack", on),
            new KeyCombination(false, false, false, KeyCode.K, "UnitIDestroy", on),
            new KeyCombination(false, false, false, KeyCode.B, "UnitISBroadside", on),
            new KeyCombination(false, false, false, KeyCode.G, "UnitISFireMode", on),
            new KeyCombination(false, false, false, KeyCode.Tab, "UnitIToggleMode", on),
            new KeyCombination(false, false, false, KeyCode.X, "UnitIToggleMode2", on),
        };
    }
}
