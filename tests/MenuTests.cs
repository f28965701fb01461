using System.Threading;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>A menu with a sub-menu, the busy icon and the refused-action alert ("menus").</summary>
    public class MenuTests : ServedComponentTests
    {
        public MenuTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void MenusOpenStayInsideThePageAndCloseAfterTheMouseLeavesTheBusyIconAndAlertFollowTheServer()
        {
            using (HostSession host = Fixture.Start("menus"))
            {
                host.WaitFor("LoadingSpinIcon #busy States=\"Disabled\"");
                // The header selected, then its menu open, moved left to stay inside the 800 wide page.
                Expect(host, "hover file", "TextBlock #fileState Text=\"HeaderSelected\"");
                // Back over the header before the auto close delay ends, it stays selected.
                host.Send("hover status");
                host.Send("hover file");
                Thread.Sleep(600);
                Expect(host, "tree", "TextBlock #fileState Text=\"HeaderSelected\"");
                Expect(host, "click file", "TextBlock #fileState Text=\"ContentVisible\"");
                Page(host, "\nStackPanel #fileContent");
                Assert.Equal("680,0 120x30", Layout(host, "fileContent"));
                // The sub-menu keeps its parent open while the mouse is in it.
                host.Send("hover recent");
                Expect(host, "click recent", "TextBlock #recentState Text=\"ContentVisible\"");
                Expect(host, "hover recentFile", "TextBlock #fileState Text=\"DescendantVisible\"");
                // Leaving both closes them after the auto close delay.
                host.Send("hover status");
                string page = Page(host, "#fileState Text=\"Normal\"\n +TextBlock #recentState Text=\"Normal\"");
                Assert.DoesNotContain("#fileContent", page);
                // Busy from the request to the interactive page.
                host.Send("click slow");
                Page(host, "LoadingSpinIcon #busy States=\"Enabled\"");
                Page(host, "LoadingSpinIcon #busy States=\"Disabled\"");
                // A refused action raises the alert's event and plays its sound.
                Expect(host, "click refuse", "TextBlock #status name=status Text=\"refused\"");
                Assert.Contains("MediaElement name=MediaElement Played=\"1\"", host.LastPage);
            }
        }
    }
}
