/*
 * Runs a client host against a shared server and checks the browser start, posts from the form, a
 * document that fails to parse, and the out-of-browser start with and without an installed
 * address. Each test opens a HostSession through the fixture, sends text commands, waits for lines
 * in its output, and then checks the printed page or the server's request log. xUnit builds one
 * fixture for the whole class, so every test here shares the same server and log.
 */
using System.Linq;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>Start in the browser, start errors and the out-of-browser start (issue 2).</summary>
    public class StartTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture _fixture;

        public StartTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartInBrowserShowsTheServedFormAndEnablesTheBar()
        {
            using (HostSession host = _fixture.Start("app"))
            {
                host.WaitFor("#line2");
                string page = host.LastPage;
                Assert.Contains("Frame #frame", page);
                Assert.Contains("TextBlock #title Text=\"BELSATEC stand-in form\"", page);
                Assert.Contains("Button #add Content=\"Add\"", page);
                // Page.cs enables the development bar from AppData once the UI is interactive.
                Assert.Contains("Button name=Restart Content=\"Restart\"\n", page + "\n");
                Assert.Contains("Button name=Refresh Content=\"Refresh\"\n", page + "\n");
                Assert.Contains(_fixture.Server.Log, l => l.StartsWith("GET /app?Bootstrap=done"));
            }
        }

        [Fact]
        public void StartFormPostsItsButtonsAndTheServerAddsRemovesAndEnds()
        {
            using (HostSession host = _fixture.Start("app"))
            {
                host.WaitFor("#line2");
                host.Send("set name Text Bob");
                host.WaitFor("TextBlock #greeting Text=\"Bob\"");
                host.Send("click add");
                host.WaitFor("TextBlock #line3 Text=\"Line 3\"");
                host.Send("click remove");
                host.Send("click remove");
                host.Send("click end");
                // WaitFor returns the output position where the line was found, so the wait for
                // the end marker below looks only after it.
                int from = host.WaitFor("invoke: closeHostWindow");
                // The page printed after the reply may follow the invoke line.
                host.Send("tree");
                host.WaitFor("--- end ---", from);
                string page = host.LastPage;
                Assert.Contains("#line1", page);
                Assert.DoesNotContain("#line2", page);
                // Clicks made while a post is out go together in the next one.
                Assert.Equal("name/Bob|add|remove|remove|end", string.Join("|", _fixture.Server.Log.Where(l => l.StartsWith("POST /app/ua/r l=")).Select(l => l.Split(' ')[2].Substring(2))));
            }
        }

        [Fact]
        public void DocumentThatDoesNotParseShowsTheXamlErrorWithTheFailingTag()
        {
            using (HostSession host = _fixture.Start("broken"))
            {
                host.WaitFor("Xaml Parser Error");
                string page = host.LastPage;
                Assert.Contains("NoSuchProperty", page);
                Assert.Contains("Run name=MessageErrorLocationPart Text=\"NoSuchProperty=\"oops\"\"", page);
                // The error window's close button takes it away.
                int from = host.LineCount;
                host.Send("click CloseButton");
                host.WaitFor("--- end ---", from);
                Assert.DoesNotContain("ErrorWindow", host.PageAfter(from));
            }
        }

        [Fact]
        public void OutOfBrowserStartsFromTheInstalledAddressAndAsksBeforeClosing()
        {
            string store;
            using (HostSession browser = _fixture.Start("app"))
            {
                browser.WaitFor("#line2");
                browser.Send("install");
                browser.Send("quit");
                // The first session must exit before its Store is read and passed to the
                // out-of-browser session.
                Assert.True(browser.HasExited(10000));
                store = browser.Store;
            }
            // The requested document does not exist, so reaching #line2 shows that the start came
            // from the installed address.
            using (HostSession installed = _fixture.Start("nosuchdocument", store, true))
            {
                installed.WaitFor("#line2");
                // The queued Cancel answers the prompt shown on close, so the close is cancelled.
                installed.Send("answer Cancel");
                installed.Send("close");
                installed.WaitFor("close cancelled");
                Assert.Contains("messagebox: BELSATEC Application: The application is still running.", installed.Output);
            }
        }

        [Fact]
        public void OutOfBrowserWithoutInstalledAddressSaysSo()
        {
            // A null store gives the out-of-browser start no installed address.
            using (HostSession host = _fixture.Start("app", null, true))
            {
                host.WaitFor("The start URI of this application has not been found!");
            }
        }
    }
}
