// Part of the host (the start): the prefabs of scene "InGameMapview", built in code as Unity's prefab files held them
// (SCENES.md "Prefabs for units"): unit templates with their units, engines, modules, weapons and projectiles, drones,
// the asteroid, nebula, spawn point and the markers. Stats are plain numbers, art is blank. Later jobs add theirs here.
using System.Collections.Generic;
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// Builds the shared prefabs once. Build makes the materials, markers, effects and world pieces,
/// then the unit templates, whose units, modules, weapons, projectiles and drones come from small
/// factory helpers. ModulePrefab, SysMessage and UnitShadow first search Engine.PrefabRoot by name
/// and return an existing object, so a name requested twice yields one shared prefab. Templates are
/// recorded in the Templates dictionary by key, and later templates read earlier ones, so the order
/// inside BuildTemplates matters. Most component fields are set through Set with the field name as
/// a string.
/// </summary>
public static class Prefabs
{
    // made once, kept over scene loads under the engine's prefab root
    static bool built;
    public static GameObject RadiusInd, Explosion, EngineFx, MoveTarget, FormationTarget, PatrolPath, GroupHandle,
        Phantom, Spawnpoint, Asteroid, AsteroidSpawn, Nebula, Beacon;
    public static Material Rock;
    public static readonly Material[] PlayerMats = new Material[8];
    // the UnitTemplate prefabs by template key; the scene's templateHolder holds a copy of each
    public static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

    public static void Build()
    {
        // The static fields keep the first build's objects, so InGameScene can call Build on every
        // load.
        if (built) return;
        built = true;
        // This makes one material per player colour, named after it; validColors needs at least
        // eight entries.
        for (int i = 0; i < PlayerMats.Length; i++) PlayerMats[i] = Mat(PlayerMaterial.validColors[i]);
        Rock = Mat("Rock");

        RadiusInd = Prefab("RadiusInd");
        RadiusInd.AddComponent<MeshRenderer>().sharedMaterial = Mat("RadiusInd");
        Explosion = Prefab("Explosion");
        Explosion.AddComponent<ParticleSystem>();
        EngineFx = Prefab("Engine");
        EngineFx.AddComponent<ParticleSystem>();

        MoveTarget = Prefab("MovementTarget");
        MakeMovementTarget(MoveTarget, MovementTarget.MovementType.single);
        MoveTarget.layer = 0;   // patrol points made of it are picked by the move and target raycasts (all but layer 10)
        FormationTarget = Prefab("FormationTarget");
        MakeMovementTarget(FormationTarget, MovementTarget.MovementType.formationLocation);
        FormationTarget.tag = "FormationTarget";
        PatrolPath = Prefab("PatrolPath");
        // The patrol line has 50 vertices.
        PatrolPath.AddComponent<LineRenderer>().SetVertexCount(50);
        GroupHandle = Prefab("GroupHandle");
        // The handle goes on layer 10 and gets a 2-unit box collider.
        GroupHandle.layer = 10;
        Body(GroupHandle, 2f, 1);
        // The handle is given FormationTarget as the prefab for its unit positions.
        Set(GroupHandle.AddComponent<GroupPositionHandler>(), "groupUnitPrefab", FormationTarget);

        Phantom = Prefab("Phantom");
        Piece<Phantom>(Phantom, 2f, GamePiece.FoWModes.visible);
        Set(Phantom.GetComponent<Phantom>(), "phantomMat", Mat("Phantom"));
        Set(Phantom.GetComponent<Phantom>(), "phantomMatBlocked", Mat("PhantomBlocked"));

        Spawnpoint = Prefab("Spawnpoint");
        NetView(Spawnpoint);
        Asteroid = AsteroidPrefab("Asteroid_01");
        AsteroidSpawn = AsteroidPrefab("AsteroidSpawn");
        Nebula = Prefab("Nebula_01");
        NetView(Nebula);
        Piece<Nebula>(Nebula, 40f, GamePiece.FoWModes.visible);
        // The nebula carries two particle children, "LowRes" and "HighRes".
        Obj("LowRes", Nebula).AddComponent<ParticleSystem>();
        Obj("HighRes", Nebula).AddComponent<ParticleSystem>();
        Beacon = Prefab("Beacon");
        NetView(Beacon);
        Body(Beacon, 3f, 1);
        Piece<MissionObject>(Beacon, 3f, GamePiece.FoWModes.visible);
        Set(Beacon.GetComponent<MissionObject>(), "snapGroup", 1);   // beacons near each other snap together

        BuildTemplates();
    }

    // the unit templates (the localization key of a unit's name is its template key)
    static void BuildTemplates()
    {
        // The bolt has range 60 and damage 8, and it follows its target.
        GameObject laserBolt = ProjectilePrefab("LaserBolt", 60f, 8f, true);
        Set(laserBolt.GetComponent<Projectile>(), "shieldPenetration", 5);   // wears a shield down
        // This one Laser weapon prefab is shared by every template listing it: Interceptor,
        // Defender, Fighter and Mothership.
        GameObject laser = WeaponPrefab("Laser", laserBolt, true);

        // the carrier's small ships and the mining and gas stations, which others build
        GameObject interceptor = UnitPrefab("Interceptor_Unit", "Interceptor", Unit.UnitCategorys.CaUnit, 1f, 100f, 40f, 1, new string[0], 1);
        Template("Interceptor", interceptor, Unit.UnitTypes.Fighter, FormationPosition.Roles.mobileOffence, UnitTemplate.PositioningRules.caUnit, new GameObject[0], laser);
        GameObject defender = UnitPrefab("Defender_Unit", "Defender", Unit.UnitCategorys.CaUnit, 1f, 30f, 40f, 1, new string[0], 1);
        Set(defender.GetComponent<CaUnit>(), "attackPattern", CaUnit.AttackPattern.Defence);   // guards the hangar's defence target
        Template("Defender", defender, Unit.UnitTypes.Fighter, FormationPosition.Roles.frontDefence, UnitTemplate.PositioningRules.caUnit, new GameObject[0], laser);
        // Stations have speed 0, so they get no engine slots and maxRange 0. Their two SizeN slots
        // share one child, "SlotSizeN".
        Template("MiningStation", UnitPrefab("MiningStation_Unit", "MiningStation", Unit.UnitCategorys.Station, 6f, 300f, 0f, 0, new[] { "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Miner, FormationPosition.Roles.unmoveable, UnitTemplate.PositioningRules.asteroid,
            new[] { ModulePrefab<MMining>("Mining_N", "SizeN", Module.Abilitys.mine, true, ("miningSpeed", 10), ("energyUsagePerSecound", 0.5f)), Cargo("Cargo_N", "SizeN", 4) });
        // The nested call builds GasCollector_N2 with speed 20, against 10 for GasCollector_N. The
        // repeated Cargo("Cargo_N") calls all return the same prefab.
        Template("GasStation", UnitPrefab("GasStation_Unit", "GasStation", Unit.UnitCategorys.Station, 6f, 300f, 0f, 0, new[] { "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Industry, FormationPosition.Roles.unmoveable, UnitTemplate.PositioningRules.nebula,
            new[] { ModulePrefab<MGasCollector>("GasCollector_N", "SizeN", Module.Abilitys.collectGas, true, ("speed", 10), ("energyUsagePerSecound", 0.5f),
                ("selfUpgradeable", true), ("upgradeToPrefab", ModulePrefab<MGasCollector>("GasCollector_N2", "SizeN", Module.Abilitys.collectGas, true, ("speed", 20), ("energyUsagePerSecound", 0.5f)))),
                Cargo("Cargo_N", "SizeN", 4) });
        // The converter lists Mass -20 as its resources, and Alloy 10 plus Chemical 5 as its
        // products, with a conversion time of 5.
        GameObject converter = ModulePrefab<MCargoConverter>("CargoConverter_N", "SizeN", Module.Abilitys.cargoConvert, false,
            ("resources", new[] { new MCargo.CargoBox(MCargo.CargoType.Mass, -20) }), ("products", new[] { new MCargo.CargoBox(MCargo.CargoType.Alloy, 10), new MCargo.CargoBox(MCargo.CargoType.Chemical, 5) }),
            ("productionType", MCargoConverter.ProdType.OptionalProduct), ("conversionTime", 5f));
        Template("Factory", UnitPrefab("Factory_Unit", "Factory", Unit.UnitCategorys.Station, 8f, 400f, 0f, 0, new[] { "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Industry, FormationPosition.Roles.unmoveable, UnitTemplate.PositioningRules.free, new[] { converter, Cargo("Cargo_N", "SizeN", 4) });

        // The small scanner has range 80 and energy use 0.1; the normal one has range 120 and
        // energy use 0.2.
        GameObject scannerS = ModulePrefab<MScanProximity>("Scanner_S", "SizeS", Module.Abilitys.scanProximity, false, ("range", 80), ("energyUsagePerSecound", 0.1f));
        GameObject scannerN = ModulePrefab<MScanProximity>("Scanner_N", "SizeN", Module.Abilitys.scanProximity, false, ("range", 120), ("energyUsagePerSecound", 0.2f));
        GameObject shield = ModulePrefab<MShield>("Shield_N", "SizeN", Module.Abilitys.shield, false, ("maxStrength", 120f));
        // The shield's NetworkView is added directly rather than through NetView, so its observed
        // value is not set here.
        shield.AddComponent<NetworkView>();
        GameObject shieldPart = Obj("ShieldPart", shield);
        shieldPart.tag = "Shield";
        shieldPart.layer = 10;   // projectiles meet it, clicks go through to the unit
        Body(shieldPart, 8f, 1);
        Set(shield.GetComponent<MShield>(), "shield", shieldPart.AddComponent<MPartShield>());
        // The refuel module is built once and used by both Supply and Mothership.
        GameObject refuel = DroneModulePrefab<MRefuel>("Refuel_N", Module.Abilitys.refuel, MCargo.CargoType.Mass);

        // Fighter: radius 2, health 60, speed 12, one engine, one SizeS module slot and one weapon
        // slot.
        Template("Fighter", UnitPrefab("Fighter_Unit", "Fighter", Unit.UnitCategorys.Unit, 2f, 60f, 12f, 1, new[] { "SizeS" }, 1),
            Unit.UnitTypes.Battleunit, FormationPosition.Roles.mobileOffence, UnitTemplate.PositioningRules.unit, new[] { scannerS }, laser);
        GameObject tow = ModulePrefab<MTow>("Tow_S", "SizeS", Module.Abilitys.tow, true, ("canTowAsteroids", true));
        // the tow arm faces backwards: the towed piece hangs behind the ship, out of its way
        GameObject towArm = Obj("TowArm", tow);
        towArm.transform.localRotation = Quaternion.Euler(0, 180, 0);
        // The connect point is a child of the turned arm, so it inherits the 180-degree turn.
        Set(tow.GetComponent<MTow>(), "connectPoint", Obj("ConnectPoint", towArm).transform);
        // The Freighter has two SizeN slots for cargo and one SizeS slot for the tow module.
        Template("Freighter", UnitPrefab("Freighter_Unit", "Freighter", Unit.UnitCategorys.Unit, 3f, 120f, 8f, 1, new[] { "SizeN", "SizeN", "SizeS" }, 0),
            Unit.UnitTypes.Freighter, FormationPosition.Roles.zivil, UnitTemplate.PositioningRules.unit,
            new[] { Cargo("Cargo_N", "SizeN", 4), Cargo("Cargo_N", "SizeN", 4), tow });
        Template("Scout", UnitPrefab("Scout_Unit", "Scout", Unit.UnitCategorys.Unit, 1.5f, 40f, 16f, 1, new[] { "SizeN", "SizeS" }, 0),
            Unit.UnitTypes.Scout, FormationPosition.Roles.support, UnitTemplate.PositioningRules.unit,
            new[] { scannerN, ModulePrefab<MScanOre>("OreScanner_S", "SizeS", Module.Abilitys.scanOre, false) });
        Template("Supply", UnitPrefab("Supply_Unit", "Supply", Unit.UnitCategorys.Unit, 3f, 120f, 8f, 1, new[] { "SizeN", "SizeN", "SizeN", "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Supply, FormationPosition.Roles.support, UnitTemplate.PositioningRules.unit,
            new[] { refuel, DroneModulePrefab<MReload>("Reload_N", Module.Abilitys.reload, MCargo.CargoType.Mass),
                DroneModulePrefab<MRepair>("Repair_N", Module.Abilitys.repair, MCargo.CargoType.Mass), DroneModulePrefab<MEnergy>("Energy_N", Module.Abilitys.energy, MCargo.CargoType.Mass),
                Cargo("Cargo_N", "SizeN", 4) });
        GameObject cannon = ModulePrefab<MWeapon>("Cannon_N", "SizeN", Module.Abilitys.weapon, false);
        // The cannon is a module that also carries its own Weapon. Its shell has range 80 and
        // damage 20, and the cannon does not fire automatically.
        AddWeapon(cannon, ProjectilePrefab("CannonShell", 80f, 20f, true), false);
        Template("Gunship", UnitPrefab("Gunship_Unit", "Gunship", Unit.UnitCategorys.Unit, 4f, 200f, 6f, 1, new[] { "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Destroyer, FormationPosition.Roles.rangedOffence, UnitTemplate.PositioningRules.unit, new[] { cannon, shield });
        // This reads Templates["Interceptor"] and ["Defender"], which must already be built above;
        // an absent key throws KeyNotFoundException.
        GameObject hangar = ModulePrefab<MHangar>("Hangar_L", "SizeL", Module.Abilitys.hangar, false, ("range", 100f),
            ("buildableTemplates", new[] { Templates["Interceptor"].GetComponent<UnitTemplate>(), Templates["Defender"].GetComponent<UnitTemplate>() }));
        // Points makes two slot children at x 10 and 20, and ConvertAll turns them into
        // Transforms.
        Set(hangar.GetComponent<MHangar>(), "caUnitSlots", System.Array.ConvertAll(Points(hangar, "CaUnitSlot", 2), p => p.transform));
        Set(hangar.GetComponent<MHangar>(), "caUnitArrivePath", System.Array.ConvertAll(Points(hangar, "ArrivePoint", 2), p => p.transform));
        Template("Carrier", UnitPrefab("Carrier_Unit", "Carrier", Unit.UnitCategorys.Unit, 6f, 300f, 5f, 2, new[] { "SizeL", "SizeN", "SizeN" }, 0),
            Unit.UnitTypes.Carrier, FormationPosition.Roles.rangedDefence, UnitTemplate.PositioningRules.unit, new[] { hangar, scannerN, Cargo("Cargo_N", "SizeN", 4) });

        // the mothership builds ships, stations and modules
        GameObject shipyard = ModulePrefab<MBuildUnits>("Shipyard_L", "SizeL", Module.Abilitys.buildUnits, false, ("phantomPrefab", Phantom),
            ("buildableTemplates", TemplatesOf("Fighter", "Freighter", "Scout", "Supply", "Gunship", "Carrier")));
        // TemplatesOf needs every listed template to be built already.
        Set(shipyard.GetComponent<MBuildUnits>(), "spawnPoint", Obj("SpawnPoint", shipyard).transform);
        GameObject[] clearPath = { Obj("ClearPoint1", shipyard), Obj("ClearPoint2", shipyard) };
        // The two clear points sit 20 and 40 units ahead of the shipyard, and each becomes a
        // layer-10 movement target.
        clearPath[0].transform.localPosition = new Vector3(0, 0, 20);
        clearPath[1].transform.localPosition = new Vector3(0, 0, 40);
        foreach (GameObject p in clearPath) MakeMovementTarget(p, MovementTarget.MovementType.single);
        Set(shipyard.GetComponent<MBuildUnits>(), "clearPointPath", clearPath);
        GameObject constructor = ModulePrefab<MBuildStations>("Constructor_L", "SizeL", Module.Abilitys.buildStations, false,
            ("buildableTemplates", TemplatesOf("MiningStation", "GasStation", "Factory")));
        // Cargo_N2 is first built here. Each later Cargo("Cargo_N2") call returns this same
        // prefab.
        GameObject moduleBuilder = ModulePrefab<MBuildModules>("ModuleBuilder_N", "SizeN", Module.Abilitys.buildModules, false, ("range", 20f),
            ("buildableModulePrefabs", new[] { Cargo("Cargo_N", "SizeN", 4), Cargo("Cargo_N2", "SizeN", 6), scannerN, shield }));
        // Cargo("Cargo_N") returns the existing prefab by name. The upgrade is therefore set on
        // the same Cargo_N that the templates built earlier already use.
        Set(Cargo("Cargo_N", "SizeN", 4).GetComponent<MCargo>(), "upgradeToPrefab", Cargo("Cargo_N2", "SizeN", 6));   // upgraded by a module builder
        // Mothership: radius 10, health 1000, speed 3, two engines, six slots and one weapon slot.
        // UnitPrefab derives a build cost of 1000 Mass and a build time of 50 from these.
        Template("Mothership", UnitPrefab("Mothership_Unit", "Mothership", Unit.UnitCategorys.Unit, 10f, 1000f, 3f, 2,
                new[] { "SizeL", "SizeL", "SizeL", "SizeN", "SizeN", "SizeN" }, 1),
            Unit.UnitTypes.Mothership, FormationPosition.Roles.support, UnitTemplate.PositioningRules.unit,
            new[] { Cargo("Cargo_L", "SizeL", 20), shipyard, constructor, moduleBuilder, refuel, scannerN }, laser);
        // the mothership can turn its broadside (right, left) to a target instead of its bow
        Set(Engine.PrefabRoot.transform.Find("Mothership_Unit").GetComponent<Unit>(), "mainFireDirection",
            new[] { Vector3.forward, Vector3.right, Vector3.left });
    }

    // a system message of GUI_SysMessageHandler: its tooltip holds the text ("KEY|values")
    public static GameObject SysMessage(string key)
    {
        // An existing message prefab of that name is returned unchanged. Otherwise a new one is
        // made, with the sprite "sm_<key>" and a parsed tooltip.
        foreach (Transform t in Engine.PrefabRoot.transform)
            if (t.name == "SysMsg " + key) return t.gameObject;
        GameObject go = Prefab("SysMsg " + key);
        go.AddComponent<BoxCollider>();
        UISprite sprite = go.AddComponent<UISprite>();
        sprite.spriteName = "sm_" + key;
        Tip(go).parseValues = true;
        Set(go.AddComponent<SysMessage>(), "background", sprite);
        return go;
    }

    // a tooltip with an empty text, as Unity's serializer leaves a string field
    public static ToolTip Tip(GameObject go)
    {
        ToolTip tip = go.AddComponent<ToolTip>();
        Set(tip, "toolTip", string.Empty);
        return tip;
    }

    public static Material Mat(string name)
    {
        // Each call makes a new Diffuse material, so two calls with the same name give two
        // separate materials.
        Material m = new Material(Shader.Find("Diffuse"));
        m.name = name;
        return m;
    }

    // a NetworkView that keeps the object's place in step on every peer (what Unity gives a new NetworkView)
    static void NetView(GameObject go)
    {
        go.AddComponent<NetworkView>().observed = go.transform;
    }

    // a collider and a renderer with that many blank materials
    static Collider Body(GameObject go, float size, int materials)
    {
        Material[] mats = new Material[materials];
        // Materials are named after the object plus an index, such as "GroupHandle0". The box side
        // equals size, so Body(go, 16, 1) gives a 16-unit cube.
        for (int i = 0; i < materials; i++) mats[i] = Mat(go.name + i);
        go.AddComponent<MeshRenderer>().sharedMaterials = mats;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        return box;
    }

    // a GamePiece: its radius ring and the "ScannerTarget" child the fog of war looks at (layer 10: not selectable)
    static T Piece<T>(GameObject go, float radius, GamePiece.FoWModes fowMode) where T : GamePiece
    {
        // The piece gets the shared RadiusInd ring, its radius and its fog-of-war mode. Its
        // ScannerTarget child is a trigger sphere carrying FogOfWarSubject.
        T piece = go.AddComponent<T>();
        Set(piece, "radiusIndPrefab", RadiusInd);
        Set(piece, "radius", radius);
        Set(piece, "fowMode", fowMode);
        GameObject scanner = Obj("ScannerTarget", go);
        scanner.tag = "ScannerTarget";
        scanner.layer = 10;
        scanner.AddComponent<SphereCollider>().isTrigger = true;
        scanner.AddComponent<FogOfWarSubject>();
        return piece;
    }

    static void MakeMovementTarget(GameObject go, MovementTarget.MovementType type)
    {
        // A movement target is on layer 10 with a 1-unit box and two materials, and its piece
        // radius is 1.
        go.layer = 10;
        Body(go, 1f, 2);
        Set(Piece<MovementTarget>(go, 1f, GamePiece.FoWModes.visible), "movementType", type);
    }

    static GameObject AsteroidPrefab(string name)
    {
        GameObject go = Prefab(name);
        go.tag = "Asteroid";
        NetView(go);
        // Setting sharedMaterial replaces Body's blank material with the shared Rock material.
        Body(go, 16f, 1).GetComponent<Renderer>().sharedMaterial = Rock;
        // Each asteroid has a radius of 10 and three station slots at x 10, 20 and 30.
        Set(Piece<Asteroid>(go, 10f, GamePiece.FoWModes.visible), "stationSlots", Points(go, "StationSlot", 3));
        Set(go.GetComponent<Asteroid>(), "isTowable", true);
        return go;
    }

    // n child points named name1..n around the object
    static GameObject[] Points(GameObject parent, string name, int n)
    {
        GameObject[] points = new GameObject[n];
        for (int i = 0; i < n; i++)
        {
            points[i] = Obj(name + (i + 1), parent);
            // The i-th point lies at x = 10 × (i + 1): 10, 20, 30 and so on.
            points[i].transform.localPosition = new Vector3(10 * (i + 1), 0, 0);
        }
        return points;
    }

    // module slots: one child a size (the tag), shared by the slots of that size
    static Transform[] Slots(GameObject unit, string[] sizes)
    {
        Transform[] slots = new Transform[sizes.Length];
        for (int i = 0; i < sizes.Length; i++)
        {
            // An existing child is reused. For sizes {"SizeL", "SizeN", "SizeN"}, two children are
            // made, and entries 1 and 2 hold the same SlotSizeN transform.
            slots[i] = unit.transform.Find("Slot" + sizes[i]) ?? Obj("Slot" + sizes[i], unit).transform;
            slots[i].gameObject.tag = sizes[i];
        }
        return slots;
    }

    // a unit: Unit (CaUnit for carried ships), NetworkView, collider, renderer, slots; stations (speed 0) have no engine
    static GameObject UnitPrefab(string name, string unitClass, Unit.UnitCategorys category, float radius, float health, float speed,
        int engines, string[] moduleSlots, int weaponSlots)
    {
        GameObject go = Prefab(name);
        bool caUnit = category == Unit.UnitCategorys.CaUnit;
        go.tag = caUnit ? "CaUnit" : "Unit";
        NetView(go);
        // The collider is 1.5 times the radius; a Fighter with radius 2 gets a 3-unit box.
        Body(go, radius * 1.5f, 1);
        Unit u = caUnit ? Piece<CaUnit>(go, radius, GamePiece.FoWModes.fow) : Piece<Unit>(go, radius, GamePiece.FoWModes.fow);
        Set(go.transform.Find("ScannerTarget").GetComponent<FogOfWarSubject>(), "shadowPrefab", UnitShadow());
        Set(u, "unitClass", unitClass);
        Set(u, "unitCategory", category);
        // Cost is health as Mass, with any fraction dropped, and time is health / 20. For example,
        // health 120 gives 120 Mass and 6.
        Set(u, "buildCost", Cost((int)health));
        Set(u, "buildTime", health / 20f);
        Set(u, "buildCondition", new BuildCondition());
        Set(u, "maxHealth", health);
        Set(u, "maxSpeed", speed);
        Set(u, "acceleration", speed / 4);
        // Acceleration is a quarter of the speed; only moving units get a range of 2000.
        Set(u, "maxRange", speed > 0 ? 2000f : 0f);
        Set(u, "explosion", Explosion);
        u.TurnSpeed = 45f;
        // Stations get zero engine slots whatever engines says. All engine and weapon slots point
        // at the unit's own transform.
        u.engineSlots = new Transform[speed > 0 ? engines : 0];
        u.weaponSlots = new Transform[weaponSlots];
        for (int i = 0; i < u.engineSlots.Length; i++) u.engineSlots[i] = go.transform;
        for (int i = 0; i < weaponSlots; i++) u.weaponSlots[i] = go.transform;
        u.moduleSlots = Slots(go, moduleSlots);
        Set(u, "droneSlot", go.transform);
        Set(u, "droneArrivePoint", go.transform);
        return go;
    }

    // what a unit leaves where it vanished into the fog of war; a scanner that sees the place again removes it
    static GameObject UnitShadow()
    {
        // One shadow prefab is shared by every unit. It is a layer-10 trigger tagged "UnitShadow".
        foreach (Transform t in Engine.PrefabRoot.transform)
            if (t.name == "UnitShadow") return t.gameObject;
        GameObject go = Prefab("UnitShadow");
        go.tag = "UnitShadow";
        go.layer = 10;
        Body(go, 1f, 1).isTrigger = true;
        return go;
    }

    static void Template(string key, GameObject unit, Unit.UnitTypes type, FormationPosition.Roles role, UnitTemplate.PositioningRules rule,
        GameObject[] modules, params GameObject[] weapons)
    {
        GameObject go = Prefab(key);
        go.AddComponent<NetworkView>();
        UnitTemplate t = go.AddComponent<UnitTemplate>();
        Set(t, "unitName", key);
        Set(t, "unitType", type);
        Set(t, "formationRole", role);
        Set(t, "positioningRule", rule);
        Set(t, "unitPrefab", unit);
        // Only units with engine slots get the engine effect, so stations get null.
        Set(t, "enginePrefab", unit.GetComponent<Unit>().engineSlots.Length > 0 ? EngineFx : null);
        Set(t, "modulesPrefabs", modules);
        Set(t, "weaponsPrefabs", weapons);
        // A repeated key replaces the earlier entry in the dictionary.
        Templates[key] = go;
    }

    static GameObject[] TemplatesOf(params string[] keys)
    {
        GameObject[] result = new GameObject[keys.Length];
        for (int i = 0; i < keys.Length; i++) result[i] = Templates[keys[i]];
        return result;
    }

    static MCargo.CargoBox[] Cost(int mass)
    {
        return new[] { new MCargo.CargoBox(MCargo.CargoType.Mass, mass) };
    }

    // a module prefab (made once a name); ability serialized to match its class, the size as tag
    static GameObject ModulePrefab<T>(string name, string size, Module.Abilitys ability, bool particles, params (string field, object value)[] fields) where T : Module
    {
        // An existing module is returned before fields are applied, so the fields given on a later
        // call with the same name have no effect.
        foreach (Transform t in Engine.PrefabRoot.transform)
            if (t.name == name) return t.gameObject;
        GameObject go = Prefab(name);
        go.tag = size;
        T m = go.AddComponent<T>();
        Set(m, "ability", ability);
        Set(m, "buildConditions", new BuildCondition[0]);
        // Defaults are a cost of 50 Mass and a time of 5; the extra fields are set afterwards and
        // can override them.
        Set(m, "buildCost", Cost(50));
        Set(m, "buildTime", 5f);
        if (particles) go.AddComponent<ParticleSystem>();
        foreach (var f in fields) Set(m, f.field, f.value);
        return go;
    }

    static GameObject Cargo(string name, string size, int boxes)
    {
        // capacityPerBox 250 times the box count: Cargo_N with 4 boxes gives 1000, Cargo_N2 with 6
        // gives 1500, and Cargo_L with 20 gives 5000.
        return ModulePrefab<MCargo>(name, size, Module.Abilitys.holdCargo, false, ("capacityPerBox", 250), ("capacityBoxes", boxes));
    }

    // a drone module with its drone (Drone + NetworkView), drone slot and arrive point
    static GameObject DroneModulePrefab<T>(string name, Module.Abilitys ability, MCargo.CargoType material) where T : DroneModule
    {
        // The drone is a 1-unit, 0.5-radius fog piece that costs 10 Mass and uses the shared
        // explosion.
        GameObject drone = Prefab(name + "Drone");
        drone.tag = "Drone";
        NetView(drone);
        Body(drone, 1f, 1);
        Drone d = Piece<Drone>(drone, 0.5f, GamePiece.FoWModes.fow);
        Set(d, "explosionPrefab", Explosion);
        Set(d, "buildCost", Cost(10));
        // Every drone module is SizeN, with range 150 and processing time 2, and it processes the
        // given material.
        GameObject go = ModulePrefab<T>(name, "SizeN", ability, false, ("dronePrefab", drone), ("range", 150f), ("processingTime", 2f), ("processMaterial", material));
        Set(go.GetComponent<T>(), "droneSlots", new[] { Obj("DroneSlot", go).transform });
        Set(go.GetComponent<T>(), "droneArrivePoint", Obj("DroneArrivePoint", go).transform);
        return go;
    }

    static GameObject ProjectilePrefab(string name, float range, float damage, bool follow)
    {
        GameObject go = Prefab(name);
        go.tag = "projectile";
        go.AddComponent<NetworkView>();
        go.AddComponent<SphereCollider>().isTrigger = true;
        // The kinematic Rigidbody lets the trigger sphere receive Unity trigger events.
        go.AddComponent<Rigidbody>().isKinematic = true;
        Projectile p = go.AddComponent<Projectile>();
        Set(p, "targetType", Projectile.TargetType.P_Balistic);
        Set(p, "targetingType", Projectile.TargetType.Unit);
        Set(p, "explosionPrefab", Explosion);
        Set(p, "range", range);
        Set(p, "damage", damage);
        // Every projectile shares speed 40 and arming distance 2; only range, damage and follow
        // differ.
        Set(p, "speed", 40f);
        Set(p, "armingD", 2f);
        Set(p, "followTarget", follow);
        return go;
    }

    static GameObject WeaponPrefab(string name, GameObject projectile, bool autoFire)
    {
        GameObject go = Prefab(name);
        AddWeapon(go, projectile, autoFire);
        return go;
    }

    // a weapon on that object: it is its own turret and muzzle
    static void AddWeapon(GameObject go, GameObject projectile, bool autoFire)
    {
        Weapon w = go.AddComponent<Weapon>();
        Set(w, "turret", go);
        Set(w, "turretMuzzle", go.transform);
        // The weapon turns up to 180 degrees, reloads in 2, holds 20 rounds and costs 20 Mass.
        Set(w, "turretmaxAngle", 180f);
        Set(w, "projectilePrefab", projectile);
        Set(w, "autoFire", autoFire);
        Set(w, "reloadTime", 2f);
        Set(w, "maxAmmunition", 20);
        Set(w, "buildCost", Cost(20));
        Set(w, "buildCondition", new BuildCondition());
    }
}
