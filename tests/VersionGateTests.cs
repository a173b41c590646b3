// The version gate at the start (LoginServerHandler, WWWFetch) against the version server stand-in.
public class VersionGateTests
{
    /// <summary>
    /// Both entries are Release entries. The one with the highest versionNum, 2, is named 0.2,
    /// which is the version the warning must report and the file the download must open.
    /// </summary>
    const string Newer = "<versions><version name=\"0.1\" versionNum=\"1\" type=\"Release\" sourceLink=\"AF_0.1.zip\"/>"
        + "<version name=\"0.2\" versionNum=\"2\" type=\"Release\" sourceLink=\"AF_0.2.zip\"/></versions>";

    static string Run(VersionServerRun server, string commands)
    {
        using var host = new HostRun();
        host.Env["AF_VERSION_SERVER"] = server.Url;
        return host.Run(commands);
    }

    [Fact]
    public void SameVersionShowsTheStartMenu()
    {
        using var server = new VersionServerRun();
        string screen = Run(server, "wait 2\nshow \"UI Root\"\n");
        Assert.Contains("BtnStartServer", screen);
        Assert.DoesNotContain("VersionWarning", screen);
        Assert.DoesNotContain("No server reachable", screen);
    }

    [Fact]
    public void NewerVersionWarnsThenConfirmShowsTheStartMenu()
    {
        using var server = new VersionServerRun(Newer);
        string output = Run(server, "wait 2\nshow \"UI Root\"\nclick \"UI Root/VersionWarning\"\nshow \"UI Root\"\n");
        // Splitting on "UI Root\n" leaves screens[0] as the text before the first dump. screens[1]
        // is the warning screen, and screens[2] is the screen after the click.
        string[] screens = output.Split("UI Root\n");
        Assert.Contains("LabelMsg \"A newer version (0.2) is available.", screens[1]);
        Assert.DoesNotContain("StartMenu", screens[1]);
        Assert.Contains("StartMenu", screens[2]);
        Assert.DoesNotContain("VersionWarning", screens[2]);
    }

    [Fact]
    public void DownloadOpensTheSourceAndEnds()
    {
        using var server = new VersionServerRun(Newer);
        string output = Run(server, "wait 2\nclick \"UI Root/VersionWarning/BtnDownload\"\nshow\n");
        // The download link is the server URL followed by "Sources/" and the sourceLink of the
        // newest entry.
        Assert.Contains("OpenURL " + server.Url + "Sources/AF_0.2.zip", output);
        Assert.DoesNotContain("UI Root", output);
    }

    [Theory]
    [InlineData("<versions><version name=\"0.5\" versionNum=\"5\" type=\"Test\" sourceLink=\"t.zip\"/></versions>", 0)]
    [InlineData(null, 5000)]
    public void NoSuchVersionOrTimeoutShowsTheStartMenu(string versions, int delayMs)
    {
        using var server = new VersionServerRun(versions, delayMs);
        string screen = Run(server, "wait 3\nshow \"UI Root\"\n");
        Assert.Contains("BtnStartServer", screen);
        Assert.DoesNotContain("VersionWarning", screen);
        // Only the delayed case has to show the timeout message.
        if (delayMs > 0) Assert.Contains("Server timeout", screen);
    }
}
