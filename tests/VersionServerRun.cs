using System.Diagnostics;

// Starts the version server stand-in on a free port of this machine, with its own versions file if given.
public sealed class VersionServerRun : IDisposable
{
    readonly Process process;
    readonly string file;
    public readonly string Url;

    public VersionServerRun(string versionsXml = null, int delayMs = 0)
    {
        string args = "\"" + HostRun.Built("stubs/VersionServer", "VersionServer") + "\" 0";
        if (versionsXml != null)
        {
            file = Path.Combine(Path.GetTempPath(), "af-versions-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, versionsXml);
            args += " \"" + file + "\"";
        }
        if (delayMs > 0) args += " --delay-ms " + delayMs;
        process = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true, UseShellExecute = false })!;
        string line = process.StandardOutput.ReadLine() ?? throw new Exception("version server did not start");
        Url = line.Substring(line.IndexOf("http"));
        // The remaining output is drained in the background so the child does not stall on a full
        // pipe.
        process.StandardOutput.ReadToEndAsync();
    }

    public void Dispose()
    {
        // Kill throws InvalidOperationException if the process has already exited, which is
        // ignored here.
        try { process.Kill(true); } catch (InvalidOperationException) { }
        process.Dispose();
        if (file != null) File.Delete(file);
    }
}
