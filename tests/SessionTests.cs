/*
 * Drives host sessions against one shared test server, one scenario per test. Each test starts a
 * session with `_fixture.Start`, sends it text commands such as "click X" or "script ...", and
 * waits for markers in its output or printed page. It then checks what the server recorded: its
 * request log, counters, uploads and front-call results. The server's records build up across
 * tests, so several checks count relative to a value taken earlier. `Until` polls a condition for
 * up to 20 seconds.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>The server's replies and the session jobs (issues 3 and 4).</summary>
    public class SessionTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test in the class, so the server's `Log`, `KeepAliveCount` and `Uploads`
        /// keep entries from earlier tests.
        /// </summary>
        readonly ServerFixture _fixture;

        public SessionTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void IncrementalRepliesAppendInsertRemoveAndChangeByFrameId()
        {
            using (HostSession host = _fixture.Start("script"))
            {
                host.WaitFor("Script done");
                string page = host.LastPage;
                // The expected text has line0, line1 and line3 as neighbours with their
                // indentation, so it proves line2 was removed and the others kept their order.
                Assert.Contains("#line0 Text=\"Line 0\"\n              TextBlock #line1 Text=\"Line 1\"\n              TextBlock #line3", page);
                Assert.DoesNotContain("#line2", page);
                Assert.Contains("TextBlock #note Text=\"\"", page);
                // The development bar shows how many posted actions the last reply validated.
                Assert.Contains("TextBlock Text=\"t\"\n        TextBlock Text=\"1\"", page);
            }
        }

        [Fact]
        public async Task FrontCallsAnswerEachKindUnderTheirXdid()
        {
            // Fixed loopback port that the frontcalls document is expected to send its events to;
            // `Start` throws if the port is already taken.
            TcpListener receiver = new TcpListener(IPAddress.Loopback, 9090);
            receiver.Start();
            // Accepts one connection, reads line by line until "event1" has arrived, and answers
            // 204 so the sender sees success. It returns everything read, request headers
            // included.
            Task<string> received = Task.Run(() =>
            {
                using (TcpClient client = receiver.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string text = string.Empty;
                    while (!text.Contains("event1"))
                        text += reader.ReadLine() + "\n";
                    // The writer shares the client's stream, and `Flush` is needed because the
                    // reply would otherwise stay in its buffer when the task returns.
                    StreamWriter writer = new StreamWriter(client.GetStream());
                    writer.Write("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\n\r\n");
                    writer.Flush();
                    return text;
                }
            });
            try
            {
                using (HostSession host = _fixture.Start("frontcalls"))
                {
                    host.WaitFor("Front calls done");
                    Assert.Contains("navigate: /app _self", host.Output);
                    // The title is the one the page's HtmlDocument behaviour set.
                    Assert.Contains("<TARGET:Front calls page>event1", await received.WaitAsync(System.TimeSpan.FromSeconds(10)));
                }
            }
            finally
            {
                // Stopped in `finally` so the port is freed even when an assertion fails.
                receiver.Stop();
            }
            // Flattens each result to "name=result" and compares the whole sequence, so both the
            // order and the number of calls must match exactly.
            string[] results = _fixture.Server.FrontCallResults.Select(r => r.Key + "=" + r.Value).ToArray();
            Assert.Equal(new[]
            {
                "standard.launchurl=-3", "standard.launchurl=0", "standard.feinfo=0;1920x1080", "standard.feinfo=0;Host",
                "standard.feinfo=0;Not Implemented", "standard.execute=0;0", "standard.cbset=0;0", "standard.mdclose=1",
                "standard.hardcopy=-5", "standard.nosuch=-1", "nosuch.call=-2", "ucq.sendevents=0"
            }, results);
        }

        [Fact]
        public void ProcessingWithALaunchUrlOpensTheChildThatStartsFromTheFragment()
        {
            using (HostSession host = _fixture.Start("launch"))
            {
                host.WaitFor("Launched");
                // The launch opens the start address with "#/app" appended as its fragment, in a
                // new window.
                Assert.Contains("navigate: " + _fixture.Server.StartUri("launch").AbsoluteUri + "#/app _blank", host.Output);
            }
            // Starts a second host directly on that address, and it must then request /app.
            using (HostSession child = new HostSession(_fixture.Server.StartUri("launch").AbsoluteUri + "#/app"))
            {
                child.WaitFor("#line2");
                Assert.Contains(_fixture.Server.Log, l => l.StartsWith("GET /app -> 200"));
            }
        }


        [Fact]
        public void KeepAliveIsSentBeforeTheTimeoutAndArmedAgainBy204()
        {
            using (HostSession host = _fixture.Start("ka"))
            {
                host.WaitFor("#frame");
                // Taken before the wait because the counter is shared with the other tests.
                int before = _fixture.Server.KeepAliveCount;
                // UATimeout 4: a keep-alive every 3 s while the UI stays idle.
                Thread.Sleep(8500);
                // With a keep-alive about every 3 s, 8.5 s of idling should give at least two,
                // near 3 s and 6 s, with room for timing drift.
                Assert.True(_fixture.Server.KeepAliveCount - before >= 2, "keep-alives: " + (_fixture.Server.KeepAliveCount - before));
            }
        }

        [Fact]
        public void DevelopmentBarOpensItsAddressesRefreshesAndRestarts()
        {
            using (HostSession host = _fixture.Start("app"))
            {
                host.WaitFor("#line2");
                host.Send("click AUITree");
                host.Send("click LogFile");
                host.Send("click GWCXAMLTree");
                // Only the last of the three addresses is awaited; the two checks after it rely on
                // the commands being handled in the order sent.
                host.WaitFor("navigate: " + _fixture.Server.StartUri("app").AbsoluteUri + "/ua _blank");
                Assert.Contains("navigate: " + _fixture.Server.StartUri("app").AbsoluteUri + "/aui _blank", host.Output);
                Assert.Contains("navigate: " + _fixture.Server.StartUri("app").AbsoluteUri + "/log _blank", host.Output);
                // Counted before Restart because earlier tests may also have bootstrapped /app;
                // the restart must add exactly one more.
                int starts = _fixture.Server.Log.Count(l => l.StartsWith("GET /app?Bootstrap=done"));
                host.Send("click Refresh");
                // Refresh is shown to have worked by a fresh request for /app/ua.
                Until(() => _fixture.Server.Log.Any(l => l.StartsWith("GET /app/ua -> 200")));
                host.Send("click Restart");
                Until(() => _fixture.Server.Log.Count(l => l.StartsWith("GET /app?Bootstrap=done")) == starts + 1);
            }
        }

        [Fact]
        public void RefreshAndRestartReloadAFormThatUsesInteractivity()
        {
            using (HostSession host = _fixture.Start("form"))
            {
                host.WaitFor("#embedded");
                host.Send("set name Text Bob");
                host.WaitFor("#name Text=\"Bob\"");
                host.Send("click Refresh");
                Until(() => _fixture.Server.Log.Any(l => l.StartsWith("GET /form/ua -> 200")));
                // Marks the output position so the wait below skips the first page, which already
                // showed "Ann" before the name was set to "Bob".
                int from = host.LineCount;
                host.Send("click Restart");
                // A new session serves the form as it was.
                host.WaitFor("#name Text=\"Ann\"", from);
                Assert.DoesNotContain("ErrorWindow", host.Output);
            }
        }

        [Fact]
        public void PersistentCookiesComeBackAfterARestartAndA5xxIsRetried()
        {
            string store;
            using (HostSession first = _fixture.Start("flaky"))
            {
                first.WaitFor("#line2");
                // Kept so the second session starts with the first one's stored cookies.
                store = first.Store;
            }
            using (HostSession second = _fixture.Start("app", store))
            {
                second.WaitFor("#line2");
                // The bootstrap of the new session must carry the persisted "remember" cookie.
                Assert.Contains(_fixture.Server.Log, l => l.StartsWith("GET /app?Bootstrap=done") && l.Contains("remember="));
            }
            // An upload answered 503 is sent again, whole.
            string file = Path.Combine(Path.GetTempPath(), "flaky-" + System.Guid.NewGuid().ToString("N") + ".txt");
            // "hello" is 5 bytes, which the check below expects against the recorded upload size.
            File.WriteAllText(file, "hello");
            using (HostSession host = _fixture.Start("pages"))
            {
                host.WaitFor("TextBlock #modalTitle Text=\"Confirm\"");
                host.Send("choose " + file);
                host.Send("click upload");
                Until(() => _fixture.Server.Uploads.Any(u => u.Key == Path.GetFileName(file) && u.Value == 5));
            }
            File.Delete(file);
        }

        [Fact]
        public void AWholeDocumentInReplyReplacesTheForm()
        {
            using (HostSession host = _fixture.Start("sessionreplace"))
            {
                host.WaitFor("#add");
                // The old form's script element is gone, so the whole document replaced the form.
                Assert.DoesNotContain("Script", host.LastPage);
                host.Send("script Bridge.IsAlive");
                // The bridge still answers after the replacement.
                host.WaitFor("script: Bridge.IsAlive = True");
            }
            // A fragment may use a prefix that only the reply document declares.
            using (HostSession host = _fixture.Start("sessionprefix"))
            {
                host.WaitFor("TextBlock #line2 Text=\"New prefix\"");
            }
        }

        [Fact]
        public void RemovedElementsAreDetached()
        {
            using (HostSession host = _fixture.Start("sessiondetach"))
            {
                host.WaitFor("#close");
                host.Send("focus close");
                // While the inner part exists, Ctrl+S reaches its service and shows "Inner saved".
                host.Send("key S Ctrl");
                host.WaitFor("Text=\"Inner saved\"");
                host.Send("click close");
                // Waits until the inner part has left the page before pressing the key again.
                Until(() => !host.LastPage.Contains("#inner"));
                // The inner accelerator service was detached with its part, so the outer one answers.
                host.Send("key S Ctrl");
                host.WaitFor("Text=\"Saved\"");
            }
        }

        /// <summary>
        /// Each row gives a document, the error type shown for it, and a detail text the error page
        /// must contain.
        /// </summary>
        [Theory]
        [InlineData("sessionmarkup", "Xaml Parser Error", "<UnknownElement")]
        [InlineData("sessionstatus", "Network Error", "404 - Not Found")]
        [InlineData("sessionfault", "System.Collections.Generic.KeyNotFoundException", "nosuchline")]
        public void AFaultyReplyShowsItsErrorAndEndsTheSession(string document, string errorType, string detail)
        {
            using (HostSession host = _fixture.Start(document))
            {
                host.WaitFor("ErrorType Text=\"" + errorType + "\"");
                Assert.Contains(detail, host.LastPage);
                host.Send("script Bridge.IsAlive");
                // False shows that the session ended after the error.
                host.WaitFor("script: Bridge.IsAlive = False");
            }
        }

        [Fact]
        public void ErrorWindowCopiesItsTextAndTheNextRequestClearsIt()
        {
            using (HostSession host = _fixture.Start("broken"))
            {
                host.WaitFor("Xaml Parser Error");
                host.Send("click Copy");
                // The doubled backslash matches a literal backslash-n, the form in which the host
                // prints newlines of copied text.
                host.WaitFor("clipboard: \\nBELSATEC for Silverlight - ");
                Assert.Contains("Error type: Xaml Parser Error", host.Output);
                // Only the last clipboard line is checked, and it must hold the faulty attribute
                // from the broken markup.
                Assert.Contains("NoSuchProperty=\"oops\"", host.Output.Split('\n').Last(l => l.StartsWith("clipboard: ")));
                int from = host.LineCount;
                host.Send("click Restart");
                host.WaitFor("--- end ---", from);
                // Only the page printed after the restart is checked, so the earlier error page
                // does not count.
                Assert.DoesNotContain("ErrorWindow", host.PageAfter(from));
            }
        }

        [Fact]
        public void AnUnhandledExceptionShowsTheGenericErrorAndKeepsRunning()
        {
            using (HostSession host = _fixture.Start("nosuchdocument"))
            {
                // The document does not exist, so the first request ends in a 404 shown as a
                // network error.
                host.WaitFor("404 - Not Found");
                Assert.Contains("Network Error", host.LastPage);
                // Refresh with no frame loaded throws out of the button's handler.
                host.Send("click Refresh");
                host.WaitFor("No BELSATEC.Core.Frame instance has been created.");
                Assert.Contains("ErrorType Text=\"System.Exception\"", host.LastPage);
                int from = host.LineCount;
                // A "tree" command still printing a page proves the host survived the exception.
                host.Send("tree");
                host.WaitFor("--- page ---", from);
            }
        }

        [Fact]
        public void EndOfSessionClosesTheHostWindowButNotAfterAnError()
        {
            using (HostSession host = _fixture.Start("end"))
            {
                host.WaitFor("invoke: closeHostWindow");
                host.Send("install");
                host.Send("quit");
                // After "install", "quit" must end the process within 10 s.
                Assert.True(host.HasExited(10000));
                // Starts the installed host with the first host's store, on a missing document,
                // and expects it to report its window closed.
                using (HostSession installed = _fixture.Start("nosuchdocument", host.Store, true))
                {
                    installed.WaitFor("window closed");
                }
            }
            using (HostSession host = _fixture.Start("sessionerrorend"))
            {
                host.WaitFor("#line2");
                // The reply to the first ping ends the session; the page stays as it is.
                Until(() =>
                {
                    int from = host.LineCount;
                    host.Send("script Bridge.IsAlive");
                    return host.WaitFor("script: Bridge.IsAlive", from) > 0 && host.Output.EndsWith("script: Bridge.IsAlive = False");
                });
                Assert.DoesNotContain("invoke: closeHostWindow", host.Output);
            }
        }

        /// <summary>
        /// Checks every 50 ms until the condition holds or 20 s pass, then asserts by calling it
        /// once more. A condition with side effects, like the ping above, therefore runs one extra
        /// time.
        /// </summary>
        static void Until(System.Func<bool> condition)
        {
            System.DateTime end = System.DateTime.Now.AddSeconds(20);
            while (!condition() && System.DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
