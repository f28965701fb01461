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

        /// <summary>Waits for the server to log (that many times) a post whose form data is exactly "l=orders".</summary>
        void Posted(string orders, int times = 1)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            int count;
            while ((count = _fixture.Server.Log.Skip(_logStart).Count(l => l.StartsWith("POST ") && l.Contains("/ua/r l=" + orders + " -> "))) < times && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(count >= times, "not posted: l=" + orders + "\n" + string.Join("\n", _fixture.Server.Log));
        }

        /// <summary>
        /// Waits for the page the host printed once the reply to "l=orders" was applied: the
        /// development bar shows the orders and how many the reply validated, and the page shows
        /// what is expected (a bar that already showed that count is no proof the reply came).
        /// </summary>
        static string Replied(HostSession host, string orders, int validated, params string[] expected)
        {
            string bar = "TextBlock Text=\"l=" + orders + "\"\n        TextBlock Text=\"" + validated + "\"";
            DateTime end = DateTime.Now.AddSeconds(20);
            Func<bool> shown = () => host.LastPage.Contains(bar) && expected.All(e => host.LastPage.Contains(e));
            while (!shown() && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(shown(), "no reply to l=" + orders + " validating " + validated + " and showing " + string.Join(", ", expected) + ":\n" + host.LastPage);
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
                // The components' PostData trigger sends what waits without an action.
                host.Send("set date Text 2024-03-01");
                host.Send("click post");
                Posted("date/2024-03-01");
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
                Replied(host, "notes/xy|name/p|name/pq", 3, "TextBlock #title Text=\"Slow done\"", "TextBox #name Text=\"pq\"");
                // Without an edit, the same push shows.
                host.Send("click slow");
                Replied(host, "slow", 1, "TextBox #name Text=\"from server\"");
            }
        }

        [Fact]
        public void OrdersEscapeTheirSeparators()
        {
            using (HostSession host = StartForm())
            {
                host.Send(@"set name Text a/b|c\d");
                Posted(@"name/a\/b\|c\\d");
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
                Replied(host, "fc|fb", 0, "Button #fa Content=\"Focused\"", "Button #fc Content=\"Selectable\"");
                host.Send("set count Text 5");
                Replied(host, "count/5", 0, "TextBlock #countError Text=\"Not accepted\"", "TextBox #count Text=\"1\"");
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
                // The slider keeps the value within its Maximum.
                host.Send("set level Value 15");
                Posted("level/10");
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
                Replied(host, "fb", 1, "Button #fb Content=\"Focused\"");
                // nextfield moves to fc at once; the server refuses the check of fc, so it returns.
                host.Send("click next");
                Replied(host, "next|fc", 1, "Button #fb Content=\"Focused\"");
                host.Send("click prev");
                Replied(host, "prev|fa", 2, "Button #fa Content=\"Focused\"");
                host.Send("click jump");
                Replied(host, "jump", 1, "Button #fc Content=\"Focused\"", "Button #fa Content=\"Selectable\"");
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
            // A saved count larger than the table's columns freezes them all.
            string file = Directory.GetFiles(store, "*Table Columns", SearchOption.AllDirectories).Single();
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"leftFrozenColumns\":1", "\"leftFrozenColumns\":3"));
            using (HostSession host = _fixture.Start("table", store))
                host.WaitFor("TextBlock #frozen Text=\"3\"");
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

        HostSession StartKeys()
        {
            HostSession host = _fixture.Start("keys");
            host.WaitFor("Button #list");
            return host;
        }

        [Fact]
        public void AcceleratorsSendTheirActionOrRunTheLocalOneWithControlOrApple()
        {
            int interrupts = _fixture.Server.InterruptCount;
            using (HostSession host = StartKeys())
            {
                host.Send("click first");
                host.Send("key S Ctrl");
                Posted("save");
                host.Send("key S Apple");
                Posted("save", 2);
                // "Ctrl--": the minus key with the short prefix.
                host.Send("key Subtract Ctrl");
                Posted("save", 3);
                // F2 moves the focus to the next field at once, flipping the keyboard focus to
                // the window, then sends its action and the check of the new field.
                host.Send("key F2");
                Replied(host, "next|second", 2, "TextBlock #secondFocus Text=\"True\"");
                host.Send("focus");
                host.WaitFor("focus: ContentControl #window");
                // Ctrl-C is the window's local interrupt: a signal, no post.
                host.Send("key C Ctrl");
                for (int i = 0; i < 100 && _fixture.Server.InterruptCount == interrupts; i++)
                    Thread.Sleep(100);
                Assert.Equal(interrupts + 1, _fixture.Server.InterruptCount);
                // The local action bubbled to the window's LocalActionTrigger too.
                host.WaitFor("TextBlock #localAction name=localAction Text=\"local action\"");
            }
        }

        [Fact]
        public void ActionViewItemsAnswerArrowsHomeEndAndTypedLetters()
        {
            using (HostSession host = StartKeys())
            {
                // Each item given the focus takes the keyboard focus, so the next key comes from it.
                host.Send("focus menu");
                foreach (string[] step in new[] { new[] { "Down", "Open" }, new[] { "Down", "Print" }, new[] { "End", "Paste" }, new[] { "Home", "Open" } })
                {
                    int from = host.LineCount;
                    host.Send("key " + step[0]);
                    host.WaitFor("Button #menu" + step[1] + " Content=\"True\"", from);
                }
                // Two items start with "p": the first, then the next; one with "o" is clicked. The
                // nested group between them, without a header, is passed over.
                int line = host.LineCount;
                host.Send("type p");
                line = host.WaitFor("Button #menuPrint Content=\"True\"", line);
                host.Send("type p");
                host.WaitFor("Button #menuPaste Content=\"True\"", line);
                host.Send("type o");
                Replied(host, "open", 1, "TextBlock #title Text=\"Opened\"");
            }
        }

        [Fact]
        public void FastSeekSendsTheTextTypedInTheUserInterface()
        {
            using (HostSession host = StartKeys())
            {
                host.Send("focus list");
                host.Send("type x");
                Replied(host, "seek/x", 1, "TextBlock #title Text=\"Seek x\"");
            }
        }

        [Fact]
        public void EditsFilledToTheirLengthMoveToTheNextField()
        {
            using (HostSession host = StartKeys())
            {
                // The user's focus on "code" is sent; its picture, then a TextEdit's and a
                // ButtonEdit's maximum length, once filled, move to the next field (the last wraps);
                // each key goes to the field focused when it is typed.
                host.Send("focus code");
                Posted("code");
                host.Send("type 123");
                Posted("codeNext|memo");
                host.Send("type ab");
                Posted("memoNext|city");
                host.Send("type ly");
                Replied(host, "cityNext|first", 2, "TextBox #memo Text=\"3ab\"", "TextBlock #firstFocus Text=\"True\"");
                // A filled field takes no more.
                host.Send("focus memo");
                host.Send("type z");
                Replied(host, "memo", 1, "TextBox #memo Text=\"3ab\"");
            }
        }

        [Fact]
        public void IdleServicePostsOnceTheWindowIsLeftIdleForItsTimeout()
        {
            using (HostSession host = _fixture.Start("idle"))
            {
                Replied(host, "idle", 1, "TextBlock #idleCount Text=\"idle\"");
            }
        }

        [Fact]
        public void TableMovesRowsAndPagesLocallyAndTheWheelScrollsIt()
        {
            using (HostSession host = _fixture.Start("table"))
            {
                // Ten rows, three a page: the keys are the table's local actions; a row index is
                // sent relative to the page, after the new offset.
                host.WaitFor("TextBlock #row3Selected");
                foreach (string[] step in new[] { new[] { "Down", "rows/1" }, new[] { "Down Shift", "rows/2;1" }, new[] { "PageDown", "offset/2|rows/2" },
                    new[] { "PageUp", "rows/0" }, new[] { "Up", "offset/1|rows/0" }, new[] { "End Ctrl", "offset/7|rows/2" }, new[] { "Home Ctrl", "offset/0|rows/0" } })
                {
                    host.Send("key " + step[0]);
                    Posted(step[1]);
                }
                // A notch of the wheel towards the user scrolls three rows.
                host.Send("wheel tableControl -120");
                Replied(host, "offset/3", 1, "TextBlock #offset Text=\"3\"", "TextBlock #current Text=\"0\"");
                // A plain click on the row without content, the current row above the page: the
                // current row stays and is deselected.
                host.Send("click row4");
                Posted("rows/-3|rows/-3;2");
            }
        }

        [Fact]
        public void QueryableRadioGroupHoldsTheCheckedValuesJoined()
        {
            using (HostSession host = StartKeys())
            {
                // The group leaves Orientation out, so its buttons stand one under the other.
                host.Send("layout kindB");
                host.WaitFor("layout: kindB 0,165 ");
                host.Send("click kindA");
                Posted("kind/a");
                host.Send("click kindB");
                Posted(@"kind/a\|b");
                // A checked button clicked again is unchecked.
                host.Send("click kindA");
                Replied(host, "kind/b", 1, "RadioButton #kindA name=kindA Content=\"Alpha\" IsChecked=\"False\"", "RadioButton #kindB name=kindB Content=\"Beta\" IsChecked=\"True\"");
            }
        }

        [Fact]
        public void TextBoxFocusReachesItsSourceAndTheFocusFlipsToTheWindowThenToTheServersField()
        {
            using (HostSession host = StartKeys())
            {
                host.Send("click second");
                Posted("second");
                host.WaitFor("TextBlock #secondFocus Text=\"True\"");
                // An action flips the keyboard focus to the window before it is sent; the reply
                // gives the focus to "code", whose TextBox takes the keyboard focus.
                host.Send("key F3");
                host.Send("focus");
                int line = host.WaitFor("focus: ContentControl #window");
                Posted("jump");
                host.WaitFor("TextBlock #secondFocus Text=\"False\"", line);
                host.Send("focus");
                host.WaitFor("focus: TextBox #code");
            }
        }
    }
}
