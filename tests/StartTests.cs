/// <summary>
/// Starts the host with no version server set and, after three seconds, checks that the no-server
/// message is followed by the start menu, its start button and the default player name.
/// </summary>
public class StartTests
{
    [Fact]
    public void WithoutVersionServerTheStartMenuShows()
    {
        using var host = new HostRun();
        string output = host.Run("wait 3\nshow\n");
        Assert.Contains("No server reachable", output);
        string screen = output.Substring(output.IndexOf("No server reachable"));
        Assert.Contains("StartMenu", screen);
        Assert.Contains("BtnStartServer", screen);
        Assert.Contains("InputPlayerName [input \"PlayerName\"]", screen);
    }
}
