/*
 * Starts the Host build for the configuration these tests run under as a child dotnet process and
 * drives it through standard input. Its stdout and stderr lines go into one list under a lock, fed
 * by asynchronous read events. WaitFor polls that list, and LastPage and PageAfter cut out blocks
 * framed by "--- page ---" and "--- end ---" lines. Callers take LineCount before Send and pass it
 * to WaitFor, so only output printed after their command is matched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace BELSATEC.Tests
{
    /// <summary>
    /// Runs the host (stubs/Host) as its own process against a start address, with its own
    /// isolated store, feeds it commands and collects what it prints.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// The output event handlers run on other threads, so every read and write of this list
        /// takes its lock.
        /// </summary>
        readonly List<string> _lines = new List<string>();

        public HostSession(string startAddress, string store = null, bool outOfBrowser = false)
        {
            // Without a store, a fresh temporary directory gives each session empty saved data;
            // passing an earlier session's Store reuses what it saved.
            Store = store ?? Directory.CreateTempSubdirectory("belsatec-store").FullName;
            string root = RepositoryRoot();
            // A test build under a Release directory runs the Release host; any other path picks
            // Debug.
            string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add(Path.Combine(root, "stubs", "Host", "bin", configuration, "net10.0", "Host.dll"));
            if (outOfBrowser)
                info.ArgumentList.Add("--out-of-browser");
            info.ArgumentList.Add(startAddress);
            // Pointing XDG_DATA_HOME at Store keeps the host's saved files inside this session's
            // directory.
            info.Environment["XDG_DATA_HOME"] = Store;
            _process = Process.Start(info);
            // Error lines get a prefix so they stay distinguishable in the merged list and in
            // timeout messages.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add("stderr: " + e.Data); };
            // Both handlers are attached before reading begins, so no early line is raised without
            // a handler.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Store { get; private set; }

        public static string RepositoryRoot()
        {
            string dir = AppContext.BaseDirectory;
            // Climbs one parent at a time from the test binaries' directory to the directory
            // holding the solution file.
            while (!File.Exists(Path.Combine(dir, "BELSATEC.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public string Output
        {
            get { lock (_lines) return string.Join("\n", _lines); }
        }

        public void Send(string command)
        {
            _process.StandardInput.WriteLine(command);
            // Flushing hands the command to the host at once instead of leaving it in the writer's
            // buffer.
            _process.StandardInput.Flush();
        }

        /// <summary>Waits until a line printed after the first <paramref name="from"/> lines contains the text.</summary>
        public int WaitFor(string text, int from = 0, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                // The returned i + 1 is the number of lines through the match, so a match at index
                // 4 gives 5, ready to pass as the next from.
                lock (_lines)
                    for (int i = from; i < _lines.Count; i++)
                        // A line of a page counts once its page is printed whole.
                        if (_lines[i].Contains(text) && (_lines.FindLastIndex(i, l => l == "--- page ---") <= _lines.FindLastIndex(i, l => l == "--- end ---") || _lines.FindIndex(i, l => l == "--- end ---") > 0))
                            return i + 1;
                // Stops polling before the deadline once the host has exited, so the exception
                // below reports its whole output.
                if (_process.HasExited && _process.WaitForExit(100))
                    break;
                Thread.Sleep(50);
            }
            throw new TimeoutException("'" + text + "' was not printed. Output:\n" + Output);
        }

        public int LineCount
        {
            get { lock (_lines) return _lines.Count; }
        }

        /// <summary>The last printed page, from its "--- page ---" line to its "--- end ---" line.</summary>
        public string LastPage
        {
            get
            {
                lock (_lines)
                {
                    // The last complete page: a page still being printed is not read.
                    int end = _lines.FindLastIndex(l => l == "--- end ---");
                    // With no page line before that end, PageFrom gets -1 and returns an empty
                    // string.
                    return end < 0 ? string.Empty : PageFrom(_lines.FindLastIndex(end, l => l == "--- page ---"));
                }
            }
        }

        /// <summary>The first page printed after the first <paramref name="from"/> lines.</summary>
        public string PageAfter(int from)
        {
            lock (_lines)
                return PageFrom(_lines.FindIndex(from, l => l == "--- page ---"));
        }

        string PageFrom(int start)
        {
            // FindIndex rejects a negative start, so -1 is raised to 0 here, and the check below
            // still returns empty for it.
            int end = _lines.FindIndex(Math.Max(start, 0), l => l == "--- end ---");
            // Both marker lines are kept: start through end is end - start + 1 lines.
            return start < 0 || end < 0 ? string.Empty : string.Join("\n", _lines.Skip(start).Take(end - start + 1));
        }

        public bool HasExited(int milliseconds)
        {
            // True if the host exits within the given milliseconds, false if it is still running
            // after them.
            return _process.WaitForExit(milliseconds);
        }

        public void Dispose()
        {
            // Kill(true) also ends any processes the host started.
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
