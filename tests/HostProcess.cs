using System.Diagnostics;
using System.Text;

// A host kept running, with its standard input open, so that a test can drive it step by step (and drive two of
// them in turn: each one's frames advance only on its `frames`/`wait` commands). Do sends commands followed by
// `echo` of a marker and returns what the host printed up to the marker. The PlayerPrefs file, data folder and
// version server come from the HostRun given.
public sealed class HostProcess : IDisposable
{
    public readonly string Name;
    readonly Process process;
    readonly StringBuilder log = new();
    readonly object sync = new();
    /// <summary>
    /// Do only looks for its marker after this index, so older output is never returned twice.
    /// </summary>
    int read;       // the log up to here was returned by Do
    /// <summary>
    /// A counter that makes each marker unique within this host. The Name in it keeps two hosts'
    /// markers apart.
    /// </summary>
    int marks;

    public HostProcess(HostRun run, string name)
    {
        Name = name;
        var psi = new ProcessStartInfo("dotnet", "\"" + HostRun.Built("host", "Host") + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var e in run.Env) psi.Environment[e.Key] = e.Value;
        process = Process.Start(psi)!;
        process.OutputDataReceived += (_, e) => Add(e.Data);
        process.ErrorDataReceived += (_, e) => Add(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    // everything the host printed so far (standard output and error), without the markers
    public string Log
    {
        get
        {
            string[] lines;
            lock (sync)
                lines = log.ToString().Split('\n');
            // the log ends with a line break: the last piece is empty
            return string.Concat(lines.Take(lines.Length - 1).Where(l => !l.StartsWith("~~ ")).Select(l => l + "\n"));
        }
    }

    void Add(string line)
    {
        // A null line marks the end of the stream.
        if (line == null) return;
        lock (sync)
        {
            log.Append(line).Append('\n');
            // PulseAll wakes a Do waiting for its marker.
            Monitor.PulseAll(sync);
        }
    }

    // sends the commands (one a line) and waits until the host has run them; returns what it printed meanwhile
    // (a look, as Await's, leaves no trace in the log)
    public string Do(string commands, int timeoutMs = 30000, bool look = false)
    {
        string marker = "~~ " + Name + " " + (++marks) + " ~~";
        // Trailing line breaks are cut so no empty command runs before the echo.
        process.StandardInput.Write(commands.Replace("\r", "").TrimEnd('\n') + "\necho " + marker + "\n");
        process.StandardInput.Flush();
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        lock (sync)
        {
            int at;
            // The marker counts only as a whole line, so text that merely contains it does not
            // count.
            while ((at = log.ToString().IndexOf(marker + "\n", read, StringComparison.Ordinal)) < 0)
            {
                TimeSpan left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || process.HasExited)
                    throw new TimeoutException(Name + " did not run: " + commands + "\n" + log.ToString().Substring(read));
                // Waking at least every 200 ms rechecks the deadline and whether the host exited,
                // even when no output arrives.
                Monitor.Wait(sync, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
            }
            string output = log.ToString(read, at - read);
            // A look takes its output and marker line out of the log. Neither read nor later Log
            // calls see it.
            if (look) log.Remove(read, at + marker.Length + 1 - read);
            else read = at + marker.Length + 1;
            return output;
        }
    }

    public string Show(string path, bool look = false) => Do(path == "" ? "show" : "show \"" + path + "\"", look: look);

    // lets all hosts run frames in turn until the looker's `show PATH` contains the text; returns that show
    public static string Await(HostProcess looker, string path, string text, params HostProcess[] all)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // The logs as they were before waiting are kept for the timeout message.
        string[] before = all.Select(h => h.Log).ToArray();
        string shown;
        while (!(shown = looker.Show(path, true)).Contains(text))
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException(looker.Name + " never showed \"" + text + "\" at " + path + ":\n" + shown
                    + string.Concat(all.Select((h, i) => "\n---- " + h.Name + "'s log before:\n" + Tail(before[i]))));
            // Every host advances by 5 frames, since each one's frames move only on its own
            // commands.
            foreach (HostProcess h in all) h.Do("frames 5");
        }
        return shown;
    }

    static string Tail(string s) => s.Length > 6000 ? s.Substring(s.Length - 6000) : s;

    public void Dispose()
    {
        // Writing to a host that has already exited throws. That is ignored, so Dispose still
        // releases the process.
        try
        {
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Close();
            if (!process.WaitForExit(10000)) process.Kill(true);
        }
        catch (Exception) { }
        process.Dispose();
    }
}
