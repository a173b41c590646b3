using System.Diagnostics;

// Runs the game's host as the player does: commands on standard input, the screen and log on standard output.
// Each run gets its own PlayerPrefs file and its own copy of data/, so runs don't see each other.
public sealed class HostRun : IDisposable
{
    public static readonly string Root = FindRoot();
    /// <summary>
    /// A new Guid per instance, so parallel runs get separate folders.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "af-test-" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> Env = new();

    public HostRun()
    {
        Directory.CreateDirectory(Dir);
        CopyDir(Path.Combine(Root, "data"), Path.Combine(Dir, "data"));
        Env["UNITY_PLAYERPREFS"] = Path.Combine(Dir, "playerprefs.txt");
        Env["UNITY_DATAPATH"] = Path.Combine(Dir, "data");
        // Version checks get nowhere, so no outside server is needed.
        Env["AF_VERSION_SERVER"] = "http://127.0.0.1:9/";   // nothing listens there
    }

    // the commands with which Ada hosts a game on the map Tiny against an Easy computer (slot 2), with the given extra
    // lobby commands; the mouse rests in the middle of the screen, where the camera looks at her mothership
    public static string Hosted(string lobby = "") => $"""
        mouse 512 384
        wait 3
        type "UI Root/StartMenu/InputPlayerName" Ada
        click "UI Root/StartMenu/BtnStartServer"
        frames 3
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
        click "UI Root/ServerLobby/PlayerSlots/PlayerSlot2Type"
        select "UI Root/ServerLobby/CRow_2/PopupList Difficulty" Easy
        {lobby}
        click "UI Root/ServerLobby/PRow_0/CBPlayerReady"
        click "UI Root/ServerLobby/BtnStartGame"
        frames 2

        """;

    // the saved PlayerPrefs, one "type<TAB>key<TAB>value" line each
    public string Prefs => File.ReadAllText(Env["UNITY_PLAYERPREFS"]);

    public string Run(string commands, int timeoutMs = 60000)
    {
        // The dll path is quoted so a root path with spaces stays one argument.
        var psi = new ProcessStartInfo("dotnet", Quote(Built("host", "Host")))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var e in Env) psi.Environment[e.Key] = e.Value;
        using var p = Process.Start(psi)!;
        // Reading both streams starts before input is written. Otherwise a full output pipe could
        // block the host and the wait.
        var stdout = p.StandardOutput.ReadToEndAsync();
        var stderr = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(commands.Replace("\r", ""));
        // Closing input lets the host see the end of its commands.
        p.StandardInput.Close();
        if (!p.WaitForExit(timeoutMs)) { p.Kill(true); throw new TimeoutException("host did not end:\n" + stdout.Result); }
        // Standard output comes first and error after it; their lines are not interleaved.
        return stdout.Result + stderr.Result;
    }

    // the path of a built project's dll, in the configuration the tests were built in
    public static string Built(string project, string assembly)
    {
        // The configuration is guessed from the test's own folder: any path containing "Release"
        // counts as Release.
        string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
        return Path.Combine(Root, project, "bin", config, "net10.0", assembly + ".dll");
    }

    static string Quote(string s) => "\"" + s + "\"";

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (d != null && !File.Exists(Path.Combine(d.FullName, "AlienFrontier.slnx"))) d = d.Parent;
        return d!.FullName;
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var sub in Directory.GetDirectories(from)) CopyDir(sub, Path.Combine(to, Path.GetFileName(sub)));
    }

    public void Dispose()
    {
        // An IOException, such as a file still in use, leaves the folder in place rather than
        // failing the test.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
