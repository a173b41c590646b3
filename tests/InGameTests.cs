// The game jobs G1-G8 (JOBS.md): a game hosted against a computer player, run through the host as the player does.
using System.Text.RegularExpressions;

/// <summary>
/// Every test here starts a fresh HostRun, writes a whole script of commands to the host's standard
/// input and then searches the text the host printed, so each assertion is a substring or count
/// check on that text.
/// </summary>
public class InGameTests
{
    /// <summary>
    /// Runs one script in a throwaway HostRun that is disposed at the end, so PlayerPrefs and data
    /// written by one test never reach another.
    /// </summary>
    static string Run(string commands)
    {
        using var host = new HostRun();
        // HostRun.Run closes standard input after the script, so the host ends at the end of its
        // input; after 60 seconds it is killed and a TimeoutException fails the test.
        string output = host.Run(commands);
        // The output joins standard output and error, and "rror" matches both "Error" and "error",
        // so any error line in either stream fails the test.
        Assert.DoesNotContain("rror", output);
        return output;
    }

    // the text after the last line that starts with start
    static string After(string output, string start) => output.Substring(output.LastIndexOf("\n" + start) + 1);

    [Fact]
    public void G1_TheMapLoadsAndEveryPlayersStartUnitsSpawnAtItsSpawnPoint()
    {
        // Two clicks on slot 3's type, as Hosted does for slot 2, give the third player that the
        // next assertion expects as CompPirate on spawn 3; the script then shows the whole screen,
        // waits a second and shows the mission panel.
        string output = Run(HostRun.Hosted("""
            click "UI Root/ServerLobby/PlayerSlots/PlayerSlot3Type"
            click "UI Root/ServerLobby/PlayerSlots/PlayerSlot3Type"
            """) + "show\nwait 1\nshow \"UI Root/Mission\"\n");
        // The players appear in slot order, each with its spawn point number and the state
        // "playing".
        Assert.Contains("[player Ada human Red team 0 spawn 1 playing] [player C.G.H.P. CompEasy Blue team 0 spawn 2 playing] "
            + "[player C.G.H.P. CompPirate Green team 0 spawn 3 playing]", output);
        Assert.Contains("    Asteroid_01_1 [at (-100, 0, 100) of Enviroment]", output);
        Assert.Contains("    Asteroid_01_3 [at (-150, 0, -120) of Enviroment]", output);
        Assert.Contains("    Nebula_01_1 [at (150, 0, 150) of Enviroment]", output);
        Assert.Contains("  SpawnPoints\n    Spawnpoint1\n    Spawnpoint2\n    Spawnpoint3\n    Spawnpoint4\n", output);
        Assert.Contains("MissionName \"Skirmish\"", output);
        // The camera starts centred on Ada's mothership at (-200, 0, 0).
        Assert.Contains("CamRig [centre (-200, 0, 0) turn (45, 90, 0) distance 80]", output);
        // the own units, the Easy computer's, the pirate's with their cargo; none for the environment
        foreach (string unit in new[] {
            "Mothership at (-200, 0, 0) of Ada, cargo Mass 2000", "Freighter at (-200, 0, -15) of Ada", "Fighter at (-200, 0, -45) of Ada",
            "Mothership at (200, 0, 0) of C.G.H.P., cargo Mass 2000", "Fighter at (200, 0, 45) of C.G.H.P.",
            "Fighter at (0, 0, -200) of C.G.H.P.", "Freighter at (30, 0, -200) of C.G.H.P., cargo ShipParts 250 Stemmater 1750" })
            Assert.Contains("\nunit " + unit.Split(' ')[0] + " [" + unit + "]\n", output);
        // Splitting on "\nunit " gives one piece more than there are unit lines, so this demands
        // exactly 11 unit lines; the loop above checks seven of them in detail.
        Assert.Equal(11, output.Split("\nunit ").Length - 1);
    }

    [Fact]
    public void G2_KeysAndMouseTurnMoveAndZoomTheCameraThatCentresOnAndFollowsUnits()
    {
        string output = Run(HostRun.Hosted() + """
            hold E
            frames 25
            release E
            hold R
            frames 10
            release R
            show CamRig
            hold UpArrow
            frames 25
            release UpArrow
            move 0 0 0.5
            frames 1
            show CamRig
            hold Mouse1
            move 10 0
            frames 15
            release Mouse1
            hold Mouse2
            move 0 10
            frames 1
            release Mouse2
            frames 1
            show CamRig
            key Home
            aim "unit Fighter"
            key Space
            mouse 512 384
            show CamRig
            key T
            hold UpArrow
            frames 25
            release UpArrow
            show CamRig
            key T
            key Home
            show CamRig
            """);
        // Each "CamRig " starts one view; Skip(1) drops the text before the first, and each view
        // is cut at its line break, giving one entry for each of the six shows in order.
        string[] views = output.Split("CamRig ").Skip(1).Select(v => v.Substring(0, v.IndexOf('\n'))).ToArray();
        // A missing or extra show changes the array's length, so Equal fails on that as well as on
        // any changed number.
        Assert.Equal(new[] {
            "[centre (-200, 0, 0) turn (63, 135, 0) distance 80]",     // keys E and R turned it
            "[centre (-200, 50, 0) turn (63, 135, 0) distance 50]",    // up arrow, mouse wheel
            "[centre (-192, 50, -30) turn (63, 166, 0) distance 50]",  // right mouse turns, middle mouse drags
            "[centre (-200, 0, -30) turn (63, 166, 0) distance 50]",   // Home, then Space on a fighter
            "[centre (-200, 0, -30) turn (63, 166, 0) distance 50]",   // T: it follows the fighter (up arrow held)
            "[centre (-200, 0, 0) turn (63, 166, 0) distance 50]" },   // T again, Home: the mothership
            views);
    }

    [Fact]
    public void G3_ClickingAnOwnUnitShowsItsPanelWhereItIsRenamed()
    {
        string output = Run(HostRun.Hosted() + """
            aim "unit Freighter"
            key Mouse0
            mouse 512 700
            type "UI Root/UnitGUI/InputName" Packesel
            show "UI Root/UnitGUI"
            show "unit Freighter"
            click "UI Root/UnitGUI/BtnInfo"
            show "UI Root/SubMenu"
            """);
        // A raw string literal in a file saved with CRLF line ends would hold "\r", while the
        // host's output holds only "\n".
        Assert.Contains("""
            UnitGUI
              LabelClass "Freighter class"
              LabelTyp "Freighter"
              InputName [input "Packesel"]
            """.Replace("\r", ""), output);
        Assert.Contains("BarRange [slider 1.00]\n  BarHealth [slider 1.00]\n  BarEnergy [slider", output);
        // Split count minus one gives the number of occurrences: the cargo button must be printed
        // exactly twice in the output.
        Assert.Equal(2, output.Split("  btnCargo [tip \"Cargo hold\"]").Length - 1);
        Assert.Contains("  btnTow [tip \"Tow\"]", output);
        Assert.DoesNotContain("BtnAttack", output);
        // The name typed into the panel shows on the unit, while its path stays "unit Freighter".
        Assert.Contains("unit Freighter [Packesel at (-200, 0, -15) of Ada]", output);
        // The health value carries two trailing spaces; they must match exactly.
        Assert.Contains("lab_HP \"Health\"\n  lab_HPV \"120  \"", output);
    }

    [Fact]
    public void G4_BoxAndClassSelectionMakeGroupsThatNumberKeysStoreAddToAndSelect()
    {
        string output = Run(HostRun.Hosted() + """
            hold LeftControl
            frames 1
            mouse 20 20
            hold Mouse0
            frames 1
            mouse 1000 740
            frames 1
            release Mouse0
            frames 1
            key Alpha1
            release LeftControl
            mouse 512 384
            show "UI Root/GroupGUI"
            key Escape
            hold LeftAlt
            aim "unit Fighter"
            key Mouse0
            release LeftAlt
            mouse 512 384
            hold LeftShift
            key Alpha2
            release LeftShift
            key Escape
            key Alpha1
            show "UI Root/GroupGUI"
            key Alpha2
            select "UI Root/GroupGUI/PopupFormation" phalanx
            slide "UI Root/GroupGUI/SliderFormationWidth" 0.5
            show "UI Root/GroupGUI"
            show "UI Root/Chat/LabelChat"
            key Alpha1
            hold LeftControl
            key Alpha1
            release LeftControl
            key Alpha1
            show "UI Root/GroupGUI"
            """);
        // Each piece follows one "GroupGUI" heading, so groups[0] to groups[3] are the four
        // GroupGUI shows in script order, each running on to the next heading; the chat show lands
        // in groups[2].
        string[] groups = output.Split("GroupGUI\n").Skip(1).ToArray();
        // the box held all four units; the fighters, selected as a class, went on to group 2
        Assert.Contains("btn_unit_0 [tip \"Mothership\"]", groups[0]);
        Assert.Contains("btn_unit_3 [tip \"Fighter\"]", groups[0]);
        Assert.Contains("btn_unit_1 [tip \"Freighter\"]", groups[1]);
        Assert.DoesNotContain("btn_unit_2", groups[1]);
        Assert.Contains("PopupFormation [popup \"phalanx\"", groups[2]);
        Assert.Contains("SliderFormationWidth [slider 0.50]", groups[2]);
        Assert.Contains("btn_unit_0 [tip \"Fighter\"]", groups[2]);
        Assert.Contains("btn_unit_1 [tip \"Fighter\"]", groups[2]);
        // The two chat lines must be adjacent and in this order: storing with Control, then adding
        // with Shift.
        Assert.Contains("Selection stored as group 1.\nSelection added to group 2.", output);
        // group 1, selected and stored as group 1 again, stays
        Assert.Contains("btn_unit_1 [tip \"Freighter\"]", groups[3]);
    }

    [Fact]
    public void G5_TheInGameMenuPausesGoesBackToTheGameOrToTheStartMenuOrEnds()
    {
        string output = Run(HostRun.Hosted() + """
            key Escape
            show "UI Root/MainMenu"
            key F3
            wait 1
            show "UI Root/DebugLiveMsg"
            click "UI Root/MainMenu/BtnBack"
            wait 1
            show "UI Root/DebugLiveMsg"
            key F10
            click "UI Root/MainMenu/BtnMainMenu"
            wait 1
            show
            """);
        Assert.Contains("MainMenu\n  BtnBack\n    Label \"Back to the game\"\n  BtnMainMenu\n    Label \"Main menu\"\n  BtnExit\n    Label \"Exit\"", output);
        // paused: the time stands still (and the debug screen repeats it); back in the game it runs on
        string[] debug = output.Split("\nDebugLiveMsg \"").Skip(1).ToArray();
        // The distinct Time values printed while paused; Single proves the clock did not move
        // during the second of waiting.
        string[] paused = Regex.Matches(debug[0], @"Time:([0-9.]+)").Select(m => m.Groups[1].Value).Distinct().ToArray();
        Assert.Single(paused);
        Assert.Contains("FPS:Infinity", debug[0]);
        // The pattern is anchored at the start of the text after the opening quote, and the
        // closing quote right after the digits makes Time its last line.
        Assert.Matches(@"^\nFPS:50\nTime:[0-9.]+""", debug[1]);
        // Unpaused, the one-second wait must advance game time by more than 0.9: if paused read
        // 12.3, this one must exceed 13.2.
        Assert.True(float.Parse(Regex.Match(debug[1], @"Time:([0-9.]+)").Groups[1].Value) > float.Parse(paused[0]) + 0.9f);
        // After takes the text from the last line starting with "_NetworkMaster", which comes from
        // the final show; if none existed, LastIndexOf gives -1 and the whole output would be
        // searched.
        string menu = After(output, "_NetworkMaster");
        Assert.Contains("StartMenu\n    InputPlayerName [input \"Ada\"]", menu);
        Assert.DoesNotContain("unit ", menu);
        Assert.DoesNotContain("[player", menu);

        // Exit ends the program: the show after it never runs
        Assert.DoesNotContain("UI Root", Run(HostRun.Hosted() + "key F10\nclick \"UI Root/MainMenu/BtnExit\"\nshow\n"));
    }

    [Fact]
    public void G1_APlayerWhoCouldNotBePlacedIsPlacedInTheNextGame()
    {
        // The map is edited in this run's own copy of data, so the shared data folder under Root
        // stays unchanged.
        using var host = new HostRun();
        // on this map the first spawn point lies at the origin, where no player is ever placed
        string maps = Path.Combine(host.Dir, "data", "Maps");
        // Every x="-200" in Tiny becomes x="0" in the new map, which is then offered in the lobby
        // as Centre.
        File.WriteAllText(Path.Combine(maps, "Centre.xml"), File.ReadAllText(Path.Combine(maps, "Tiny.xml")).Replace("x=\"-200\"", "x=\"0\""));
        // One host process plays two games: on Centre for 13 seconds, then through the menu back
        // to the start menu and a new game on Tiny.
        string output = host.Run(HostRun.Hosted("select \"UI Root/ServerLobby/PopupList Map\" Centre") + "wait 13\nkey F10\n"
            + "click \"UI Root/MainMenu/BtnMainMenu\"\n" + HostRun.Hosted("select \"UI Root/ServerLobby/PopupList Map\" Tiny") + "wait 1\nshow\n");
        Assert.Contains("Could not place player", output);
        // In the second game Ada's mothership stands at her spawn point again.
        Assert.Contains("\nunit Mothership [Mothership at (-200, 0, 0) of Ada", output);
    }

    [Fact]
    public void G6_TheDebugScreenShowsFpsTimeAndObjectCounts()
    {
        string output = Run(HostRun.Hosted() + "key F3\nshow \"UI Root/DebugLiveMsg\"\n");
        Assert.Contains("DebugLiveMsg \"\nFPS:50\nTime:", output);
        // The trailing line break makes the count exactly 8, so 80 or 81 would not match.
        Assert.Contains("GUI: Unit: 8\n", output);
        Assert.Contains("GUI: UnityEngine.GameObject: ", output);
    }

    /// <summary>
    /// The fighter is moved to (170, 0, 20), close to the computer's mothership at (200, 0, 0);
    /// clicking the attack message selects it, 30 seconds let it be destroyed, and only then is the
    /// other fighter drained of energy.
    /// </summary>
    [Fact]
    public void G7_SystemMessagesTellOfAttackedDestroyedAndPowerlessUnitsAndClickingOneSelectsTheUnit()
    {
        // a fighter put among the computer's units is shot at and destroyed; the other one runs out of energy
        string output = Run(HostRun.Hosted() + """
            set "unit Fighter" Transform position 170,0,20
            wait 3
            mouse 512 700
            click "UI Root/SysMessages/SysMsg Attack(Clone)"
            show "UI Root/UnitGUI"
            wait 30
            set "unit Fighter" Unit actualEnergy 0.01
            frames 2
            show "UI Root/SysMessages"
            click "UI Root/SysMessages/SysMsg LowEnergy(Clone)"
            show "UI Root/UnitGUI/InputName"
            show "unit Fighter"
            """);
        Assert.Contains("UnitGUI\n  LabelClass \"Fighter class\"", output);
        // A health bar below 0.something means it was hit; an unhurt unit shows 1.00, as in G3.
        Assert.Matches(@"BarHealth \[slider 0\.[0-9]+\]", output);
        // The three messages must appear in this order, each indented two spaces under
        // SysMessages.
        Assert.Contains("""
              SysMsg Attack(Clone) [sprite sm_Attack] [tip "Fighter is under attack!"]
              SysMsg Destroyed(Clone) [sprite sm_Destroyed] [tip "Fighter was destroyed!"]
              SysMsg LowEnergy(Clone) [sprite sm_LowEnergy] [tip "Fighter is out of energy."]
            """.Replace("\r", ""), output);
        // The unit selected by clicking the low-energy message is the fighter still at its start
        // point, so it must be the survivor.
        Assert.Contains("InputName [input \"Fighter\"]\n  Label \"Fighter\"\nunit Fighter [Fighter at (-200, 0, -45) of Ada]", output);
    }

    [Fact]
    public void G8_IdleUnitsAreFoundByTypeAndSizeAndSelected()
    {
        // With size L the list comes out empty; with size N it holds the idle freighter, whose
        // button then selects it.
        string output = Run(HostRun.Hosted() + """
            mouse 512 700
            wait 10
            click "UI Root/FindUnits/btn_FU_Cargo"
            click "UI Root/FindUnits/SizeSelector/btn_FU_SizeL"
            show "UI Root/FindUnits/UnitList"
            click "UI Root/FindUnits/SizeSelector/btn_FU_SizeN"
            show "UI Root/FindUnits/UnitList"
            click "UI Root/FindUnits/UnitList/btn_unit_0"
            show "UI Root/UnitGUI/InputName"
            """);
        // The first show prints only the "UnitList" heading because the list has no children, and
        // the second show's heading follows at once.
        Assert.Contains("UnitList\nUnitList\n  btn_unit_0 [tip \"Freighter\"]\n    BG [sprite Freighter]\n", output);
        Assert.Contains("InputName [input \"Freighter\"]", output);
    }
}
