using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>
    /// The view models (issue 5) as the server stand-in's documents join them to plain controls:
    /// "form" (server actions, widgets, focus), "table" and "pages".
    /// </summary>
    public class ViewModelTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture _fixture;
        readonly int _logStart;

        public ViewModelTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _logStart = fixture.Server.Log.Count;
        }

        /// <summary>Waits for the server to log a post whose form data is exactly "l=orders".</summary>
        void Posted(string orders)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            string line;
            while ((line = _fixture.Server.Log.Skip(_logStart).FirstOrDefault(l => l.StartsWith("POST ") && l.Contains("/ua/r l=" + orders + " -> "))) == null && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(line != null, "not posted: l=" + orders + "\n" + string.Join("\n", _fixture.Server.Log));
        }

        /// <summary>
        /// Waits for the page the host printed once the reply to "l=orders" was applied: the
        /// development bar shows the orders and how many the reply validated.
        /// </summary>
        static string Replied(HostSession host, string orders, int validated)
        {
            string bar = "TextBlock Text=\"l=" + orders + "\"\n        TextBlock Text=\"" + validated + "\"";
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!host.LastPage.Contains(bar) && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(host.LastPage.Contains(bar), "no reply to l=" + orders + " validating " + validated + ":\n" + host.LastPage);
            return host.LastPage;
        }

        HostSession StartForm()
        {
            HostSession host = _fixture.Start("form");
            host.WaitFor("Button #jump");
            return host;
        }

        [Fact]
        public void ValuesSendAsTheirModeSaysAndHoldServerPushesUntilTheQueueResets()
        {
            using (HostSession host = StartForm())
            {
                // Deferred: the edit goes with the next post, here the Save action's.
                host.Send("set date Text 2024-02-01");
                host.Send("click save");
                Posted("date/2024-02-01|save");
                // ActionTrigger: the check box's change is followed by its trigger's order.
                host.Send("click check");
                Posted("check/True|oncheck");
                // While "slow" is answered: Once keeps one order with the last value, Always sends
                // each edit, and the reply's push to "name" is held back by the user's edit.
                host.Send("click slow");
                host.WaitFor("TextBlock Text=\"l=slow\"");
                host.Send("set notes Text x");
                host.Send("set notes Text xy");
                host.Send("set name Text p");
                host.Send("set name Text pq");
                string page = Replied(host, "notes/xy|name/p|name/pq", 3);
                Assert.Contains("TextBlock #title Text=\"Slow done\"", page);
                Assert.Contains("TextBox #name Text=\"pq\"", page);
                // Without an edit, the same push shows.
                host.Send("click slow");
                Assert.Contains("TextBox #name Text=\"from server\"", Replied(host, "slow", 1));
            }
        }

        [Fact]
        public void OrdersEscapeTheirSeparatorsAndTheServerReadsThemBack()
        {
            using (HostSession host = StartForm())
            {
                host.Send(@"set name Text a/b|c\d");
                Posted(@"name/a\/b\|c\\d");
                Assert.Equal(@"a/b|c\d", _fixture.Server.Values["name"]);
            }
        }

        [Fact]
        public void RefusedOrdersAreUndoneNewestFirstAndTheFieldShowsTheServersError()
        {
            using (HostSession host = StartForm())
            {
                // Two focus moves in one post, the first refused: undoing fb's move puts the
                // focus on fc, then undoing fc's puts it back on fa.
                host.Send("click slow");
                host.WaitFor("TextBlock Text=\"l=slow\"");
                host.Send("click fc");
                host.Send("click fb");
                string page = Replied(host, "fc|fb", 0);
                Assert.Contains("Button #fa Content=\"Focused\"", page);
                Assert.Contains("Button #fc Content=\"Selectable\"", page);
                host.Send("set count Text 5");
                page = Replied(host, "count/5", 0);
                Assert.Contains("TextBlock #countError Text=\"Not accepted\"", page);
                Assert.Contains("TextBox #count Text=\"1\"", page);
            }
        }

        [Fact]
        public void WidgetsShowTheirValuesAndSendTheUsersChange()
        {
            using (HostSession host = StartForm())
            {
                string page = host.LastPage;
                string hostUri = _fixture.Server.BaseUri.AbsoluteUri;
                Assert.Contains("TextBox #city Text=\"Paris\"", page);
                Assert.Contains("Image #zoomImage Source=\"" + hostUri + "pics/zoom.png\"", page);
                Assert.Contains("ComboBox #color Items=\"Red|Green|Blue\" Selected=\"Green\"", page);
                Assert.Contains("ListBox #size Items=\"Small|Medium|Large\" Selected=\"Medium\"", page);
                Assert.Contains("Slider #level Value=\"3\"", page);
                Assert.Contains("ProgressBar #progress Value=\"40\"", page);
                Assert.Contains("TextBlock #label Text=\"Name:\"", page);
                Assert.Contains("TextBlock #static Text=\"Static text\"", page);
                Assert.Contains("Image #logo Source=\"" + hostUri + "pics/logo.png\"", page);
                Assert.Contains("Image #embedded Source=\"http://images.example/embedded.png\"", page);
                host.Send("set city Text Lyon");
                Posted("city/Lyon");
                host.Send("set color SelectedIndex 2");
                Posted("color/b");
                host.Send("set size SelectedValue l");
                Posted("size/l");
                host.Send("set level Value 7");
                Posted("level/7");
                host.Send("set scroll Value 4");
                Posted("offset/4");
                host.WaitFor("TextBlock #gridRow1 Text=\"First row 4\"");
                // The ButtonEdit's button; the reply changes the image's Uri.
                host.Send("click zoom");
                Posted("zoom");
                host.WaitFor("Image #logo Source=\"" + hostUri + "pics/zoomed.png\"");
            }
        }

        [Fact]
        public void FocusMovesByTheUserAndLocallyWithACheckAndByTheServer()
        {
            using (HostSession host = StartForm())
            {
                Assert.Contains("Button #fa Content=\"Focused\"", host.LastPage);
                host.Send("click fb");
                Assert.Contains("Button #fb Content=\"Focused\"", Replied(host, "fb", 1));
                // nextfield moves to fc at once; the server refuses the check of fc, so it returns.
                host.Send("click next");
                Assert.Contains("Button #fb Content=\"Focused\"", Replied(host, "next|fc", 1));
                host.Send("click prev");
                Assert.Contains("Button #fa Content=\"Focused\"", Replied(host, "prev|fa", 2));
                host.Send("click jump");
                string page = Replied(host, "jump", 1);
                Assert.Contains("Button #fc Content=\"Focused\"", page);
                Assert.Contains("Button #fa Content=\"Selectable\"", page);
            }
        }

        [Fact]
        public void TableSendsRowClicksWithModifiersColumnCommandsAndTreeToggles()
        {
            using (HostSession host = _fixture.Start("table"))
            {
                host.WaitFor("TextBlock #row3Selected");
                host.Send("click row2");
                Posted("rows/1");
                host.Send("click row3 Shift");
                Posted("rows/2;1");
                host.Send("click row1 Ctrl");
                Posted("rows/0;2");
                host.WaitFor("TextBlock #row1Selected Text=\"True\"");
                Assert.Contains("TextBlock #row2Selected Text=\"True\"", host.LastPage);
                Assert.Contains("TextBlock #row3Selected Text=\"True\"", host.LastPage);
                host.Send("click nameHeader");
                Posted("sortName");
                host.Send("click hideName");
                Posted("hideName");
                host.Send("click toggleAnn");
                Posted("toggleAnn");
                host.WaitFor("Button #toggleAnn Content=\"True\"");
                string page = host.LastPage;
                Assert.Contains("TextBlock #nameSort Text=\"Ascending\"", page);
                Assert.Contains("TextBlock #nameVisibility Text=\"Collapsed\"", page);
            }
        }

        [Fact]
        public void TableSettingsAreSavedRestoredAtLoadAndPostedAtStart()
        {
            string store;
            using (HostSession host = _fixture.Start("table"))
            {
                host.WaitFor("TextBlock #row3Selected");
                host.Send("set nameHeader Width 120");
                host.Send("click nameHeader");
                Posted("sortName");
                host.WaitFor("TextBlock #frozen Text=\"1\"");
                store = host.Store;
            }
            string saved = File.ReadAllText(Directory.GetFiles(store, "*Table Columns", SearchOption.AllDirectories).Single());
            Assert.Contains("\"leftFrozenColumns\":1", saved);
            Assert.Contains("{\"pixelWidth\":120,\"hidden\":false,\"index\":0}", saved);
            using (HostSession host = _fixture.Start("table", store))
            {
                host.WaitFor("TextBlock #row3Selected");
                Assert.Contains("TextBlock #nameWidth Text=\"120\"", host.LastPage);
                Assert.Contains("TextBlock #frozen Text=\"1\"", host.LastPage);
                Assert.Contains("\"pixelWidth\":120", _fixture.Server.StoredSettings);
            }
        }

        [Fact]
        public void FolderPagesModalWindowUploadAndServicesOfTheWindow()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "hello");
            using (HostSession host = _fixture.Start("pages"))
            {
                // QAReadyService posts once the form is interactive; the decoration value with the
                // most specific selector comes first.
                Posted("qaready");
                host.WaitFor("TextBlock #modalTitle Text=\"Confirm\"");
                Assert.Contains("TextBlock #decoration Text=\"blue\"", host.LastPage);
                Assert.Contains("TextBlock #currentPage Text=\"First page\"", host.LastPage);
                host.Send("click openPage2");
                host.WaitFor("TextBlock #body2 Text=\"Body of page 2\"");
                Assert.Contains("TextBlock #currentPage Text=\"Second page\"", host.LastPage);
                host.Send("choose " + file);
                host.Send("click upload");
                host.WaitFor("TextBlock #uploadState Text=\"Finished\"");
                Assert.Contains(_fixture.Server.Uploads, u => u.Key == Path.GetFileName(file) && u.Value == 5);
                host.Send("click modalClose");
                Posted("close");
                for (int i = 0; i < 100 && host.LastPage.Contains("#modalTitle"); i++)
                    Thread.Sleep(100);
                Assert.DoesNotContain("#modalTitle", host.LastPage);
            }
            File.Delete(file);
        }
    }
}
