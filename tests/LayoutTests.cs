using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using BELSATEC.Components.Layout;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>
    /// The layout panels of the components: the served "layout" document as the host lays it out,
    /// then the rules they rest on, in-process.
    /// </summary>
    // Loads markup on this process's stand-in dispatcher, which the other in-process tests replace.
    [Collection("In process")]
    public class LayoutTests : ServedComponentTests
    {
        const string Namespaces = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'"
            + " xmlns:vm='clr-namespace:BELSATEC.ViewModels;assembly=BELSATEC.ViewModels'"
            + " xmlns:layout='clr-namespace:BELSATEC.Components.Layout;assembly=BELSATEC.Components'";

        public LayoutTests(ServerFixture fixture) : base(fixture)
        {
        }

        /// <summary>Loads the markup in a panel of that size and lays it out.</summary>
        static FrameworkElement Lay(string markup, double width, double height)
        {
            Dispatcher.Install();
            FrameworkElement root = (FrameworkElement)XamlReader.Load("<Grid " + Namespaces + ">" + markup + "</Grid>");
            root.SetLive(true);
            root.UpdateLayout(new Size(width, height));
            return root;
        }

        static string Bounds(FrameworkElement root, string name)
        {
            UIElement element = (UIElement)root.FindName(name);
            return element.RootPosition.X + "," + element.RootPosition.Y + " " + element.RenderSize.Width + "x" + element.RenderSize.Height;
        }

        [Fact]
        public void ServedPanelsPlaceTheirChildrenAndFollowTheSplitterAndTheWheel()
        {
            using (HostSession host = Fixture.Start("layout"))
            {
                host.WaitFor("TextBlock #row5");
                // Grid rule: the labels' Auto column, a splitter, fields sized by their hints in
                // characters ("10") and pixels ("60px") and a star field ("1*") taking the rest.
                Assert.Equal("0,0 53x15", Layout(host, "nameLabel"));
                Assert.Equal("57,0 5x49", Layout(host, "splitter"));
                Assert.Equal("66,0 73x15", Layout(host, "namePresenter"));
                Assert.Equal("66,17 60x15", Layout(host, "zipPresenter"));
                Assert.Equal("66,34 734x15", Layout(host, "notesPresenter"));
                // Horizontal rule: spacers take the free room; Vertical rule: a row each.
                Assert.Equal("388,51 40x15", Layout(host, "cancel"));
                Assert.Equal("0,84 73x15", Layout(host, "second"));
                // Ordered by Index, the last one frozen at the end; equal slots; the master's width shared.
                Assert.Equal("33,99 33x15", Layout(host, "b"));
                Assert.Equal("117,99 33x15", Layout(host, "e"));
                Assert.Equal("44,114 40x15", Layout(host, "always"));
                Assert.Equal("0,144 80x15", Layout(host, "follower"));
                // Dragging the splitter 20 to the right widens the labels and narrows the fields.
                host.Send("press splitter");
                host.Send("move splitter 23 5");
                host.Send("release");
                Assert.Equal("0,0 74x15", Layout(host, "nameLabel"));
                Assert.Equal("86,34 714x15", Layout(host, "notesPresenter"));
                Assert.DoesNotContain("ErrorWindow", host.LastPage);
                // Scrolling moves the middle children, the wheel scrolls the tall panel to its end.
                host.Send("set ordered HorizontalOffset 10");
                Assert.Equal("23,99 33x15", Layout(host, "b"));
                host.Send("wheel scroller -120");
                Assert.Equal("0,124 800x15", Layout(host, "row1"));
            }
        }

        [Fact]
        public void GridLayoutGivesAutoColumnsTheirContentAndSharesTheRestByStarsElseWithContainers()
        {
            FrameworkElement root = Lay(@"<StackPanel>
                <layout:GridLayout x:Name='stars' HorizontalSpacing='0' VerticalSpacing='0'>
                    <layout:GridLayout.Items><layout:GridLayoutItem Column='0'/><layout:GridLayoutItem Column='1'/><layout:GridLayoutItem Column='2'/></layout:GridLayout.Items>
                    <TextBlock x:Name='auto' Text='Auto'/>
                    <layout:LayoutPresenter x:Name='one'><layout:LayoutPresenter.Policy><vm:LayoutPolicy WidthHint='1*'/></layout:LayoutPresenter.Policy><TextBlock Text='a'/></layout:LayoutPresenter>
                    <layout:LayoutPresenter x:Name='two'><layout:LayoutPresenter.Policy><vm:LayoutPolicy WidthHint='2*'/></layout:LayoutPresenter.Policy><TextBlock Text='b'/></layout:LayoutPresenter>
                </layout:GridLayout>
                <layout:GridLayout HorizontalSpacing='0' VerticalSpacing='0'>
                    <layout:GridLayout.Items><layout:GridLayoutItem Column='0'/><layout:GridLayoutItem Column='1'/></layout:GridLayout.Items>
                    <TextBlock x:Name='label' Text='Label'/>
                    <layout:GridLayout x:Name='inner' LayoutRule='Vertical'><TextBlock Text='x'/></layout:GridLayout>
                </layout:GridLayout>
                <layout:GridLayout>
                    <layout:GridLayout.Items><layout:GridLayoutItem Row='0'/><layout:GridLayoutItem Row='1'/></layout:GridLayout.Items>
                    <TextBlock Text='Above'/>
                    <layout:GridLayoutSplitter x:Name='rowSplitter' Height='5'/>
                </layout:GridLayout>
            </StackPanel>", 300, 100);
            Assert.Equal("0,0 27x15", Bounds(root, "auto"));
            // "N*" weighs as N characters: 1 and 2 characters share the 259 left over.
            Assert.Equal("27,0 111x15", Bounds(root, "one"));
            Assert.Equal("138,0 162x15", Bounds(root, "two"));
            // Without stars the column of the nested grid (a Container) takes the room.
            Assert.Equal("33,15 267x15", Bounds(root, "inner"));
            // A splitter wider than tall, laid out after its template, moves rows.
            Assert.Equal(System.Windows.Input.Cursors.SizeNS, ((FrameworkElement)root.FindName("rowSplitter")).Cursor);
            // Unloaded and loaded again (a tab switch), the panels lay out as before.
            root.SetLive(false);
            root.SetLive(true);
            root.UpdateLayout(new Size(300, 100));
            Assert.Equal("27,0 111x15", Bounds(root, "one"));
            Assert.Equal("33,15 267x15", Bounds(root, "inner"));
            // A star lowered to the other's weight shares the room equally; a column and a child
            // added after the first layout are laid out, as is a child added to a row rule.
            GridLayout stars = (GridLayout)root.FindName("stars");
            stars.RegisterElementSizePolicy((UIElement)root.FindName("two"), new GridLayoutLength(14, GridLayoutUnitType.Star), GridLayoutLength.Auto, new Size());
            root.UpdateLayout(new Size(300, 100));
            Assert.Equal("164,0 136x15", Bounds(root, "two"));
            stars.Items.Add(new GridLayoutItem { Column = 3 });
            stars.Children.Add(new System.Windows.Controls.TextBlock { Text = "New" });
            GridLayout inner = (GridLayout)root.FindName("inner");
            inner.Children.Add(new System.Windows.Controls.TextBlock { Text = "y" });
            root.UpdateLayout(new Size(300, 100));
            Assert.Equal(new Size(20, 15), stars.Children[3].RenderSize);
            Assert.Equal(new Size(7, 15), inner.Children[1].RenderSize);
            // A child that takes less than its natural width in its slot (rounded down) ends the measure.
            root = Lay(@"<StackPanel Orientation='Horizontal'><layout:GridLayout LayoutRule='Horizontal'><layout:LayoutPresenter x:Name='narrow'><layout:LayoutPresenter.Policy><vm:LayoutPolicy WidthHint='1*'/></layout:LayoutPresenter.Policy>
                <TextBlock Text='a' Margin='0.3,0,0,0'/></layout:LayoutPresenter></layout:GridLayout></StackPanel>", 300, 100);
            Assert.Equal("0,0 7x15", Bounds(root, "narrow"));
            // A nested grid's new extent asks the scrolling presenter for a new measure.
            UIElement.LayoutInvalidated = false;
            new GridLayoutScrollContentPresenter().RegisterElementSizePolicy(null, GridLayoutLength.Auto, GridLayoutLength.Auto, new Size(20, 0));
            Assert.True(UIElement.LayoutInvalidated);
        }

        [Fact]
        public void OrderedStackPanelKeepsItsFrozenChildrenAndHidesOrClipsTheScrolledOnesUniformSlotsFollowTheFirst()
        {
            FrameworkElement root = Lay(@"<StackPanel>
                <layout:OrderedStackPanel x:Name='panel' Orientation='Horizontal' StartFrozenChildCount='1' EndFrozenChildCount='1' HorizontalOffset='40'>
                    <TextBlock x:Name='last' Text='LLLLL' layout:OrderedStackPanel.Index='9'/>
                    <TextBlock x:Name='first' Text='FFFFF' layout:OrderedStackPanel.Index='0'/>
                    <TextBlock x:Name='b' Text='BBBBB' layout:OrderedStackPanel.Index='1'/>
                    <TextBlock x:Name='c' Text='CCCCC' layout:OrderedStackPanel.Index='2'/>
                </layout:OrderedStackPanel>
                <layout:UniformStackPanel Orientation='Horizontal' HorizontalAlignment='Left'>
                    <TextBlock x:Name='one' Text='One'/><TextBlock x:Name='three' Text='Three'/>
                </layout:UniformStackPanel>
                <layout:OrderedStackPanel Orientation='Horizontal' StartFrozenChildCount='3'><TextBlock x:Name='only' Text='Only'/></layout:OrderedStackPanel>
            </StackPanel>", 100, 100);
            Assert.Equal("0,0 33x15", Bounds(root, "first"));
            Assert.Equal("67,0 33x15", Bounds(root, "last"));
            // Scrolled 40: b lies wholly before the scroll area, c starts inside the first child.
            Assert.Equal("-7,0 0x0", Bounds(root, "b"));
            Assert.Equal("26,0 33x15", Bounds(root, "c"));
            Assert.Equal(new Rect(7, 0, 26, 15), ((System.Windows.Media.RectangleGeometry)((UIElement)root.FindName("c")).Clip).Rect);
            // Distribution First: every slot is as wide as the first child.
            Assert.Equal("20,15 20x15", Bounds(root, "three"));
            // More frozen children asked for than there are: the one there is stays at the start.
            Assert.Equal("0,30 27x15", Bounds(root, "only"));
            // A child added after the first layout takes its place by Index, here the frozen end.
            System.Windows.Controls.TextBlock added = new System.Windows.Controls.TextBlock { Text = "AAAAA" };
            OrderedStackPanel.SetIndex(added, 10);
            ((OrderedStackPanel)root.FindName("panel")).Children.Add(added);
            root.UpdateLayout(new Size(100, 100));
            Assert.Equal(new Point(67, 0), added.RootPosition);
        }
    }
}
