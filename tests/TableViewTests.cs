using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Threading;
using BELSATEC.Components.DragDrop;
using BELSATEC.Components.Table;
using BELSATEC.ViewModels;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>A Table shown by the components ("tableview"): page size, scrolling, frozen columns, column drag, header menu, column chooser.</summary>
    // The in-process test loads markup on this process's stand-in dispatcher, which the other in-process tests replace.
    [Collection("In process")]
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

        [Fact]
        public void ColumnDragCountsFromTheHeadersEdgeAndTheChooserAppliesEachChoiceOnce()
        {
            Dispatcher.Install();
            const string Markup = "<vm:Table xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:vm='clr-namespace:BELSATEC.ViewModels;assembly=BELSATEC.ViewModels'><vm:Table.Columns>"
                + "<vm:TableColumn Header='Name' DisplayIndex='0' ActualWidth='60'/><vm:TableColumn Header='City' DisplayIndex='1' ActualWidth='60'/></vm:Table.Columns></vm:Table>";
            Table table = (Table)XamlReader.Load(Markup);
            // Headers 20 to the right of the drag surface's edge: 5 into City's left half inserts before it.
            StackPanel surface = new StackPanel { Orientation = Orientation.Horizontal };
            surface.Children.Add(new Border { Width = 20 });
            surface.Children.Add(new Border { Width = 120, Height = 15 });
            surface.SetLive(true);
            surface.UpdateLayout(new Size(200, 15));
            DragTarget target = new DragTarget { DragItem = table };
            target.Attach(surface.Children[1]);
            ColumnDragHandler handler = new ColumnDragHandler();
            handler.Start(new DragSource { DragItem = table.Columns[0] });
            handler.Enter(target);
            DragEventArgs args = new DragEventArgs(surface, new MouseEventArgs { Position = new Point(85, 5) }) { DragOperation = new DragOperation() };
            handler.Over(args, false);
            Assert.Equal(80, args.DragOperation.InsertionBounds.X);
            // The chooser given another table while enabled asks once to hide the column unchecked.
            ChildWindow window = new ChildWindow();
            TableMoreWindowViewModel chooser = new TableMoreWindowViewModel { IsEnabled = true };
            Interaction.GetBehaviors(window).Add(chooser);
            chooser.Table = (Table)XamlReader.Load(Markup);
            chooser.Table = table;
            int hidden = 0;
            table.Columns[1].VisibilityChanged += (s, e) => hidden++;
            System.Linq.Enumerable.Last(chooser.Columns).IsVisible = false;
            window.Show();
            chooser.OKCommand.Execute(null);
            Assert.Equal(1, hidden);
        }
    }
}
