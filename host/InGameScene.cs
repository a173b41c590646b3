// Part of the host (the start): builds scene "InGameMapview" in code, as Unity's scene file held it (see SCENES.md).
using System;
using System.Reflection;
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// Builds the in-game map view from code, in a fixed order. Build first makes sure the shared
/// prefabs exist and sets execution order for two target-picking scripts. It then creates the
/// manager objects, copies of the unit templates, the camera rig with LevelEngine, the map, the UI
/// root and its panels, and finally gives LevelEngine its references. Private fields are filled
/// through SceneBuilder.Set with the field name as a string, so each string must match a field on
/// the target component. The panel builders return their main component so that later steps can
/// wire them together.
/// </summary>
public static class InGameScene
{
    // the system message keys GUI_SysMessageHandler knows (index 0 is the default)
    static readonly string[] MessageKeys = { "SM-Default", "Attack", "Destroyed", "LowFuel", "DroneRange", "LowMass", "LowEnergy" };

    public static void Build()
    {
        // Prefabs.Build returns at once after its first call, so calling it on every scene load is
        // cheap. It must run before anything below reads a Prefabs field or Prefabs.Templates.
        Prefabs.Build();
        // the game's Script Execution Order: scripts that pick a target with the mouse (an own unit too) run before
        // LevelEngine, which they tell to ignore that click (LevelEngine.IgnoreInputs) instead of selecting the unit
        Engine.ExecutionOrder[typeof(UISelectTarget)] = -10;
        Engine.ExecutionOrder[typeof(Btn_Tow)] = -10;

        // the key bindings first: their Start must run before LevelEngine.Start
        Set(Obj("KeyCombinationsHandler").AddComponent<KeyCombinationsHandler>(), "defaultKeyCombinations", StartMenuScene.DefaultKeys());
        Obj("Localization").AddComponent<Localization>();
        Obj("MouseCursor").AddComponent<UIMouseCursor>();
        PlayerMaterial playerMaterial = Obj("PlayerMaterial").AddComponent<PlayerMaterial>();
        // The colour names in PlayerMaterial.validColors also serve as field names on
        // PlayerMaterial. Index i pairs each name with PlayerMats[i], which Prefabs.Build made in
        // the same order, so validColors needs at least as many entries as the eight PlayerMats.
        for (int i = 0; i < Prefabs.PlayerMats.Length; i++) Set(playerMaterial, PlayerMaterial.validColors[i], Prefabs.PlayerMats[i]);
        GameObject music = Obj("Music");
        MusicHandler musicHandler = music.AddComponent<MusicHandler>();
        Set(musicHandler, "audioSource", music.AddComponent<AudioSource>());
        // The in-game list and the in-fight list each hold one clip.
        Set(musicHandler, "inGameMusic", new[] { new AudioClip("InGameMusic", 120f) });
        Set(musicHandler, "inFightMusic", new[] { new AudioClip("FightMusic", 60f) });
        Set(music.AddComponent<UIAudioController>(), "audioControlType", UIAudioController.AudioControlType.Musik);
        // Kept in a local because LevelEngine is given this DetectLeaks at the end of Build.
        DetectLeaks leaks = Obj("DetectLeaks").AddComponent<DetectLeaks>();

        // the unit templates (their Start, which finds the localization, runs before the start units are made)
        GameObject templates = Obj("Templates");
        // Each template prefab is instantiated and placed under "Templates"; Instantiate names
        // every copy "<name>(Clone)".
        foreach (var t in Prefabs.Templates)
            ((GameObject)UnityEngine.Object.Instantiate(t.Value)).transform.parent = templates.transform;
        // Strips the suffix so that Template(templates, key) and Transform.Find can reach each
        // copy by its plain key. For example, "Fighter(Clone)" becomes "Fighter".
        foreach (Transform t in templates.transform) t.name = t.name.Replace("(Clone)", string.Empty);

        // the camera rig: LevelEngine and CamMovement turn and move it, the camera looks at its centre
        GameObject rig = Obj("CamRig");
        rig.AddComponent<MeshRenderer>();
        rig.AddComponent<NetworkView>();
        GameObject camera = Obj("Camera", rig);
        // The MainCamera tag makes Camera.main return this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        CamMovement camMovement = rig.AddComponent<CamMovement>();
        camMovement.cammera = camera;
        // The starting distance of 80 lies inside the 10 to 300 range set here.
        camMovement.minCamDistance = 10f;
        camMovement.maxCamDistance = 300f;
        camMovement.initialCamDist = 80f;
        // LevelEngine shares the rig with CamMovement. The local is passed to the map and the
        // group panel now and receives its own references at the end of Build.
        LevelEngine levelEngine = rig.AddComponent<LevelEngine>();

        GameObject map = Obj("Map");
        map.AddComponent<NetworkView>();
        Obj("Asteroids", map);
        Obj("SpawnPoints", map);
        Obj("Nebulas", map);
        // Map gets one prefab in each array and a reference back to levelEngine; LevelEngine later
        // receives levelMap, so the two refer to each other.
        Map levelMap = map.AddComponent<Map>();
        Set(levelMap, "spawnpointPrefab", Prefabs.Spawnpoint);
        Set(levelMap, "asteroidPrefabs", new[] { Prefabs.Asteroid });
        Set(levelMap, "asteroidMaterials", new[] { Prefabs.Rock });
        Set(levelMap, "asteroidSpawnPrefab", Prefabs.AsteroidSpawn);
        Set(levelMap, "nebulaPrefabs", new[] { Prefabs.Nebula });
        Set(levelMap, "levelEngine", levelEngine);

        GameObject ui = Obj("UI Root");
        GameObject chatGo = Obj("Chat", ui);
        chatGo.AddComponent<NetworkView>();
        // The in-game chat has its own NetworkView, and its input field reports to
        // chat.OnNewMessage.
        Chat chat = chatGo.AddComponent<Chat>();
        Set(chat, "outputLabel", Label(chatGo, "LabelChat", string.Empty));
        Set(chat, "outputScrollPanel", chatGo.AddComponent<UIScrollView>());
        Set(chat, "inputInput", InputField(chatGo, "InputChat", chat, "OnNewMessage"));
        GameObject debug = Obj("DebugLiveMsg", ui);
        Set(debug.AddComponent<DebugLiveMsg>(), "label", debug.AddComponent<UILabel>());
        SpriteWidget(ui, "CursorOverGUI", "BG").gameObject.AddComponent<CursorOverGUIHandler>();

        // MissionHandler sits outside the UI root with its own NetworkView; it and GUI_Mission are
        // given references to each other below.
        GameObject missionGo = Obj("MissionHandler");
        missionGo.AddComponent<NetworkView>();
        MissionHandler missionHandler = missionGo.AddComponent<MissionHandler>();
        GUI_Mission missionGUI = Obj("Mission", ui).AddComponent<GUI_Mission>();
        Set(missionGUI, "missionHandler", missionHandler);
        // Each field name starts with the three characters "uiL", which Substring(3) drops for the
        // label object's name. For example, "uiLMissionName" yields a child named "MissionName".
        foreach (string label in new[] { "uiLMissionName", "uiLMissionDesc", "uiLMissionStatusWin", "uiLMissionStatusFail", "uiLPlayerStatus" })
            Set(missionGUI, label, Label(missionGUI.gameObject, label.Substring(3), string.Empty));
        Set(missionHandler, "missionGUI", missionGUI);
        Set(missionHandler, "missionObjectRoot", Obj("MissionObjects").transform);
        Set(missionHandler, "missionObjectPrefabs", new[] { Prefabs.Beacon.GetComponent<MissionObject>() });
        Set(missionHandler, "PlayerPrefsVarKey", "PlayerMission");
        GameObject tooltip = Obj("Tooltip", ui);   // the text a piece under the mouse shows (UITooltip.ShowText)
        Set(tooltip.AddComponent<UITooltip>(), "text", Label(tooltip, "Label", string.Empty));

        // The order matters: the sub menu exists before the unit panel that takes it, and the unit
        // panel exists before the group panel and the find-units list. The find-units list is then
        // stored back on unitGUI.
        GUI_SubMenu subMenu = BuildSubMenu(ui, templates);
        UnitGUI unitGUI = BuildUnitGUI(ui, camera, subMenu);
        GroupGUI groupGUI = BuildGroupGUI(ui, levelEngine, camMovement, unitGUI);
        unitGUI.gui_findUnits = BuildFindUnits(ui, unitGUI);
        BuildSysMessages(ui);

        // the strategic group icons (shown when zoomed out) and the box of a box selection
        UIPanel stratIcons = Obj("StratIcons", ui).AddComponent<UIPanel>();
        // This "PrefabGroup" child carries a collider, two labels, a BG sprite and StratGroupIcon
        // under the StratIcons panel.
        GameObject group = Obj("PrefabGroup", stratIcons.gameObject);
        group.AddComponent<BoxCollider>();
        Label(group, "Lable_GroupID", string.Empty);
        Label(group, "Lable_GroupMCount", string.Empty);
        SpriteWidget(group, "BG", "StratGroup");
        group.AddComponent<StratGroupIcon>();
        UISprite selectionBox = SpriteWidget(ui, "SelectionBox", "SelectionBox");
        // The selection box starts hidden.
        selectionBox.gameObject.SetActive(false);

        // the in-game menu (Escape, F10)
        GameObject menu = Obj("MainMenu", ui);
        // BtnBack is told which object is the menu panel.
        Set(Button(menu, "BtnBack").gameObject.AddComponent<BtnBack>(), "MainMenuUIPanel", menu);
        Button(menu, "BtnMainMenu").gameObject.AddComponent<BtnMainMenu>();
        Button(menu, "BtnExit").gameObject.AddComponent<BtnExit>();

        // LevelEngine's references are set last because every value handed over must already
        // exist.
        Set(levelEngine, "templateHolder", templates.transform);
        // The Mothership starts with one cargo box of 2000 Mass; the Freighter and the two
        // Fighters start with empty cargo. The keys must match the trimmed template names.
        Set(levelEngine, "startUnits", StartUnits(templates, ("Mothership", 2000), ("Freighter", 0), ("Fighter", 0), ("Fighter", 0)));
        // Pirate start units are taken straight from the templates, without cargo: two Fighters
        // and a Freighter.
        Set(levelEngine, "startPirateUnits", new[] { Template(templates, "Fighter"), Template(templates, "Fighter"), Template(templates, "Freighter") });
        Set(levelEngine, "levelMap", levelMap);
        Set(levelEngine, "unitGUI", unitGUI);
        Set(levelEngine, "groupGUI", groupGUI);
        Set(levelEngine, "detectLeaks", leaks);
        // MainMenuUIPanel is public, so it is assigned directly rather than through Set.
        levelEngine.MainMenuUIPanel = menu;
        Set(levelEngine, "stratIcons", stratIcons);
        Set(levelEngine, "selectionBox", selectionBox);
        Set(levelEngine, "patrolsRoot", Obj("Patrols").transform);
        Set(levelEngine, "movementTargetPrefab", Prefabs.MoveTarget);
        Set(levelEngine, "partolPathPrefab", Prefabs.PatrolPath);
        Set(levelEngine, "groupHandlePrefab", Prefabs.GroupHandle);
        GameObject player = Obj("Player");
        Obj("Groups", player);
        Set(levelEngine, "playerRoot", player.transform);
    }

    /// <summary>
    /// Looks up a template copy by its exact child name. Transform.Find returns null for an unknown
    /// key, and then GetComponent fails on that null.
    /// </summary>
    static UnitTemplate Template(GameObject templates, string key)
    {
        return templates.transform.Find(key).GetComponent<UnitTemplate>();
    }

    // LevelEngine's private StartUnits list: a template and the Mass it starts with
    static Array StartUnits(GameObject templates, params (string key, int mass)[] units)
    {
        // LevelEngine.StartUnits is a non-public nested type, so it is reached through reflection.
        // Array.CreateInstance builds an array of that exact element type, so the result can be
        // assigned to LevelEngine's field.
        Type type = typeof(LevelEngine).GetNestedType("StartUnits", BindingFlags.NonPublic);
        Array list = Array.CreateInstance(type, units.Length);
        for (int i = 0; i < units.Length; i++)
        {
            // The true argument lets Activator use a non-public parameterless constructor.
            object entry = Activator.CreateInstance(type, true);
            Set(entry, "startUnitTemplate", Template(templates, units[i].key));
            // A positive mass gives one Mass box, and zero gives an empty array rather than null.
            // For example, ("Mothership", 2000) gets one box of 2000, and ("Fighter", 0) gets
            // none.
            Set(entry, "startCargo", units[i].mass > 0 ? new[] { new MCargo.CargoBox(MCargo.CargoType.Mass, units[i].mass) } : new MCargo.CargoBox[0]);
            list.SetValue(entry, i);
        }
        return list;
    }

    // a button with a collider, a "BG" sprite and a tooltip, as the panels copy it
    static GameObject EmptyButton(GameObject parent, string name)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        SpriteWidget(go, "BG", "btn_Empty");
        Prefabs.Tip(go);
        // The button is left inactive so the source never shows itself. Prefabs.Tip gave it a
        // ToolTip with empty text, which callers fetch to switch on parseValues.
        go.SetActive(false);
        return go;
    }

    static GUI_SubMenu BuildSubMenu(GameObject ui, GameObject templates)
    {
        // The sub menu object starts inactive.
        GameObject go = Obj("SubMenu", ui, false);
        GUI_SubMenu subMenu = go.AddComponent<GUI_SubMenu>();
        GameObject btn = EmptyButton(go, "BtnEmpty");
        btn.GetComponent<ToolTip>().parseValues = true;   // the menus' buttons take "KEY|values" tooltips
        Set(subMenu, "btnEmpty", btn);
        GameObject tex = EmptyButton(go, "BtnEmpty2DTex");
        tex.GetComponent<ToolTip>().parseValues = true;   // the build buttons' "KEY|cost|time|name" tooltips too
        SpriteWidget(tex, "BG-Color", "btn_Empty");
        Set(subMenu, "btnEmpty2DTex", tex);
        // The sprite source has an empty sprite name.
        Set(subMenu, "spriteEmpty2DTex", SpriteWidget(go, "SpriteEmpty", string.Empty).gameObject);
        Set(subMenu, "labEmpty", Label(go, "LabEmpty", string.Empty).gameObject);
        GameObject popup = Popup(go, "PopupEmpty", null, null).gameObject;
        Prefabs.Tip(popup);
        Set(subMenu, "popupEmpty", popup);
        GameObject check = Toggle(go, "CheckBoxEmpty", null, null).gameObject;
        Prefabs.Tip(check);
        Label(check, "Lable", string.Empty).gameObject.AddComponent<UILocalize>();   // the text set is the key
        Set(subMenu, "btnCheckBoxEmpty", check);
        GameObject cargo = Obj("CargoIndicatorEmpty", go);
        Prefabs.Tip(cargo);
        Label(cargo, "Label", string.Empty);
        SpriteWidget(cargo, "Icon", string.Empty);
        Set(subMenu, "cargoIndicatorEmpty", cargo);
        // The sub menu takes the templates GameObject itself, while LevelEngine takes its
        // transform.
        Set(subMenu, "templateHolder", templates);
        // Every child of the sub menu is deactivated, including the popup, toggle, label and
        // sprite sources, which were created active, so all of them act as hidden sources.
        foreach (Transform t in go.transform) t.gameObject.SetActive(false);
        return subMenu;
    }

    // the panel of the selected unit (active at load so that Start sets UnitGUI.Instance; it hides itself)
    static UnitGUI BuildUnitGUI(GameObject ui, GameObject camera, GUI_SubMenu subMenu)
    {
        GameObject go = Obj("UnitGUI", ui);
        UnitGUI unitGUI = go.AddComponent<UnitGUI>();
        // Public UnitGUI fields are assigned directly; only private ones go through Set.
        unitGUI.cammera = camera;
        unitGUI.GUILableUnitClass = Label(go, "LabelClass", string.Empty);
        unitGUI.GUILableUnitTyp = Label(go, "LabelTyp", string.Empty);
        // The name input reports edits to unitGUI.setUnitName.
        unitGUI.GUILableUnitName = InputField(go, "InputName", unitGUI, "setUnitName");
        unitGUI.buttonMove = Button(go, "BtnMove");
        unitGUI.ind_Moveing = SpriteWidget(go, "IndMoving", "ind_Moving").gameObject;
        unitGUI.barRemainingRange = Slider(go, "BarRange", null, null);
        unitGUI.barHealth = Slider(go, "BarHealth", null, null);
        unitGUI.barAmmunition = Slider(go, "BarAmmunition", null, null);
        unitGUI.barEnergy = Slider(go, "BarEnergy", null, null);

        unitGUI.buttonAttack = Button(go, "BtnAttack");
        // Btn_AttackTarget gets a reference back to the panel and four indicators. Two are passed
        // as GameObjects and two as UISprites.
        Btn_AttackTarget attack = unitGUI.buttonAttack.gameObject.AddComponent<Btn_AttackTarget>();
        Set(attack, "rootUIPanel", unitGUI);
        Set(attack, "ind_Attacking", SpriteWidget(attack.gameObject, "IndAttacking", "ind_Attacking").gameObject);
        Set(attack, "ind_ManualTarget", SpriteWidget(attack.gameObject, "IndManualTarget", "ind_ManualTarget").gameObject);
        Set(attack, "ind_Broadside", SpriteWidget(attack.gameObject, "IndBroadside", string.Empty));
        Set(attack, "ind_AttackMode", SpriteWidget(attack.gameObject, "IndAttackMode", string.Empty));

        unitGUI.buttonRouteToggleRep = Button(go, "BtnRoute");
        GameObject route = unitGUI.buttonRouteToggleRep.gameObject;
        Label(route, "Lable_RouteCount", "0");
        SpriteWidget(route, "Sprite ind OnRoute", "ind_OnRoute");
        Slider(route, "Progress Bar_RProgress", null, null);
        SpriteWidget(route, "BG", "btn_MoveRoute");
        // The route and info buttons share the one sub menu built earlier.
        Btn_SubMenu_Route routeMenu = route.AddComponent<Btn_SubMenu_Route>();
        Set(routeMenu, "unitGUI", unitGUI);
        Set(routeMenu, "subMenuGUI", subMenu);
        Set(routeMenu, "pathPrefab", Prefabs.PatrolPath);
        Btn_SubMenu_Info info = Button(go, "BtnInfo").gameObject.AddComponent<Btn_SubMenu_Info>();
        Set(info, "unitGUI", unitGUI);
        Set(info, "subMenuGUI", subMenu);
        // The drones button calls OnCallNecessaryDrones on the panel directly.
        Button(go, "BtnDrones", unitGUI, "OnCallNecessaryDrones");

        unitGUI.phantom = Prefabs.Phantom;
        unitGUI.subMenuUIPanel = subMenu.gameObject;
        // This is an inactive button source carrying an extra size-indicator sprite and a click
        // sound.
        unitGUI.btnEmpty = EmptyButton(go, "BtnEmpty");
        SpriteWidget(unitGUI.btnEmpty, "SizeInd", string.Empty);
        unitGUI.btnEmpty.AddComponent<UIPlaySound>();
        unitGUI.movementIndicator = Obj("MovementIndicator", go);
        unitGUI.movementIndicator.AddComponent<LineRenderer>();
        // Each Prefabs.Mat call makes a new Diffuse material, so these two markers do not share a
        // material with anything else.
        unitGUI.markFriendlyUnits = Prefabs.Mat("MarkFriendly");
        unitGUI.markEnemyUnits = Prefabs.Mat("MarkEnemy");
        return unitGUI;
    }

    // the panel of the selected group (active at load so that Awake sets MaxUnitsPerGroup; it hides itself)
    static GroupGUI BuildGroupGUI(GameObject ui, LevelEngine levelEngine, CamMovement camMovement, UnitGUI unitGUI)
    {
        GameObject go = Obj("GroupGUI", ui);
        GroupGUI groupGUI = go.AddComponent<GroupGUI>();
        Set(groupGUI, "levelEngine", levelEngine);
        Set(groupGUI, "camMovement", camMovement);
        Set(groupGUI, "unitGUI", unitGUI);
        // The unit button source has parsed tooltips and a Btn_GroupUnitSelect already wired to
        // this panel and the camera.
        GameObject unitBtn = EmptyButton(go, "BtnUnitEmpty");
        unitBtn.GetComponent<ToolTip>().parseValues = true;
        Btn_GroupUnitSelect select = unitBtn.AddComponent<Btn_GroupUnitSelect>();
        Set(select, "groupGUI", groupGUI);
        Set(select, "camMovement", camMovement);
        Set(groupGUI, "unitBtnEmpty", unitBtn);
        // The popup has eight formation names, in this order, and reports to OnChangeFormation.
        Set(groupGUI, "groupFormation", Popup(go, "PopupFormation", groupGUI, "OnChangeFormation",
            "disordered", "spread", "phalanx", "column", "wall", "claw", "box", "sphere"));
        // The width slider reports each change to OnFormationWidthChange.
        Set(groupGUI, "groupFormationWidth", Slider(go, "SliderFormationWidth", groupGUI, "OnFormationWidthChange"));
        Set(Button(go, "BtnGrpMove").gameObject.AddComponent<Btn_GrpMove>(), "groupGUI", groupGUI);
        Btn_GrpAttack grpAttack = Button(go, "BtnGrpAttack").gameObject.AddComponent<Btn_GrpAttack>();
        Set(grpAttack, "groupGUI", groupGUI);
        Set(grpAttack, "ind_AttackMode", SpriteWidget(grpAttack.gameObject, "IndAttackMode", string.Empty));
        Set(Button(go, "BtnGrpStopAll").gameObject.AddComponent<Btn_GrpStopAll>(), "groupGUI", groupGUI);
        // The marker and drones buttons call GroupGUI methods directly, with no button component
        // of their own.
        Button(go, "BtnMarker", groupGUI, "OnFreePositionHandler");
        Button(go, "BtnDrones", groupGUI, "OnCallNecessaryDrones");
        return groupGUI;
    }

    // find idle units: a type button, then a size button, then the units found
    static GUI_FindUnits BuildFindUnits(GameObject ui, UnitGUI unitGUI)
    {
        GameObject go = Obj("FindUnits", ui);
        GUI_FindUnits find = go.AddComponent<GUI_FindUnits>();
        // There are six type buttons named btn_FU_<type>, and each one's UIEventTrigger.onClick
        // calls the same find.OnSelectType.
        foreach (string type in new[] { "Cargo", "Supply", "BUnit", "BStation", "BModule", "Tow" })
            EventDelegate.Add(Button(go, "btn_FU_" + type).gameObject.AddComponent<UIEventTrigger>().onClick, new EventDelegate(find, "OnSelectType"));
        GameObject sizes = Obj("SizeSelector", go);
        // The three size buttons sit under SizeSelector and share OnSelectSize.
        foreach (string size in new[] { "SizeS", "SizeN", "SizeL" })
            EventDelegate.Add(Button(sizes, "btn_FU_" + size).gameObject.AddComponent<UIEventTrigger>().onClick, new EventDelegate(find, "OnSelectSize"));
        GameObject unitBtn = EmptyButton(go, "BtnUnitEmpty");
        unitBtn.GetComponent<ToolTip>().parseValues = true;
        // UIButtonMessage sends OnUnitClicked to the FindUnits object when a unit button is
        // clicked.
        UIButtonMessage msg = unitBtn.AddComponent<UIButtonMessage>();
        msg.target = go;
        msg.functionName = "OnUnitClicked";
        Set(find, "sizeSelector", sizes);
        Set(find, "unitList", Obj("UnitList", go));
        Set(find, "unitBtnPrefab", unitBtn);
        Set(find, "unitGUI", unitGUI);
        return find;
    }

    // system messages appear at the start point and move to the end point
    static void BuildSysMessages(GameObject ui)
    {
        GameObject go = Obj("SysMessages", ui);
        GUI_SysMessageHandler handler = go.AddComponent<GUI_SysMessageHandler>();
        Set(handler, "startPoint", Obj("StartPoint", go).transform);
        Set(handler, "endPoint", Obj("EndPoint", go).transform);
        // EndPoint is found again by name because Obj's result went straight into Set. It ends up
        // 300 units below StartPoint, which stays at the origin of SysMessages.
        handler.transform.Find("EndPoint").localPosition = new Vector3(0, -300, 0);
        // keys and messagePrefabs are parallel arrays. For example, index 3, "LowFuel", pairs with
        // the prefab "SysMsg LowFuel".
        Set(handler, "keys", MessageKeys);
        GameObject[] prefabs = new GameObject[MessageKeys.Length];
        // Prefabs.SysMessage returns an existing prefab of the same name, so a second scene load
        // does not duplicate the messages.
        for (int i = 0; i < prefabs.Length; i++) prefabs[i] = Prefabs.SysMessage(MessageKeys[i]);
        Set(handler, "messagePrefabs", prefabs);
    }
}
