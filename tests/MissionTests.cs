// The mission and computer-player jobs M1-M5 (JOBS.md): mission files with stages and goals, every condition type,
// mission objects, the building computer player and the pirates, in games hosted as the player does. The missions
// and AI tiers a test needs are written into its own copy of data/.
using System.Text.RegularExpressions;

public class MissionTests
{
    // Ada hosts a game on the map Tiny against an Easy computer (slot 2), with the given extra lobby commands
    static string Hosted(string lobby = "") => HostRun.Hosted(lobby) + "mouse 512 700\n";

    // a pirate in that slot (a computer slot is a pirate until another difficulty is chosen)
    static string Pirate(int slot) => $"""
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot{slot}Type"
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot{slot}Type"

        """;

    // a mission file with one stage, chosen in the lobby by its name
    static string Mission(HostRun host, string name, string success, string fail)
    {
        // the name is both the file name and the shown name, so the select below finds it; the one
        // stage has the id m that start names
        File.WriteAllText(Path.Combine(host.Dir, "data", "Missions", name + ".xml"), $"""
            <missions start="m"><mission id="m"><name><lang key="uk-en">{name}</lang></name><desc><lang key="uk-en">-</lang></desc>
            <success action="win">{success}</success><fail action="lose">{fail}</fail></mission></missions>
            """);
        return $"select \"UI Root/ServerLobby/PopupList Mission\" {name}\n";
    }

    static string Run(HostRun host, string commands)
    {
        string output = host.Run(commands, 120000);
        Assert.DoesNotContain("rror", output);
        return output;
    }

    // the players' statuses in lobby order (Ada first), from `show _NetworkMaster`
    static string Statuses(string output) =>
        string.Join(" ", Regex.Matches(output, @"\[player [^\]]* (\w+)\]").Skip(1).Select(m => m.Groups[1].Value));

    // the lines that show that unit, a computer's ("of C.G.H.P.") or Ada's
    static string[] Units(string output, string name, string owner) =>
        Regex.Matches(output, "^ *unit " + name + @" \[[^\]]* of " + owner + @"[,\]].*$", RegexOptions.Multiline).Select(m => m.Value.Trim()).ToArray();

    [Fact]
    public void M1_TheMissionShowsItsNameAndGoalsMovesOnToTheStageItsActionNamesAndIsWon()
    {
        using var host = new HostRun();
        File.WriteAllText(Path.Combine(host.Dir, "data", "Missions", "Relief.xml"), """
            <missions start="wait">
              <mission id="wait">
                <name><lang key="uk-en">Wait</lang></name>
                <desc><lang key="uk-en">Wait for the relief.</lang></desc>
                <success action="hold"><condition type="Or"><condition type="Never"/><condition type="Time" time="2"/></condition></success>
                <fail action="lose"><condition type="And"><condition type="Never"/><condition type="TimePlayed" time="0"/></condition></fail>
              </mission>
              <mission id="hold">
                <name><lang key="uk-en">Hold</lang></name>
                <desc><lang key="uk-en">Hold out.</lang></desc>
                <success action="win"><condition type="And"><condition type="Time" time="4"/><condition type="TimePlayed" time="5"/></condition></success>
                <fail action="lose"><condition type="MainUnitLost"/></fail>
              </mission>
            </missions>
            """);
        string output = Run(host, Hosted("select \"UI Root/ServerLobby/PopupList Mission\" Wait\n") + """
            wait 1
            show "UI Root/Mission"
            wait 4.5
            show "UI Root/Mission"
            wait 1.5
            show "UI Root/Mission"
            """);
        // views are the three `show "UI Root/Mission"` in order
        string[] views = output.Split("\nMission\n").Skip(1).ToArray();
        // the first stage: Or needs one of its goals (the time), And all of them (never)
        Assert.StartsWith("""
              MissionName "Wait"
              MissionDesc "Wait for the relief."
              MissionStatusWin "Never: OK
            or Time left:
            """.Replace("\r", ""), views[0]);
        // TimePlayed 0 is met at once, but And also needs Never, so this stage cannot fail
        Assert.Contains("MissionStatusFail \"Never: OK\nand Time left: 0\"", views[0]);
        // its time is up: the stage it names; 5 s played, but its own 4 s (since it began) are not yet
        Assert.StartsWith("""
              MissionName "Hold"
              MissionDesc "Hold out."
              MissionStatusWin "Time left: 0
            and Time left: 0"
              MissionStatusFail "Keep the mothership: OK"
            """.Replace("\r", ""), views[1]);
        // the second stage's goals hold for every player, so the computer has won too
        Assert.Contains("MissionStatusWin \"You have won!\"\n  MissionStatusFail \"\"\n  PlayerStatus \"  [0000FF]C.G.H.P.[-]: won\"", views[2]);
    }

    [Fact]
    public void M1_LosingAllUnitsLosesTheShippedSkirmish()
    {
        using var host = new HostRun();
        // Ada's units, each with one hit left, among the computer's
        string output = Run(host, Hosted() + """
            set "unit Fighter" GameObject name "unit Fighter1"
            set "unit Fighter" GameObject name "unit Fighter2"
            wait 1
            show "UI Root/Mission"
            set "unit Mothership" Unit actualHealth 1
            set "unit Mothership" Transform position 185,0,25
            set "unit Freighter" Unit actualHealth 1
            set "unit Freighter" Transform position 185,0,35
            set "unit Fighter1" Unit actualHealth 1
            set "unit Fighter1" Transform position 185,0,45
            set "unit Fighter2" Unit actualHealth 1
            set "unit Fighter2" Transform position 185,0,55
            wait 20
            show "UI Root/Mission"
            show _NetworkMaster
            """);
        // the first show comes at 1 s, before Ada's units are moved among the computer's; the
        // renames let each fighter be set on its own
        Assert.Contains("MissionName \"Skirmish\"\n  MissionDesc \"Destroy all enemies. You lose when all your units are lost.\"\n"
            + "  MissionStatusWin \"Enemies defeated: 0, left: 1\"\n  MissionStatusFail \"Keep a unit: OK\"", output);
        Assert.Contains("MissionStatusWin \"You have lost!\"\n  MissionStatusFail \"\"", output);
        Assert.Equal("dead won", Statuses(output));   // the computer has no enemy left
    }

    // each condition decides for each player as its name says: the pirate has no mothership, the others have one;
    // teams (Ada, Easy, pirates) make allies; a player who wins or loses makes the status conditions of the others true
    [Theory]
    [InlineData("- - -", """<condition type="Never"/>""", """<condition type="AllUnitsLostOf" templateName="Mothership"/>""", "playing playing dead")]
    [InlineData("1 2 1", """<condition type="OtherTeamMemberLost"/>""", """<condition type="OwnTeamMemberLost"/><condition type="MainUnitLost"/>""", "dead won dead")]
    [InlineData("1 1 1", """<condition type="OtherPlayerLost"/>""", """<condition type="MainUnitLost"/>""", "won won dead")]
    [InlineData("1 1 2", """<condition type="NoEnemysLeft"/>""", """<condition type="MainUnitLost"/>""", "won won dead")]
    [InlineData("- - -", """<condition type="NoEnemysLeft"/>""", """<condition type="MainUnitLost"/>""", "playing playing dead")]
    [InlineData("1 1 1", """<condition type="NUnitsOf" templateName="Mothership" number="1"/>""", """<condition type="OtherPlayerWon"/>""", "won won dead")]
    [InlineData("1 2 1 3", """<condition type="NUnitsOf" templateName="Mothership" number="1"/><condition type="OwnTeamMemberWon"/>""",
        """<condition type="OtherTeamMemberWon"/>""", "won won won dead")]
    [InlineData("- - -", """<condition type="NUnitsOf" templateName="Fighter" number="3"/>""", """<condition type="Never"/>""", "playing won playing")]
    public void M2_EachConditionDecidesForEachPlayerAsItsNameSays(string teams, string success, string fail, string statuses)
    {
        using var host = new HostRun();
        string[] team = teams.Split(' ');
        // a second pirate, in slot 4, only when four teams are given
        string lobby = Pirate(3) + (team.Length > 3 ? Pirate(4) : "") + Mission(host, "Goals", success, fail)
            + $"select \"UI Root/ServerLobby/PRow_0/PopupList PlayerTeam\" {team[0]}\n";
        // computer rows are named by slot: team[1] goes to CRow_2, team[2] to CRow_3
        for (int i = 1; i < team.Length; i++) lobby += $"select \"UI Root/ServerLobby/CRow_{i + 1}/PopupList PlayerTeam\" {team[i]}\n";
        // the Easy computer builds a third fighter within 20 s
        string output = Run(host, Hosted(lobby) + (success.Contains("Fighter") ? "wait 20\n" : "wait 3\n") + "show _NetworkMaster\n");
        Assert.Equal(statuses, Statuses(output));
    }

    // a player who reaches the goal in the same check in which he fails has won: the check stops with the win
    [Fact]
    public void M2_AGoalAndAFailureInTheSameCheckAreAWin()
    {
        using var host = new HostRun();
        // the goal and the failure are both met at 2 s, so both fall into the same check
        string output = Run(host, Hosted(Mission(host, "Photo", """<condition type="TimePlayed" time="2"/>""", """<condition type="TimePlayed" time="2"/>"""))
            + "wait 3\nshow \"UI Root/Mission\"\nshow _NetworkMaster\n");
        Assert.Contains("MissionStatusWin \"You have won!\"", output);
        // both players win, the computer too
        Assert.Equal("won won", Statuses(output));
    }

    // goals that hold no condition (only a comment) show no lines and stop nothing
    [Fact]
    public void M2_AMissionWithoutConditionsShowsEmptyGoals()
    {
        using var host = new HostRun();
        string output = Run(host, Hosted(Mission(host, "Sandbox", "<!-- no goal -->", "<!-- no way to lose -->")) + "wait 2\nshow \"UI Root/Mission\"\n");
        // with no conditions the goal lines are empty, and after 2 s everyone is still playing
        Assert.Contains("MissionName \"Sandbox\"\n  MissionDesc \"-\"\n  MissionStatusWin \"\"\n  MissionStatusFail \"\"\n  PlayerStatus \"  [0000FF]C.G.H.P.[-]: playing\"", output);
    }

    [Fact]
    public void M3_MissionObjectsAreCollectedBySnappingDominatedByTheLeadingTeamAndTellTheirState()
    {
        using var host = new HostRun();
        // the outpost stands by Ada's fighters; the probe sees the relay and snaps onto it
        File.WriteAllText(Path.Combine(host.Dir, "data", "Missions", "Relay.xml"), """
            <missions start="collect">
              <objects>
                <object key="b1" templateName="Beacon" position="-200/0/-60" scanRadius="30" visibility="visible" dominationCap="20" shrinkingDomination="true"><name><lang key="uk-en">Outpost</lang></name></object>
                <object key="b2" templateName="Beacon" position="0/0/15" scanRadius="20" visibility="visible"><name><lang key="uk-en">Probe</lang></name></object>
                <object key="b3" templateName="Beacon" position="0/0/0" scanRadius="5" visibility="visible"><name><lang key="uk-en">Relay</lang></name></object>
              </objects>
              <mission id="collect">
                <name><lang key="uk-en">Collect</lang></name>
                <desc><lang key="uk-en">Bring the probe to the relay.</lang></desc>
                <success action="hold"><condition type="CollectObjects" objectKeys="b2" objectTargetKey="b3"/></success>
                <fail action="lose"><condition type="Never"/></fail>
              </mission>
              <mission id="hold">
                <name><lang key="uk-en">Hold</lang></name>
                <desc><lang key="uk-en">Hold the outpost.</lang></desc>
                <success action="win"><condition type="DominateObjects" objectKeys="b1" limit="10"/></success>
                <fail action="lose"><condition type="Never"/></fail>
              </mission>
            </missions>
            """);
        string output = Run(host, Hosted("select \"UI Root/ServerLobby/PopupList Mission\" Collect\n") + """
            wait 1
            show "UI Root/Mission"
            show MissionObjects
            wait 3
            show "UI Root/Mission"
            aim MissionObjects/Beacon(Clone)
            wait 1.5
            show "UI Root/Tooltip"
            wait 3
            show "UI Root/Mission"
            show MissionObjects
            """);
        Assert.Contains("""
            MissionObjects
              Beacon(Clone) [at (-200, 0, -60) of Enviroment]
                ScannerTarget
                RadiusInd(Clone)
              Beacon(Clone) [at (0, 0, 13) of Enviroment]
            """.Replace("\r", ""), output);
        // the probe is not yet at the relay
        Assert.Contains("MissionName \"Collect\"\n  MissionDesc \"Bring the probe to the relay.\"\n  MissionStatusWin \"Bring to Relay:\n Probe: no\"", output);
        // after 3 s of the second stage Ada has between 1 and 9 of the 10 needed
        Assert.Matches(@"MissionName ""Hold""\n.*\n  MissionStatusWin ""Dominate Outpost: [1-9] of 10""", output);
        // Ada's team leads at the outpost; the computer has no unit there
        Assert.Matches(@"Tooltip\n  Label ""Outpost\nDistance: [0-9.]+\nDomination cap: 20\n  Ada: 1[0-4]\n  C\.G\.H\.P\.: 0""", output);
        Assert.Contains("MissionStatusWin \"You have won!\"", output);
        // the probe has snapped onto the relay
        Assert.EndsWith("""
              Beacon(Clone) [at (0, 0, 0) of Enviroment]
                ScannerTarget
                RadiusInd(Clone)
                Beacon(Clone) [at (0, 0, 0) of Enviroment]
                  ScannerTarget
                  RadiusInd(Clone)

            """.Replace("\r", ""), output);
    }

    // the computer's tiers: a scout and two fighters; one fighter is enough for a wave besides the starting ones
    const string WaveTiers = """
        <aiPlayerTiers><aiPlayerTier description="test" duration="600" unitLimit="50" minWaveSize="2"><tierUnits>
          <aiPlayerTierUnit unitTemplateName="Scout" baseCount="1" maxSpawnCount="1"/>
          <aiPlayerTierUnit unitTemplateName="Fighter" baseCount="1" maxSpawnCount="1"/>
          <aiPlayerTierUnit unitTemplateName="Fighter" baseCount="1" maxSpawnCount="1"/>
        </tierUnits></aiPlayerTier></aiPlayerTiers>
        """;

    [Fact]
    public void M4_TheComputerBuildsAScoutAndFightersWhoseWaveAttacksTheEnemyTheScoutSpotted()
    {
        using var host = new HostRun();
        // this run's CompEasy.xml is replaced, giving the Easy computer in slot 2 these tiers
        File.WriteAllText(Path.Combine(host.Dir, "data", "AIPlayerTiers", "CompEasy.xml"), WaveTiers);
        // Ada's fighter waits in sight of the computer's shipyard, out of its guns' reach
        string output = Run(host, Hosted() + """
            set "unit Fighter" Transform position 90,0,40
            wait 25
            show
            wait 25
            show
            wait 20
            show
            """);
        // each piece runs from one show's _NetworkMaster to the next
        string[] shows = output.Split("\n_NetworkMaster").Skip(1).ToArray();
        // only one scout, as its maxSpawnCount is 1
        Assert.Single(Units(shows[0], "Scout", @"C\.G\.H\.P\."));
        // the wave came out to it and shot it
        Assert.Contains(Units(shows[1], "Fighter", @"C\.G\.H\.P\."), u => Regex.IsMatch(u, @"at \(1[0-4][0-9], "));
        Assert.Contains("[tip \"Fighter was destroyed!\"]", shows[2]);
        Assert.DoesNotContain("unit Fighter [Fighter at (90, 0, 40) of Ada]", shows[2]);
    }

    // the computer's tiers: a mining station, a supply ship that has no Mass for its drones, a freighter; a scout
    // after 100 s, when the only tier has ended and stays on with its time still counting
    const string SupplyTiers = """
        <aiPlayerTiers><aiPlayerTier description="test" duration="100" unitLimit="50" minWaveSize="2"><tierUnits>
          <aiPlayerTierUnit unitTemplateName="MiningStation" baseCount="1" maxSpawnCount="1"/>
          <aiPlayerTierUnit unitTemplateName="Supply" baseCount="1" maxSpawnCount="1"/>
          <aiPlayerTierUnit unitTemplateName="Freighter" baseCount="1" maxSpawnCount="1"/>
          <aiPlayerTierUnit unitTemplateName="Scout" baseCount="0" countIncrement="1" intervallTime="100" maxSpawnCount="1"/>
        </tierUnits></aiPlayerTier></aiPlayerTiers>
        """;

    [Fact]
    public void M4_TheComputerBuildsAMiningStationAndItsFreighterCarriesMassToWhereItIsMissing()
    {
        using var host = new HostRun();
        File.WriteAllText(Path.Combine(host.Dir, "data", "AIPlayerTiers", "CompEasy.xml"), SupplyTiers);
        // the asteroids stand still: a freighter does not catch a station that a turning asteroid carries around
        string map = Path.Combine(host.Dir, "data", "Maps", "Tiny.xml");
        // y 5 turns the asteroids; 0 stops them
        File.WriteAllText(map, File.ReadAllText(map).Replace("<animRotation x=\"0\" y=\"5\" z=\"0\"/>", "<animRotation x=\"0\" y=\"0\" z=\"0\"/>"));
        string output = Run(host, Hosted() + """
            wait 160
            show Map
            wait 10
            show
            wait 10
            show
            wait 10
            show
            """);
        // the mothership flew to the nearest asteroid and built the station on it
        Assert.Matches(@"Asteroid_01_2 \[at \(100, 0, -100\) of Enviroment\]\n(      .*\n)*      unit MiningStation \[Mining station at [^\]]* of C\.G\.H\.P\.", output);
        // the supply ship reported no Mass for its drones: a freighter loaded the station's and brought it
        Assert.Contains(Units(output, "Freighter", @"C\.G\.H\.P\."), u => u.Contains(", cargo Mass "));
        Assert.Contains(Units(output, "Supply", @"C\.G\.H\.P\."), u => u.Contains(", cargo Mass "));
        // the scout comes only through countIncrement after 100 s, so its presence shows that the
        // ended tier runs on
        Assert.NotEmpty(Units(output, "Scout", @"C\.G\.H\.P\."));
    }

    [Fact]
    public void M5_ThePiratesUnitsStayAndFightAnIntruder()
    {
        using var host = new HostRun();
        string output = Run(host, Hosted(Pirate(3)) + """
            wait 30
            set "unit Fighter" Transform position 15,0,-180
            wait 15
            show
            set "unit Fighter" GameObject name "unit Fighter1"
            set "unit Fighter" GameObject name "unit Fighter2"
            set "unit Fighter" GameObject name "unit Fighter3"
            set "unit Fighter" Unit actualHealth 1
            set "unit Fighter" Transform position -190,0,-20
            wait 20
            echo --later
            show
            """);
        Assert.Contains("[player C.G.H.P. CompPirate Green team 0 spawn 3 playing]", output);
        string before = output.Substring(0, output.IndexOf("--later"));
        // at 45 s three pirate units still stand at z = -200, where they started
        Assert.Equal(3, Units(before, @"\w+", @"C\.G\.H\.P\.").Count(u => u.Contains(", -200)")));
        Assert.Contains("[tip \"Fighter was destroyed!\"]", output);
        // the pirates' first fighter, shot down at Ada's base, leaves its fighter and freighter on their own
        string later = output.Substring(output.IndexOf("--later"));
        // the first fighter is gone, and the other two are still at z = -200
        Assert.Equal(2, Units(later, @"\w+", @"C\.G\.H\.P\.").Count(u => u.Contains(", -200)")));
    }
}
