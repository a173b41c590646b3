// The economy and building jobs E1-E9 (JOBS.md): cargo, mining, gas, converter, shipyard, constructor, modules, hangar,
// drones, each run through the unit panel's sub-menus in a game hosted against an Easy computer.
using System.Text.RegularExpressions;

public class EconomyTests
{
    // Ada hosts a game on the map Tiny against an Easy computer and selects her mothership; the mouse then rests on
    // empty space, where clicks on the panels do not reach a unit
    static readonly string Hosted = HostRun.Hosted() + "wait 1\n";

    // selects that unit with a click on it
    static string Select(string unit) => $"aim \"{unit}\"\nkey Mouse0\nmouse 512 700\n";

    // the mothership builds a factory in free space where the camera looks (near her), then she gives it 750 Mass
    const string Factory = """
        aim "unit Mothership"
        key Mouse0
        mouse 512 700
        set CamRig Transform position -200,0,40
        click "UI Root/UnitGUI/btnBuildS"
        click "UI Root/SubMenu/btn_buildSFactory"
        wait 0.5
        key Mouse0
        mouse 512 700

        """;
    const string MassToFactory = """
        click "UI Root/UnitGUI/btnCargo"
        select "UI Root/SubMenu/trAmount" B3
        click "UI Root/SubMenu/btn_TrCargoTo"
        aim "unit Factory"
        key Mouse0
        mouse 512 700
        wait 1

        """;

    static string Run(string commands)
    {
        using var host = new HostRun();
        // The scripts wait many game seconds, so this allows twice Run's default limit of 60000
        // ms.
        string output = host.Run(Hosted + commands, 120000);
        // "rror" matches both "Error" and "error", so any error line the host prints fails the
        // test.
        Assert.DoesNotContain("rror", output);
        return output;
    }

    // the line that shows that unit, from the n-th show of it on
    static string Unit(string output, string name, int n = 1)
    {
        // Only lines starting with "unit " count; a unit listed as an indented child in another
        // show is not taken. n counts from 1, and asking for a show that isn't there throws. The
        // name goes into the pattern as it stands.
        MatchCollection m = Regex.Matches(output, "^unit " + name + @" \[.*\]$", RegexOptions.Multiline);
        return m[n - 1].Value;
    }

    [Fact]
    public void E6_E2_AMiningStationBuiltAtAnAsteroidSlotMinesMassEveryTenSecondsUntilTheAsteroidIsEmpty()
    {
        // The mothership starts beside the asteroid at (-100, 0, 100). Setting its unmined Mass to
        // 25 makes the mining end within three ticks of 10 s: 10 + 10 + 5.
        string output = Run("""
            set "unit Mothership" Transform position -100,0,80
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnBuildS"
            show "UI Root/SubMenu"
            click "UI Root/SubMenu/btn_buildSMiningStation"
            wait 0.5
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            mouse 512 700
            show "Map/Asteroids/Asteroid_01_1/Phantom(Clone)"
            set "Map/Asteroids/Asteroid_01_1" Asteroid unminiedMass 25
            wait 28
            set "unit Mothership" Transform position -200,0,0
            show "unit Mothership"
            show "Map/Asteroids/Asteroid_01_1"
            aim "unit MiningStation"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnMine"
            wait 30
            show "unit MiningStation"
            show "UI Root/SubMenu"
            click "UI Root/UnitGUI/btnCargo"
            click "UI Root/SubMenu/btn_TrCargoFrom"
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            mouse 512 700
            wait 1
            click "UI Root/SubMenu/btn_TrCargoFrom"
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            mouse 512 700
            wait 1
            show "unit MiningStation"
            click "UI Root/SubMenu/btn_TrCargoMode"
            show "UI Root/SubMenu/btn_TrCargoMode"
            click "UI Root/SubMenu/btn_TrCargoTo"
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            wait 1
            show "unit MiningStation"
            show "unit Mothership"
            """);
        // The cost and build time asserted here are what the later numbers rest on: a 400 Mass
        // station, and wait 28 covering the 25 s build.
        Assert.Contains("btn_buildSMiningStation [tip \"Mining station Cost:       400 Mass Build time: 25 s", output);
        // the phantom sits in a slot of the asteroid; the mothership flies there, builds and pays
        Assert.Matches(@"Phantom\(Clone\) \[at .*\]\n  ScannerTarget\n  RadiusInd\(Clone\)\n  unit MiningStation \[Mining station at .* of Ada\]", output);
        // 1990 Mass at the start less the station's 400 gives 1590.
        Assert.Contains("cargo Mass 1590]", Unit(output, "Mothership"));
        // Once built, the station is listed as a child of the asteroid.
        Assert.Matches(@"Asteroid_01_1 \[at \(-100, 0, 100\) of Enviroment\]\n(  .*\n)*  unit MiningStation \[Mining station at [^\]]* of Ada\]", output);
        // 10 Mass a tick, then the last 5; the asteroid is empty
        Assert.EndsWith("cargo Mass 25]", Unit(output, "MiningStation"));
        // E1: loading from the asteroid moves the miners' Mass (here the station's own, twice): it is not copied
        Assert.EndsWith("cargo Mass 25]", Unit(output, "MiningStation", 2));
        // The asteroid's 25 are all in the station, so nothing is left.
        Assert.Contains("lab_MassInfo \"Mines 10 Mass every 10 s. Mass left:\"\n  lab_MassLeft \"0\"", output);
        // E1: the station unloads its box to the mothership (mode "amount on top": she holds more than a box already)
        Assert.Contains("btn_TrCargoMode [tip \"Transfer mode: up to the amount or the amount on top\"]\n  BG [sprite btn_CargoTrMA]", output);
        // After unloading, the station's show carries no cargo part.
        Assert.EndsWith(" of Ada]", Unit(output, "MiningStation", 3));
        // 1590 + the station's 25 = 1615.
        Assert.EndsWith("cargo Mass 1615]", Unit(output, "Mothership", 2));
    }

    // the mothership builds a gas station where the camera looks, in the nebula
    const string GasStation = """
        set "unit Mothership" Transform position 100,0,150
        aim "unit Mothership"
        key Mouse0
        mouse 512 700
        set CamRig Transform position 150,0,150
        click "UI Root/UnitGUI/btnBuildS"
        click "UI Root/SubMenu/btn_buildSGasStation"
        wait 0.5
        key Mouse0
        mouse 512 700
        wait 45

        """;

    [Fact]
    public void E6_E3_AGasStationBuiltInANebulaCollectsGasAndItsCollectorIsUpgradedOnceItHasTheMaterial()
    {
        // The mothership goes next to the station so she can hand it 100 Mass. The first upgrade
        // is ordered before that, while the station holds no material.
        string output = Run(GasStation + """
            show "unit GasStation"
            set "unit Mothership" Transform position 100,0,120
            aim "unit GasStation"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnCollectGas"
            click "UI Root/SubMenu/btn_ModuleUpgrade"
            wait 6
            show "UI Root/SysMessages"
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnCargo"
            select "UI Root/SubMenu/trAmount" 100
            click "UI Root/SubMenu/btn_TrCargoTo"
            aim "unit GasStation"
            key Mouse0
            mouse 512 700
            wait 1
            aim "unit GasStation"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnCollectGas"
            show "UI Root/SubMenu"
            click "UI Root/SubMenu/btn_ModuleUpgrade"
            wait 6
            show "unit GasStation"
            wait 10
            show "unit GasStation"
            show "unit Mothership"
            """);
        Assert.Contains("unit GasStation [Gas station at (150, 0, 150) of Ada]", output);
        // 1990 − 500 for the gas station = 1490.
        Assert.Contains("cargo Mass 1490]", Unit(output, "Mothership"));
        // without material in the station the upgrade waits; with 100 Mass it costs 50 and collects 20 a tick
        Assert.Contains("[tip \"Gas station lacks material:      50 Mass\"]", output);
        // The Gas left number depends on how many ticks ran, so only its digits are checked.
        Assert.Matches(@"lab_GasInfo ""Collects 10 Gas every 10 s. Gas left:""\n  lab_GasLeft ""[0-9]+""\n  btn_ModuleUpgrade", output);
        // The 100 Mass given less the upgrade's 50 leaves 50. GasCollector_N2 is the upgraded
        // collector.
        Assert.Matches(@"unit GasStation \[Gas station at \(150, 0, 150\) of Ada, cargo Mass 50 Gas [0-9]+\]\n(  .*\n)*  GasCollector_N2\(Clone\)", output);
        // Between these two shows lies wait 10, exactly one tick. The upgraded collector adds 20
        // in it, not 10.
        int before = int.Parse(Regex.Match(Unit(output, "GasStation", 2), @"Gas (\d+)\]").Groups[1].Value);
        Assert.EndsWith("Gas " + (before + 20) + "]", Unit(output, "GasStation", 3));
    }

    // a hold full of gas takes no more gas from the nebula
    [Fact]
    public void AGasCollectorWithAFullHoldLeavesTheGasInTheNebula()
    {
        // Boxes of 5 let the hold fill within a few ticks of the 60 s wait, after which collecting
        // stops.
        string output = Run(GasStation + """
            set "unit Mothership" Transform position -200,0,0
            set "unit GasStation/Cargo_N(Clone)" MCargo capacityPerBox 5
            aim "unit GasStation"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnCollectGas"
            wait 60
            show "unit GasStation"
            show "UI Root/SubMenu/lab_GasLeft"
            """);
        Assert.EndsWith("cargo Gas 20]", Unit(output, "GasStation"));
        // Only the 20 held have left the nebula: 980 + 20.
        Assert.Contains("lab_GasLeft \"980\"", output);
    }

    [Fact]
    public void E6_E1_E4_AFactoryBuiltInFreeSpaceTakesAndGivesCargoAndConvertsItIntoTheChosenProductAsOftenAsSet()
    {
        // wait 50 covers building the factory before Mass is moved into it.
        string output = Run(Factory + "wait 50\nshow \"unit Factory\"\n" + MassToFactory + Select("unit Freighter") + """
            click "UI Root/UnitGUI/btnCargo"
            click "UI Root/SubMenu/btn_TrCargoFrom"
            aim "unit Factory"
            key Mouse0
            mouse 512 700
            wait 1
            show "unit Freighter"
            show "unit Mothership"
            set "unit Mothership" Transform position -200,0,-80
            aim "unit Factory"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnCargoConvert"
            select "UI Root/SubMenu/pl_Product" Chemical
            hold Tab
            aim "unit Factory"
            click "UI Root/SubMenu/btn_ProdMode" 1
            mouse 512 700
            release Tab
            click "UI Root/SubMenu/btn_ProdMode"
            show "UI Root/SubMenu"
            wait 60
            show "unit Factory"
            show "UI Root/SubMenu/btn_ProdMode"
            """);
        // The factory stands where the camera was set, at (-200, 0, 40).
        Assert.Equal("unit Factory [Factory at (-200, 0, 40) of Ada]", Unit(output, "Factory"));
        // 500 Mass for the factory, 750 to it, 250 of them on to the freighter
        Assert.EndsWith("of Ada, cargo Mass 740]", Unit(output, "Mothership"));
        Assert.EndsWith("of Ada, cargo Mass 250]", Unit(output, "Freighter"));
        Assert.Contains("""
              pl_Product [popup "Chemical" of Chemical|Alloy] [tip "Choose the product"]
              lab_Prod "Product"
              cargoInd_Feed_0 [tip "20 Mass"]
            """.Replace("\r", ""), output);
        // The Tab-held click sets the count of conversions to 10.
        Assert.Contains("lab_ProdMode \"10\"", output);
        // ten conversions of 20 Mass into 5 Chemicals, then it stops
        Assert.Matches(@"cargo .*Chemical 50\b", Unit(output, "Factory", 2));
        // The count runs down to 0, after which the factory stops converting.
        Assert.Contains("btn_ProdMode\n  BG [sprite btn_CargoConvert]\n  lab_ProdMode \"0\"", output);
    }

    [Fact]
    public void E5_AShipyardBuildsAPhantomIntoAPaidUnitThatLeavesByTheClearPoints()
    {
        // Show the mothership one second after the order and again after the 12 s build time. This
        // tells when the 140 Mass is taken.
        string output = Run("""
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnBuildU"
            show "UI Root/SubMenu/btn_buildUScout"
            click "UI Root/SubMenu/btn_buildUScout"
            wait 1
            show "unit Mothership"
            wait 12
            show "unit Mothership"
            wait 10
            show "unit Scout"
            """);
        Assert.Contains("btn_buildUScout [tip \"Scout Cost:       140 Mass Build time: 12 s  Scout Type: Scout", output);
        Assert.Matches(@"  Phantom\(Clone\) \[at \(-200, 0, 0\)\]\n(    .*\n)*    unit Scout \[Scout at \(-200, 0, 0\) of Ada\]", output);
        // One second in, nothing is paid yet.
        Assert.EndsWith("cargo Mass 1990]", Unit(output, "Mothership"));
        // After the build, 1990 − 140 = 1850.
        Assert.EndsWith("cargo Mass 1850]", Unit(output, "Mothership", 2));
        // x between −150 and −169: the scout has moved off from the phantom at (-200, 0, 0).
        Assert.Matches(@"^unit Scout \[Scout at \(-1[56][0-9], 0, 0\) of Ada\]$", Unit(output, "Scout"));
    }

    [Fact]
    public void E7_AModuleBuilderBuildsAModuleIntoASlotOfAUnitNearbyAndUpgradesAnother()
    {
        // Shift held while clicking queues the scanner behind the shield order instead of
        // replacing it.
        string output = Run("""
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnBuildM"
            select "UI Root/SubMenu/PopupL_validUnits" Fighter
            click "UI Root/SubMenu/btn_buildMShield_N"
            select "UI Root/SubMenu/PopupL_validUnits" Freighter
            select "UI Root/SubMenu/PopupL_Moduleslots" 2 Normal Cargo hold
            hold LeftShift
            click "UI Root/SubMenu/btn_buildMScanner_N"
            release LeftShift
            show "UI Root/SubMenu"
            wait 14
            show "unit Freighter"
            select "UI Root/SubMenu/PopupL_Moduleslots" 1 Normal Cargo hold
            click "UI Root/SubMenu/btn_upgradeAUSM"
            wait 7
            show "unit Freighter"
            show "unit Mothership"
            """);
        Assert.Contains("PopupL_validUnits [popup \"Freighter\" of Mothership|Freighter|Fighter]", output);
        Assert.Contains("PopupL_Moduleslots [popup \"2 Normal Cargo hold\" of 1 Normal Cargo hold|2 Normal Cargo hold|3 Small Tow beam]", output);
        Assert.Contains("btn_upgradeAUSM [tip \"Upgrade to Large cargo hold Cost:        50 Mass Build time: 5 s\"]", output);
        // Each match is one top-level show of the freighter together with its indented child
        // lines.
        string[] freighter = Regex.Matches(output, @"^unit Freighter \[.*\]\n((  .*\n)*)", RegexOptions.Multiline).Select(m => m.Value).ToArray();
        // a normal shield does not fit the fighter's small slot: the order is dropped and the next one is built
        Assert.Matches(@"\n  Cargo_N\(Clone\)\n(  .*\n)*  Scanner_N\(Clone\)", freighter[0]);
        // Slot 1 was upgraded as well, so no Cargo_N is left.
        Assert.DoesNotContain("Cargo_N(Clone)", freighter[1]);
        Assert.Contains("  Cargo_N2(Clone)", freighter[1]);
        // The mothership has paid 100 in all: 1990 − 1890.
        Assert.EndsWith("cargo Mass 1890]", Unit(output, "Mothership"));
    }

    // the shipyard builds that ship, then the mothership builds the factory (Shift appends the order) and gives it Mass
    static string ShipAndFactory(string ship) => Select("unit Mothership") + $"""
        click "UI Root/UnitGUI/btnBuildU"
        click "UI Root/SubMenu/btn_buildU{ship}"
        set CamRig Transform position -200,0,40
        click "UI Root/UnitGUI/btnBuildS"
        click "UI Root/SubMenu/btn_buildSFactory"
        wait 0.5
        hold LeftShift
        key Mouse0
        release LeftShift
        key Escape
        mouse 512 700
        wait 80

        """;

    // the selected unit loads one box of Mass from the factory
    const string MassFromFactory = """
        click "UI Root/UnitGUI/btnCargo"
        click "UI Root/SubMenu/btn_TrCargoFrom"
        aim "unit Factory"
        key Mouse0
        mouse 512 700
        wait 1

        """;

    [Fact]
    public void E8_AHangarBuildsQueuedShipsThatDeployGuardTheDefenceTargetFightAndComeBack()
    {
        // frames 1 after holding Delete lets the host see the key before the click. Without it,
        // the click would queue a third interceptor instead of removing one.
        string output = Run(ShipAndFactory("Carrier") + Select("unit Carrier") + """
            click "UI Root/UnitGUI/btnHangar"
            click "UI Root/SubMenu/btn_buildCaUInterceptor"
            click "UI Root/SubMenu/btn_buildCaUInterceptor"
            hold Delete
            frames 1
            click "UI Root/SubMenu/btn_buildCaUInterceptor"
            release Delete
            frames 1
            show "UI Root/SubMenu/btn_buildCaUInterceptor"
            wait 8
            show "UI Root/SysMessages"

            """ + Select("unit Mothership") + MassToFactory + Select("unit Carrier") + MassFromFactory + """
            click "UI Root/UnitGUI/btnHangar"
            click "UI Root/SubMenu/btn_buildCaUDefender"
            show "UI Root/SubMenu"
            wait 20
            show "unit Carrier"
            click "UI Root/SubMenu/btn_DefTarget"
            key Escape

            """ + Select("unit Mothership") + """
            echo --escaped
            show "UI Root/UnitGUI/InputName"

            """ + Select("unit Carrier") + """
            click "UI Root/UnitGUI/btnHangar"
            click "UI Root/SubMenu/btn_DefTarget"
            aim "unit Factory"
            key Mouse0
            mouse 512 700
            hold Tab
            frames 1
            aim "unit Carrier"
            click "UI Root/SubMenu/btn_DefTarget" 1
            mouse 512 700
            release Tab
            show "UI Root/SubMenu"
            click "UI Root/SubMenu/btn_DeployAll"
            wait 20
            show "unit Defender"
            hold Delete
            frames 1
            click "UI Root/SubMenu/btn_CaUSlotunit Defender"
            release Delete
            wait 15
            echo --recalled
            show "unit Carrier"
            set "unit Carrier" Transform position 90,0,0
            click "UI Root/UnitGUI/BtnAttack"
            set CamRig Transform position 200,0,0
            mouse 512 384
            key Mouse0
            mouse 512 700
            click "UI Root/UnitGUI/btnHangar"
            click "UI Root/SubMenu/btn_DeployAll"
            set "unit Carrier/unit Interceptor/Laser(Clone)" Weapon ammunition 9
            wait 30
            show "UI Root/SysMessages"
            """);
        // queued without material, the interceptor waits for it
        Assert.Contains("[tip \"Carrier lacks material to build:     120 Mass\"]", output);
        // Only one interceptor stays queued while the carrier lacks material.
        Assert.Contains("lab_QueuedCaU1 \"1\"", output);
        // Delete held, a click takes the second interceptor out of the queue again
        Assert.Contains("lab_QueuedCaU0 \"1\"", output);
        // both built and paid from the carrier's 250 Mass, docked in its slots
        Assert.Matches(@"unit Carrier \[Carrier at .* of Ada, cargo Mass 80\]\n(  .*\n)*  unit Interceptor \[.*\]\n(  .*\n)*  unit Defender \[", output);
        Assert.Contains("btn_CaUSlotunit Interceptor [tip \"Interceptor: click to deploy, Delete and click to recall\"]", output);
        Assert.Contains("  btn_DefTarget [tip \"Defence target (Tab and right click: formation)\"]\n    BG [sprite btn_DefTarget]\n    indDefForm [sprite ind_DefFormSph]", output);
        // the defender guards the factory, the interceptor (its ammunition nearly spent) fights the computer's units and
        // comes back for service
        Assert.Matches(@"^unit Defender \[Defender at \(-(1[89]|2[0-2])[0-9], -?[0-9]+, [2-6][0-9]\) of Ada\]$", Unit(output, "Defender"));
        // Delete held, a click on its slot calls it back into the hangar
        Assert.Contains("\n  unit Defender [", Regex.Match(output, @"--recalled\nunit Carrier \[.*\]\n((  .*\n)*)").Value);
        Assert.Contains("[tip \"Interceptor is under attack!\"]", output);
        Assert.Contains("[tip \"Carrier has too little Stemmater to service its ships.\"]", output);
        // Escape ends choosing a defence target: a click selects a unit again
        Assert.Contains("\"Mothership\"", output.Substring(output.IndexOf("--escaped"), 80));
    }

    [Fact]
    public void E8_AHangarSetToRepeatBuildsItsLastQueuedShipAgain()
    {
        // repeatBuild is set directly on the hangar module before the single Interceptor order.
        string output = Run(ShipAndFactory("Carrier") + Select("unit Mothership") + MassToFactory + Select("unit Carrier") + """
            set "unit Carrier/Hangar_L(Clone)" MHangar repeatBuild true
            click "UI Root/UnitGUI/btnHangar"
            click "UI Root/SubMenu/btn_buildCaUInterceptor"

            """ + MassFromFactory + """
            wait 20
            show "unit Carrier"
            """);
        // an interceptor in each slot, both paid from the carrier's 250 Mass
        Assert.Equal(2, Regex.Matches(output, "\n  unit Interceptor \\[").Count);
        // Two interceptors at 120 each: 250 − 240 = 10.
        Assert.EndsWith("cargo Mass 10]", Unit(output, "Carrier"));
    }

    [Fact]
    public void E9_SupplyDronesFillHealthEnergyAmmunitionAndFuelOnRequestAndThePaymentIsTaken()
    {
        // MassFromFactory loads one box; the second transfer loads another. Two boxes of 250 make
        // 500.
        string output = Run(ShipAndFactory("Supply") + MassToFactory + Select("unit Supply") + MassFromFactory + """
            select "UI Root/SubMenu/trAmount" B2
            click "UI Root/SubMenu/btn_TrCargoFrom"
            aim "unit Factory"
            key Mouse0
            mouse 512 700
            wait 1
            show "unit Supply"
            set "unit Fighter" Unit actualHealth 30
            set "unit Fighter" Unit actualEnergy 390
            set "unit Fighter/Laser(Clone)" Weapon ammunition 2
            wait 25
            set "unit Fighter" Unit remainingRange 500

            """ + Select("unit Fighter") + """
            show "UI Root/UnitGUI"
            click "UI Root/UnitGUI/BtnDrones"
            wait 10
            show "UI Root/UnitGUI"
            show "unit Supply"
            """);
        // 2 × 250 = 500.
        Assert.EndsWith("of Ada, cargo Mass 500]", Unit(output, "Supply"));
        // health, energy and ammunition were asked for by the fighter itself; fuel by the button
        string[] panels = output.Split("\nUnitGUI\n").Skip(1).ToArray();
        // Range 500 reads 0.25, so the full range is 2000. Energy is only checked to start with
        // 0.9, since it may still be filling.
        Assert.Contains("BarRange [slider 0.25]\n  BarHealth [slider 1.00]\n  BarAmmunition [slider 1.00]\n  BarEnergy [slider 0.9", panels[0]);
        // The BtnDrones request brings range back to full.
        Assert.Contains("BarRange [slider 1.00]\n  BarHealth [slider 1.00]\n  BarAmmunition [slider 1.00]", panels[1]);
        // the supply ship paid with its Mass, its drones are back in their modules
        Assert.DoesNotContain("Mass 500", Unit(output, "Supply", 2));
        // Only the text after the last Supply show is searched, so the drones must sit back in
        // their module at the end.
        Assert.Matches(@"  Repair_N\(Clone\)\n    DroneSlot\n    DroneArrivePoint\n    Repair_NDrone\(Clone\) \[", output.Substring(output.LastIndexOf("unit Supply")));
    }
}
