using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>Rows dragged from one table onto another ("dragdrop"), each phase sent through the window's DragService.</summary>
    public class DragDropTests : ServedComponentTests
    {
        public DragDropTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void RowDraggedOverAnotherTableToADropSendsEachPhaseThroughTheDragService()
        {
            using (HostSession host = Fixture.Start("dragdrop"))
            {
                host.WaitFor("TextBlock Text=\"Order 11\"");
                // A press then a move starts the drag on the surface: the dragged table's DragID.
                host.Send("press order@1");
                Expect(host, "move order@1 3 3", "TextBlock #status Text=\"1;orders\"");
                // Over the upper half of the archive's first row (array index 10): before it.
                Expect(host, "move archived@1 5 5", "TextBlock #status Text=\"3;10;0;0\"");
                Assert.Contains("DragDecorator Content=\"Insert\"", host.LastPage);
                // Over the lower half of the second row: after it, where the button goes up.
                Expect(host, "move archived@2 5 15", "TextBlock #status Text=\"3;11;0;2\"");
                Expect(host, "release", "TextBlock #status Text=\"6\"");
                Assert.DoesNotContain("DragDecorator", host.LastPage);
                Assert.Equal("drag/1;orders|drag/2;orders;0|drag/3;10;0;0|drag/3;11;0;2|drag/4;11;0;2|drag/6", string.Join("|", PostedOrders()));
            }
        }
    }
}
