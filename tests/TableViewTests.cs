using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>A Table shown by the components ("tableview"): page size, scrolling, frozen columns, column drag, header menu, column chooser.</summary>
    public class TableViewTests : ServedComponentTests
    {
        public TableViewTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TableViewSizesItsPageScrollsFreezesMovesAndHidesColumns()
        {
            using (HostSession host = Fixture.Start("tableview"))
            {
                // The page size is as many 20 pixel rows as the view's height holds.
                host.WaitFor("TextBlock #pageSize Text=\"28\"");
                Posted("pagesize/28");
                host.Send("window 800 300");
                Posted("pagesize/13");
                // Scrolling asks the server for the rows from the new offset.
                Expect(host, "set vscroll Value 5", "TextBlock Text=\"Row 5\"");
                Posted("offset/5");
                // The header menu freezes the column under the mouse; it stays when the columns scroll.
                Expect(host, "rclick hName", "Button #freezeRight Content=\"Freeze right\" IsEnabled=False");
                Expect(host, "click freezeLeft", "TextBlock #frozen Text=\"1\"");
                host.Send("set hscroll Value 30");
                Assert.Equal("0,15 60x15", Layout(host, "hName"));
                Assert.Equal("30,15 60x15", Layout(host, "hCity"));
                // Zip dragged onto Name's left half goes first, into the frozen block.
                host.Send("press hZip");
                host.Send("move hZip 5 5");
                host.Send("move hName 5 5");
                host.Send("release");
                Posted("order/1;2;0");
                Assert.Equal("0,15 40x15", Layout(host, "hZip"));
                Assert.Equal("40,15 60x15", Layout(host, "hName"));
                Assert.Contains("TextBlock #frozen Text=\"2\"", host.LastPage);
                // The column chooser keeps City, the last column between the frozen ones; Zip
                // unchecked, then OK, asks the server to hide it.
                Expect(host, "click more", "ChildWindow #moreWindow Title=\"Columns\"");
                Page(host, "CheckBox Content=\"City\" IsEnabled=False IsChecked=\"True\"");
                host.Send("click Zip");
                host.Send("click OK");
                Posted("hideZip");
                Page(host, "Button #hZip Content=\"Zip\" \\[collapsed\\]");
            }
        }
    }
}
