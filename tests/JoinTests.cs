using System.Net;
using System.Net.Sockets;

// Job L9 (JOBS.md): a second program joins the game one program hosts, on this machine (127.0.0.1). Both run side
// by side; the test lets each run frames in turn so that their messages flow.
public class JoinTests
{
    const string Lobby = "UI Root/ServerLobby/";
    const int ServerPort = 25000;   // GameSettings.serverPort

    const string Hosting = """
        wait 1
        type "UI Root/StartMenu/InputPlayerName" Ada
        click "UI Root/StartMenu/BtnStartServer"
        frames 3
        """;

    // a mission with an object: the server makes it, each client finds it when it loads the mission
    const string HoldMission = """
        <missions start="hold">
          <objects>
            <object key="b1" templateName="Beacon" position="10/0/20" scanRadius="50" visibility="visible" dominationCap="100" shrinkingDomination="true">
              <name><lang key="uk-en">Beacon</lang></name>
            </object>
          </objects>
          <mission id="hold">
            <name><lang key="uk-en">Hold</lang></name>
            <desc><lang key="uk-en">Hold the beacon.</lang></desc>
            <success action="win"><condition type="NoEnemysLeft"/></success>
            <fail action="lose"><condition type="AllUnitsLost"/></fail>
          </mission>
        </missions>
        """;

    const string Joining = """
        type "UI Root/StartMenu/ServerAddr/InputServerAddr" 127.0.0.1
        click "UI Root/StartMenu/BtnJoinServer"
        frames 3
        """;

    [Fact]
    public void L9_ASecondProgramJoinsChatsIsKickedLeavesAndStartsTheGame()
    {
        using var hostRun = new HostRun();
        using var joinRun = new HostRun();
        // Ada has hosted before: her colour is saved, and the one she keeps must reach the joiner too
        File.WriteAllText(hostRun.Env["UNITY_PLAYERPREFS"], "s\tPlayerColor\tRed\n");
        // both programs need the mission file, since each client loads the mission itself
        foreach (HostRun run in new[] { hostRun, joinRun })
            File.WriteAllText(Path.Combine(run.Dir, "data", "Missions", "Hold.xml"), HoldMission);
        using var ada = Host(hostRun);
        using var bob = new HostProcess(joinRun, "Bob");
        bob.Do("wait 1\ntype \"UI Root/StartMenu/InputPlayerName\" Bob\n" + Joining);

        // this text in the host's log means the port was taken; Host has retried up to five times
        Assert.DoesNotContain("takes no joiners", ada.Log);

        // the joiner's row on both; each knows the other's colour; the versions match, so nobody is sent away
        HostProcess.Await(ada, Lobby + "PRow_1", "LabelPlayerName \"Bob\"\n  LabelPlayerColor \"Blue\"", ada, bob);
        HostProcess.Await(bob, Lobby + "PRow_0", "LabelPlayerName \"Ada\"\n  LabelPlayerColor \"Red\"", ada, bob);
        Assert.Contains("Server is up!\nAda joined.\nBob joined.\"", ada.Show(Lobby + "Chat/LabelChat"));
        Assert.Contains("You joined the server.\nAda joined.\nBob joined.\"", bob.Show(Lobby + "Chat/LabelChat"));
        // players show "lobby" until the game starts and "playing" after
        Assert.Contains("[player Ada human Red team 0 spawn 1 lobby] [player Bob human Blue team 0 spawn 2 lobby]", ada.Show("_NetworkMaster"));

        // the joiner's colour, team, spawn and ready show on the host
        bob.Do($"""
            select "{Lobby}PRow_1/PopupList PlayerColor" Green
            select "{Lobby}PRow_1/PopupList PlayerTeam" 2
            select "{Lobby}PRow_1/PopupList PlayerSpawn" 4
            toggle "{Lobby}PRow_1/CBPlayerReady"
            """);
        HostProcess.Await(ada, Lobby + "PRow_1",
            "LabelPlayerColor \"Green\"\n  LabelPlayerTeam \"2\"\n  LabelPlayerSpawn \"4\"\n  CBPlayerReady [x]", ada, bob);
        Assert.Contains("[player Bob human Green team 2 spawn 4 lobby]", ada.Show("_NetworkMaster"));

        // chat both ways
        bob.Do($"type \"{Lobby}Chat/InputChat\" hi Ada");
        HostProcess.Await(ada, Lobby + "Chat/LabelChat", "-Bob: hi Ada", ada, bob);
        ada.Do($"type \"{Lobby}Chat/InputChat\" hello Bob");
        HostProcess.Await(bob, Lobby + "Chat/LabelChat", "-Bob: hi Ada\n-Ada: hello Bob", ada, bob);

        // a computer in slot 3 takes spawn 2; removed again, its spawn is offered to the joiner again
        ada.Do($"click \"{Lobby}PlayerSlots/PlayerSlot3Type\"\nclick \"{Lobby}PlayerSlots/PlayerSlot3Type\"");
        // worked: spawns 1 to 8 without Ada's 1 and the computer's 2, with Bob's own choice 4
        // first
        HostProcess.Await(bob, Lobby + "PRow_1/PopupList PlayerSpawn", "of 4|3|5|6|7|8]", ada, bob);
        // a third click empties the slot (closed, computer, open), which frees spawn 2
        ada.Do($"click \"{Lobby}PlayerSlots/PlayerSlot3Type\"");
        HostProcess.Await(bob, Lobby + "PRow_1/PopupList PlayerSpawn", "of 4|2|3|5|6|7|8]", ada, bob);

        // the joiner leaves: the start menu for him, his row goes on the host
        bob.Do($"click \"{Lobby}BtnLeaveServer\"");
        HostProcess.Await(ada, Lobby + "Chat/LabelChat", "Bob left.", ada, bob);
        Assert.DoesNotContain("PRow_1", ada.Show(Lobby));
        // the environment player stays after Bob's entry is gone
        Assert.Contains("[player Enviroment enviroment", ada.Show("_NetworkMaster"));
        Assert.DoesNotContain("Bob", ada.Show("_NetworkMaster"));
        Assert.Contains("StartMenu\n", bob.Show("UI Root"));

        // he joins again, and the host kicks him (his slot toggled to closed)
        bob.Do(Joining);
        // row numbers go on counting: Bob's second join is PRow_2, his third PRow_3
        HostProcess.Await(ada, Lobby + "PRow_2", "LabelPlayerName \"Bob\"", ada, bob);
        HostProcess.Await(bob, "_NetworkMaster", "[player Bob human", ada, bob);
        // one click on a slot that holds a joiner closes it and kicks him
        ada.Do($"click \"{Lobby}PlayerSlots/PlayerSlot2Type\"");
        HostProcess.Await(ada, Lobby + "Chat/LabelChat", "Bob was kicked.", ada, bob);
        HostProcess.Await(bob, Lobby + "Chat/LabelChat", "You left the server.", ada, bob);
        Assert.DoesNotContain("PRow_2", ada.Show(Lobby));
        Assert.DoesNotContain("PRow_", bob.Show(Lobby));

        // back to the start menu and in again; both ready, the host starts the game: it loads on both
        bob.Do($"click \"{Lobby}BtnLeaveServer\"\n" + Joining);
        HostProcess.Await(bob, Lobby, "PRow_3", ada, bob);
        // the server is full (slots 4 to 8 closed): a third program is refused and leaves no trace on the joiner
        ada.Do(string.Concat(Enumerable.Range(4, 5).Select(i => $"click \"{Lobby}PlayerSlots/PlayerSlot{i}Type\"\n")));
        using (var carlRun = new HostRun())
        using (var carl = new HostProcess(carlRun, "Carl"))
        {
            carl.Do("wait 1\ntype \"UI Root/StartMenu/InputPlayerName\" Carl\n" + Joining);
            HostProcess.Await(carl, Lobby + "Chat/LabelChat", "The server is full.", ada, bob, carl);
            // all three run ten more frames before Carl's program is disposed, so the refusal is
            // over on every side
            foreach (HostProcess h in new[] { ada, bob, carl }) h.Do("frames 10");
        }
        string rows = bob.Show(Lobby);
        Assert.DoesNotContain("Carl", rows);
        Assert.DoesNotContain("PRow_1", rows);
        Assert.DoesNotContain("PRow_2", rows);
        // his player list holds the players of this session only
        string players = bob.Show("_NetworkMaster");
        // Ada, the environment player and Bob, with nothing left from Bob's earlier joins or from
        // Carl
        Assert.Contains("[player Ada human Red team 0 spawn 1 lobby] [player Enviroment enviroment blue team 0 spawn -1 lobby] [player Bob human Blue", players);
        Assert.Equal(3, players.Split("[player").Length - 1);
        HostProcess.Await(ada, Lobby + "PRow_3", "LabelPlayerName \"Bob\"", ada, bob);
        bob.Do($"frames 1\ntoggle \"{Lobby}PRow_3/CBPlayerReady\"");
        HostProcess.Await(ada, Lobby + "PRow_3/CBPlayerReady", "[x]", ada, bob);
        // Ada readies last; the start button is checked one frame later
        ada.Do($"select \"{Lobby}PopupList Mission\" Hold\ntoggle \"{Lobby}PRow_0/CBPlayerReady\"\nframes 1");
        Assert.DoesNotContain("[disabled]", ada.Show(Lobby + "BtnStartGame"));
        ada.Do($"click \"{Lobby}BtnStartGame\"\nframes 3");
        foreach (HostProcess h in new[] { ada, bob })
        {
            // an empty path shows the whole screen; "\nCamRig" appears once the game scene is up
            string screen = HostProcess.Await(h, "", "\nCamRig", ada, bob);
            Assert.DoesNotContain("ServerLobby", screen);
            Assert.DoesNotContain("StartMenu", screen);
        }
        // both report ready: the server places the players, each its start units at its spawn point, and each sees
        // the other's; the mission and its beacon on both
        foreach (HostProcess h in new[] { ada, bob })
        {
            // Bob is placed at spawn 2 and Ada at spawn 1, and each side sees both
            string units = HostProcess.Await(h, "", "unit Mothership [Mothership at (200, 0, 0) of Bob", ada, bob);
            Assert.Contains("unit Mothership [Mothership at (-200, 0, 0) of Ada", units);
            Assert.Contains("unit Fighter [Fighter at (200, 0, 45) of Bob", units);
            Assert.Contains("unit Fighter [Fighter at (-200, 0, -45) of Ada", units);
            HostProcess.Await(h, "_NetworkMaster", "[player Bob human Blue team 0 spawn 2 playing]", ada, bob);
            Assert.Contains("[player Ada human Red team 0 spawn 1 playing]", h.Show("_NetworkMaster"));
            HostProcess.Await(h, "UI Root/Mission", "MissionName \"Hold\"\n  MissionDesc \"Hold the beacon.\"", ada, bob);
            Assert.Contains("Beacon(Clone) [at (10, 0, 20) of Enviroment]", h.Show("MissionObjects"));
        }
        Assert.DoesNotContain("rror", ada.Log);
        Assert.DoesNotContain("rror", bob.Log);
    }

    // Ada hosts; the server's port is fixed (GameSettings), so while another program holds it, wait and try again
    static HostProcess Host(HostRun run)
    {
        // after five tries the program is returned anyway, so the test fails on the "takes no
        // joiners" assertion instead of looping
        for (int attempt = 1; ; attempt++)
        {
            WaitForFreePort();
            var ada = new HostProcess(run, "Ada");
            ada.Do(Hosting);
            if (!ada.Log.Contains("takes no joiners") || attempt == 5) return ada;
            ada.Dispose();
        }
    }

    static void WaitForFreePort()
    {
        // after 60 s the exception filter is false, so the SocketException leaves the method and
        // fails the test
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, ServerPort);
            try
            {
                // Start and Stop only probe the port: Start throws SocketException while another
                // program holds it
                listener.Start();
                listener.Stop();
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
        }
    }
}
