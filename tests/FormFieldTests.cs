using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>Form fields hosted by FormFieldControl ("fields"): focus, keys, typing, clicks and decoration styles.</summary>
    public class FormFieldTests : ServedComponentTests
    {
        public FormFieldTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void FieldControlsTakeServerFocusPassTheUsersInputToTheirFieldsAndRestyleWithTheirState()
        {
            using (HostSession host = Fixture.Start("fields"))
            {
                // The server's focus: the field control takes the keyboard focus; its text box is
                // styled as focused, the disabled field as inactive.
                host.WaitFor("focus: name");
                host.WaitFor("TextBox #nameText name=nameText Text=\"Ann\" Background=\"#FFFFFF00\"");
                Assert.Contains("FormFieldControl #code name=code Content=\"X1\" Background=\"#FFD3D3D3\"", host.LastPage);
                // A click moves the focus to the display field, which tells the server and takes the style.
                Expect(host, "click city", "FormFieldControl #city name=city Content=\"Paris\" Background=\"#FFFFFF00\"");
                Assert.Contains("TextBox #nameText name=nameText Text=\"Ann\"\n", host.LastPage);
                Posted("city");
                // Typing seeks, a double click and the F5 accelerator are the server's actions.
                Expect(host, "type b", "TextBlock #status Text=\"b\"");
                Expect(host, "dblclick city", "TextBlock #status Text=\"city double clicked\"");
                Expect(host, "key F5", "TextBlock #status Text=\"refreshed\"");
                // The disabled field does not take the focus; the server gives it back to the name.
                host.Send("click code");
                Expect(host, "click jump", "focus: name");
                Assert.Equal(new[] { "city", "seek/b", "cityDouble", "refresh", "jump" }, PostedOrders());
            }
        }
    }
}
