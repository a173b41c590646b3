// The lobby jobs L1-L8 (JOBS.md): hosting a game in one process, run through the host as the player does.
public class LobbyTests
{
    // the start menu is up; the player names himself and hosts a game
    const string Hosting = """
        wait 1
        type "UI Root/StartMenu/InputPlayerName" Ada
        click "UI Root/StartMenu/BtnStartServer"
        frames 3

        """;

    // slot 2: open -> closed -> computer
    const string AddComputer = """
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"

        """;

    /// <summary>
    /// Runs the script on the host and fails the test if the output contains "rror", which catches
    /// both "Error" and "error"; it returns the output for the test's own checks.
    /// </summary>
    static string Run(HostRun host, string commands)
    {
        string output = host.Run(commands);
        Assert.DoesNotContain("rror", output);
        return output;
    }

    /// <summary>
    /// The output must contain "BtnStartGame\n": otherwise LastIndexOf returns -1 and Substring
    /// throws. Only the text before the last such line is searched for "rror".
    /// </summary>
    static string RunUntilTheGame(HostRun host, string commands)
    {
        string output = host.Run(commands);
        // what the game scene's builder logs belongs to the game, not to the lobby
        Assert.DoesNotContain("rror", output.Substring(0, output.LastIndexOf("BtnStartGame\n")));
        return output;
    }

    /// <summary>
    /// Reads the saved preferences from the file named by the host's UNITY_PLAYERPREFS variable;
    /// the tests look there for key and value lines split by a tab.
    /// </summary>
    static string Prefs(HostRun host) => File.ReadAllText(host.Env["UNITY_PLAYERPREFS"]);

    [Fact]
    public void L1_HostingOpensTheLobbyWithTheHostsRow()
    {
        // Each test gets its own host, and the using declaration disposes it when the test ends.
        using var host = new HostRun();
        // Hosting ends with a blank line, so the appended commands start on a line of their own.
        string output = Run(host, Hosting + """
            show "UI Root"
            show _NetworkMaster
            """);
        // With two leading spaces the match is a direct child of UI Root, so the start menu is no
        // longer in the tree once the game is hosted.
        Assert.DoesNotContain("  StartMenu", output);
        Assert.Contains("Server is up!\nAda joined.", output);
        // The host's row, PRow_0, sits two levels under UI Root and starts with his name and the
        // colour Red.
        Assert.Contains("    PRow_0\n      LabelPlayerName \"Ada\"\n      PopupList PlayerColor [popup \"Red\"", output);
        Assert.Contains("PopupList PlayerTeam [popup \"-\" of -|1|2|3|4]", output);
        Assert.Contains("PopupList PlayerSpawn [popup \"1\"", output);
        Assert.Contains("[player Ada human Red team 0 spawn 1 lobby]", output);
    }

    [Fact]
    public void L2_OwnColourTeamSpawnAndReadyChangeTheRowAndThePlayer()
    {
        using var host = new HostRun();
        string output = Run(host, Hosting + """
            select "UI Root/ServerLobby/PRow_0/PopupList PlayerColor" Blue
            select "UI Root/ServerLobby/PRow_0/PopupList PlayerTeam" 2
            select "UI Root/ServerLobby/PRow_0/PopupList PlayerSpawn" 3
            toggle "UI Root/ServerLobby/PRow_0/CBPlayerReady"
            show "UI Root/ServerLobby/PRow_0"
            show _NetworkMaster
            """);
        // Ready is toggled last, so the row keeps the chosen values but shows them disabled.
        Assert.Contains("PopupList PlayerColor [disabled] [popup \"Blue\"", output);
        Assert.Contains("PopupList PlayerTeam [disabled] [popup \"2\"", output);
        Assert.Contains("PopupList PlayerSpawn [disabled] [popup \"3\"", output);
        Assert.Contains("CBPlayerReady [x]", output);
        Assert.Contains("[player Ada human Blue team 2 spawn 3 lobby]", output);
    }

    [Fact]
    public void L3_ComputerSlotsCloseOpenAndHoldComputers()
    {
        using var host = new HostRun();
        // Each click on the slot's type button moves it one step, open to closed to computer; the
        // third click opens it again and removes the computer.
        string output = Run(host, Hosting + """
            click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
            show "UI Root/ServerLobby/PlayerSlots/PlayerSlot2BG"
            click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
            show "UI Root/ServerLobby/CRow_2"
            select "UI Root/ServerLobby/CRow_2/PopupList Difficulty" Hard
            select "UI Root/ServerLobby/CRow_2/PopupList PlayerColor" Green
            select "UI Root/ServerLobby/CRow_2/PopupList PlayerTeam" 1
            select "UI Root/ServerLobby/CRow_2/PopupList PlayerSpawn" 4
            show _NetworkMaster
            show "UI Root/ServerLobby/PRow_0/PopupList PlayerSpawn"
            click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
            show "UI Root/ServerLobby"
            show _NetworkMaster
            """);
        // After the first click the slot is closed, which shows on its background sprite.
        Assert.Contains("PlayerSlot2BG [sprite frame_3px_60W]", output);
        // A new computer row starts as Pirate with the colour Blue, before the selects below
        // change it.
        Assert.Contains("CRow_2\n  PopupList Difficulty [popup \"Pirate\" of Pirate|Easy|Normal|Hard]\n  PopupList PlayerColor [popup \"Blue\"", output);
        // Choosing Hard makes the computer CompHard in the network master's player list.
        Assert.Contains("[player C.G.H.P. CompHard Green team 1 spawn 4 lobby]", output);
        // LastIndexOf takes the final lobby dump, the one made after the third click removed the
        // computer.
        string removed = output.Substring(output.LastIndexOf("ServerLobby\n"));
        Assert.Contains("PlayerSlot2Type [sprite SlotOpen]", removed);
        Assert.DoesNotContain("CRow_2", removed);
        Assert.DoesNotContain("C.G.H.P.", removed);
        // the removed computer's spawn is offered again
        Assert.Contains("PopupList PlayerSpawn [popup \"1\" of 1|2|3|5|6|7|8]", output);
        Assert.Contains("PopupList PlayerSpawn [popup \"1\" of 1|2|3|4|5|6|7|8]", removed);
    }

    [Fact]
    public void L4_MapChoiceShowsDescriptionAndImageAndIsSaved()
    {
        using var host = new HostRun();
        // The maps folder of this host's own copy of data, so the added files touch no other test.
        string maps = Path.Combine(host.Dir, "data", "Maps");
        // Duel is Tiny with a new description and a new image name, so only those two differ in
        // the lobby.
        File.WriteAllText(Path.Combine(maps, "Duel.xml"), File.ReadAllText(Path.Combine(maps, "Tiny.xml"))
            .Replace("A small map for two to four players.", "Two players face to face.").Replace("Tiny.png", "Duel.png"));
        File.WriteAllText(Path.Combine(maps, "README"), "not a map");   // a file without an ending is no map
        string output = Run(host, Hosting + """
            select "UI Root/ServerLobby/PopupList Map" Duel
            show "UI Root/ServerLobby/PopupList Map"
            select "UI Root/ServerLobby/PopupList Map" Tiny
            show "UI Root/ServerLobby/PopupList Map"
            """);
        // The popup lists only Duel and Tiny, so README was skipped. Duel's image shows as the
        // MapDefault texture, and Tiny's as an unnamed texture of the same 150x60 size.
        Assert.Contains("[popup \"Duel\" of Duel|Tiny]\n  LabelMapDesc \"Two players face to face.\nSpawnpoints: 4\nSize: 500 x 500 x 400\"\n  MapImg [texture MapDefault 150x60]", output);
        Assert.Contains("[popup \"Tiny\" of Duel|Tiny]\n  LabelMapDesc \"A small map for two to four players.\nSpawnpoints: 4\nSize: 500 x 500 x 400\"\n  MapImg [texture 150x60]", output);
        // The last choice, Tiny, is saved under its file name and not its shown name.
        Assert.Contains("PlayerMap\tTiny.xml", Prefs(host));
    }

    [Fact]
    public void L5_MissionChoiceInTheCurrentLanguageIsSaved()
    {
        using var host = new HostRun();
        // A mission named in English and in German, so the lobby's choice of name shows the
        // language in use.
        File.WriteAllText(Path.Combine(host.Dir, "data", "Missions", "Duel.xml"), """
            <missions start="duel">
              <mission id="duel">
                <name><lang key="uk-en">Duel</lang><lang key="ger-de">Duell</lang></name>
                <desc><lang key="uk-en">One against one.</lang><lang key="ger-de">Einer gegen einen.</lang></desc>
                <success action="win"><condition type="NoEnemysLeft"/></success>
                <fail action="lose"><condition type="AllUnitsLost"/></fail>
              </mission>
            </missions>
            """);
        // The first raw string has no trailing newline, so "\n" keeps Hosting's first command off
        // the language select line.
        string output = Run(host, """
            wait 1
            click "UI Root/StartMenu/Options/BtnOptions_General"
            select "UI Root/StartMenu/Options/Options_General/PopupList Language" "Deutsch (Ger)"
            """ + "\n" + Hosting + """
            select "UI Root/ServerLobby/PopupList Mission" Duell
            show "UI Root/ServerLobby/PopupList Mission"
            show "UI Root/ServerLobby/LabelMissionDesc"
            """);
        // The popup shows the German name Duell.
        Assert.Contains("PopupList Mission [popup \"Duell\" of Duell|Gefecht]", output);
        Assert.Contains("LabelMissionDesc \"Einer gegen einen.\"", output);
        // The mission is saved by its file name, Duel.xml, whatever language is shown.
        Assert.Contains("PlayerMission\tDuel.xml", Prefs(host));
    }

    [Fact]
    public void L6_AChatLineShowsWithThePlayersName()
    {
        using var host = new HostRun();
        string output = Run(host, Hosting + """
            type "UI Root/ServerLobby/Chat/InputChat" hello all
            show "UI Root/ServerLobby/Chat"
            """);
        // The chat shows the line after the join notice, prefixed "-Ada:", and the input field is
        // empty again after sending.
        Assert.Contains("Ada joined.\n-Ada: hello all\"\n  InputChat [input \"\"]", output);
    }

    [Fact]
    public void L7_LeavingClosesTheServerAndShowsTheStartMenu()
    {
        using var host = new HostRun();
        string output = Run(host, Hosting + AddComputer + """
            click "UI Root/ServerLobby/BtnLeaveServer"
            show "UI Root"
            show _NetworkMaster
            click "UI Root/StartMenu/BtnStartServer"
            frames 3
            show "UI Root/ServerLobby/Chat/LabelChat"
            """);
        // IndexOf finds the first "UI Root" dump, the one taken right after leaving.
        string left = output.Substring(output.IndexOf("UI Root\n"));
        Assert.Contains("  StartMenu\n", left);
        // Only the UI tree, the text before _NetworkMaster, is checked for the lobby.
        Assert.DoesNotContain("ServerLobby", left.Substring(0, left.IndexOf("_NetworkMaster")));
        Assert.Contains("_NetworkMaster\n", left);
        // the server was closed: hosting again starts a new one
        Assert.Contains("Server is up!\nAda joined.\nServer is up!\nAda joined.\"", output);
    }

    [Fact]
    public void L8_StartGameOnceAllAreReadyLoadsTheGameScene()
    {
        using var host = new HostRun();
        // RunUntilTheGame is used because the game scene logs after the final start click.
        string output = RunUntilTheGame(host, Hosting + AddComputer + """
            click "UI Root/ServerLobby/BtnStartGame"
            show "UI Root/ServerLobby/BtnStartGame"
            click "UI Root/ServerLobby/PRow_0/CBPlayerReady"
            show "UI Root/ServerLobby/BtnStartGame"
            click "UI Root/ServerLobby/BtnStartGame"
            frames 1
            show
            """);
        // The first start click comes while Ada is not ready, so the button is still disabled.
        Assert.Contains("BtnStartGame [disabled]\n", output);
        // After Ada's ready box is clicked the button is enabled and labelled.
        Assert.Contains("BtnStartGame\n  Label \"Start game\"", output);
        // The final bare show dumps the whole scene; its part from the last _NetworkMaster on is
        // the game scene, which holds neither menu.
        string game = output.Substring(output.LastIndexOf("_NetworkMaster"));
        Assert.DoesNotContain("StartMenu", game);
        Assert.DoesNotContain("ServerLobby", game);
    }
}
