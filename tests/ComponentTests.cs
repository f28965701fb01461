/*
 * Runs the components in-process against markup and, in the last test, against a served session.
 * Each test wraps its markup in a StackPanel that declares the prefixes in Namespaces and loads it
 * with XamlReader. It attaches the tree to the live tree and drains the dispatcher, then drives
 * properties, routed events and view models and asserts on what the components changed. The
 * dispatcher installed for each test instance is shared by Load and Pump. Work a component hands
 * to it takes effect only once Pump runs, so tests call Pump again after steps such as Choose,
 * PerformClick or unloading. The served test instead goes through the ServerFixture's host session
 * and checks the page text and the server log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BELSATEC.Components;
using BELSATEC.ViewModels;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>
    /// The components' jobs (issue 6), run in-process on markup as the server's documents attach
    /// them: computed properties, converters, input filters, HTML converters, triggers and
    /// actions, and a GIF image through ImageConverter.
    /// </summary>
    // Loads markup on this process's stand-in dispatcher, which the other in-process tests replace.
    [Collection("In process")]
    public class ComponentTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Every markup string below uses the prefixes i, comp, vm, table and dw, so each prefix
        /// must be declared here with its CLR namespace and assembly. Load puts these declarations
        /// on the wrapping StackPanel; a prefix used in markup but missing here makes
        /// XamlReader.Load fail.
        /// </summary>
        const string Namespaces = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'"
            + " xmlns:i='clr-namespace:System.Windows.Interactivity;assembly=System.Windows.Interactivity'"
            + " xmlns:comp='clr-namespace:BELSATEC.Components;assembly=BELSATEC.Components'"
            + " xmlns:vm='clr-namespace:BELSATEC.ViewModels;assembly=BELSATEC.ViewModels'"
            + " xmlns:table='clr-namespace:BELSATEC.Components.Table;assembly=BELSATEC.Components'"
            + " xmlns:dw='clr-namespace:BELSATEC.Components.DownloadWindow;assembly=BELSATEC.Components'";

        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so this initializer runs,
        /// and Install is called, once per test.
        /// </summary>
        readonly Dispatcher _dispatcher = Dispatcher.Install();
        /// <summary>
        /// Shared by all tests of the class through IClassFixture; only the served-form test starts
        /// a session on it.
        /// </summary>
        readonly ServerFixture _fixture;

        public ComponentTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Loads a StackPanel holding the markup, puts it in the live tree and runs what it queued.</summary>
        FrameworkElement Load(string markup)
        {
            // The markup goes between the StackPanel tags, so callers may pass property elements
            // such as StackPanel.DataContext or StackPanel.Resources as well as children.
            FrameworkElement root = (FrameworkElement)XamlReader.Load("<StackPanel " + Namespaces + ">" + markup + "</StackPanel>");
            // SetLive(true) runs OnAttaching on each element before its children and OnLiveChanged
            // after them, so behaviours and triggers attach as the tree goes live; anything they
            // queue waits for the Pump below.
            root.SetLive(true);
            Pump();
            return root;
        }

        void Pump()
        {
            // Calls RunOne until it returns false; the loop body is empty because all the work
            // happens in the call itself.
            while (_dispatcher.RunOne(0))
            {
            }
        }

        [Fact]
        public void ComputedPropertyShowsTheFieldValueAndWritesTheUsersChoiceBack()
        {
            // The ComputedProperty takes the ActiveField as its ViewModel through the DataContext
            // inherited from the outer StackPanel. Its Value is bound two-way to the box's
            // IsChecked, with CheckBoxIsCheckedConverter in between. The CheckBox widget's
            // ValueChecked Y and ValueUnchecked N are the two field values the assertions expect.
            FrameworkElement root = Load(@"<StackPanel.DataContext><vm:ActiveField Value='Y'><vm:ActiveField.Widget><vm:CheckBox ValueChecked='Y' ValueUnchecked='N'/></vm:ActiveField.Widget></vm:ActiveField></StackPanel.DataContext>
                <ToggleButton x:Name='box'><i:Interaction.Behaviors>
                    <comp:ComputedProperty ViewModel='{Binding}' Value='{Binding IsChecked, ElementName=box, Mode=TwoWay}'><comp:ComputedProperty.Converter><comp:CheckBoxIsCheckedConverter/></comp:ComputedProperty.Converter></comp:ComputedProperty>
                </i:Interaction.Behaviors></ToggleButton>");
            ToggleButton box = (ToggleButton)root.FindName("box");
            ActiveField field = (ActiveField)root.DataContext;
            Assert.True(box.IsChecked);
            // Writing the control side must flow back through the converter: unchecked maps to
            // ValueUnchecked, so the field becomes N.
            box.IsChecked = false;
            Assert.Equal("N", field.Value);
            // A value that matches neither ValueChecked nor ValueUnchecked is expected to leave
            // the box indeterminate, that is IsChecked null.
            field.Value = "neither";
            Assert.Null(box.IsChecked);
        }

        [Fact]
        public void ConvertersOfBindingsInMarkupMapTheBoundValues()
        {
            // A Binding with no path binds the plain string DataContext itself. SwitchConverter's
            // parameter holds key/value pairs split by | and /, and its last entry has no / and
            // acts as the fallback: Mobile gives Touch, and Pen matches no key so it gives Other.
            // ColorConverter turns the name HighlightText into a brush of the matching system
            // colour.
            FrameworkElement root = Load(@"<StackPanel.Resources><comp:SwitchConverter x:Key='switch'/><comp:ColorConverter x:Key='color'/></StackPanel.Resources>
                <TextBlock x:Name='mode' DataContext='Mobile' Text='{Binding Converter={StaticResource switch}, ConverterParameter=Mouse/Pointer|Mobile/Touch|Other}'/>
                <TextBlock x:Name='other' DataContext='Pen' Text='{Binding Converter={StaticResource switch}, ConverterParameter=Mouse/Pointer|Mobile/Touch|Other}'/>
                <TextBlock x:Name='colored' DataContext='HighlightText' Foreground='{Binding Converter={StaticResource color}}'/>");
            Assert.Equal("Touch", ((TextBlock)root.FindName("mode")).Text);
            Assert.Equal("Other", ((TextBlock)root.FindName("other")).Text);
            Assert.Equal(SystemColors.HighlightTextColor, ((SolidColorBrush)((TextBlock)root.FindName("colored")).Foreground).Color);
        }

        [Fact]
        public void ValueConvertersInMarkupMapBoundValues()
        {
            // The converter resources are each used by one element below. The chain check, onoff,
            // sized matters: onoff's text follows the check box, and sized's FontFamily follows
            // onoff's text.
            FrameworkElement root = Load(@"<StackPanel.Resources><comp:BooleanSelectorConverter x:Key='bool' TrueValue='On' FalseValue='Off'/><comp:FontSizeConverter x:Key='size'/>
                    <comp:ImageStyleConverter x:Key='brush'/><comp:JustifyToAlignmentConverter x:Key='align'/><comp:StringFormatBackConverter x:Key='back'/>
                    <dw:StateToVisibilityConverter x:Key='state'/><comp:BitmapCreatorConverter x:Key='bitmap'/><comp:FontFamilyConverter x:Key='family'/>
                    <comp:MappingDictionaryConverter x:Key='map'><SolidColorBrush x:Key='Error' Color='Red'/></comp:MappingDictionaryConverter></StackPanel.Resources>
                <CheckBox x:Name='check' IsChecked='True'/>
                <TextBlock x:Name='onoff' Text='{Binding IsChecked, ElementName=check, Converter={StaticResource bool}}'/>
                <TextBlock x:Name='sized' DataContext='12pt' FontSize='{Binding Converter={StaticResource size}}' FontFamily='{Binding Text, ElementName=onoff, Converter={StaticResource family}}'/>
                <Border x:Name='pictured' DataContext='http://host/img/logo.png' Background='{Binding Converter={StaticResource brush}}'/>
                <Border x:Name='mapped' DataContext='Error' Background='{Binding Converter={StaticResource map}}'/>
                <TextBlock x:Name='aligned' Tag='{Binding Justify, Converter={StaticResource align}}'><TextBlock.DataContext><vm:Label Justify='Center'/></TextBlock.DataContext></TextBlock>
                <Slider x:Name='slider' Value='{Binding Value, Mode=TwoWay, Converter={StaticResource back}, ConverterParameter=N2}'><Slider.DataContext><vm:ActiveField Value='1'/></Slider.DataContext></Slider>
                <Border x:Name='ended' Visibility='{Binding State, Converter={StaticResource state}, ConverterParameter=end}'><Border.DataContext><dw:File State='End'/></Border.DataContext></Border>
                <Border x:Name='started' Visibility='{Binding State, Converter={StaticResource state}, ConverterParameter=download}'><Border.DataContext><dw:File State='End'/></Border.DataContext></Border>
                <ContentControl x:Name='snapshot' Content='{Binding ElementName=check, Converter={StaticResource bitmap}}'/>");
            Func<string, object> named = root.FindName;
            // BooleanSelectorConverter picks TrueValue or FalseValue. Unchecking the box on the
            // next line must update onoff through its ElementName binding.
            Assert.Equal("On", ((TextBlock)named("onoff")).Text);
            ((ToggleButton)named("check")).IsChecked = false;
            Assert.Equal("Off", ((TextBlock)named("onoff")).Text);
            // 12pt is expected to become 16 pixels, compared to 6 decimal places: 12 × 96 / 72 =
            // 16 at 96 pixels and 72 points per inch.
            Assert.Equal(16.0, ((TextBlock)named("sized")).FontSize, 6);
            // The box was unchecked two lines up, so onoff reads Off, and FontFamilyConverter
            // passes that text on as the family source.
            Assert.Equal("Off", ((TextBlock)named("sized")).FontFamily.Source);
            // ImageStyleConverter is expected to wrap the URI string in an ImageBrush over a
            // BitmapImage whose UriSource keeps the string as given.
            Assert.Equal("http://host/img/logo.png", ((BitmapImage)((ImageBrush)((Border)named("pictured")).Background).ImageSource).UriSource.OriginalString);
            // MappingDictionaryConverter looks the bound value up among the resources it holds:
            // the key Error gives the red SolidColorBrush, that is ARGB 255,255,0,0.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ((SolidColorBrush)((Border)named("mapped")).Background).Color);
            // Tag is an object-typed target, so the converter's raw TextAlignment value is
            // compared, not a string.
            Assert.Equal(TextAlignment.Center, ((TextBlock)named("aligned")).Tag);
            ((RangeBase)named("slider")).Value = 2.5;
            // Setting the slider's Value to 2.5 two-way runs StringFormatBackConverter back with
            // parameter N2, which writes two decimals to the field as 2.50.
            Assert.Equal("2.50", ((ActiveField)((FrameworkElement)named("slider")).DataContext).Value);
            // StateToVisibilityConverter shows the element when its parameter names the file's
            // State. The parameter end matches State End, but download does not, so that border is
            // collapsed.
            Assert.Equal(Visibility.Visible, ((Border)named("ended")).Visibility);
            Assert.Equal(Visibility.Collapsed, ((Border)named("started")).Visibility);
            // BitmapCreatorConverter is given the check box element itself, as a Binding with
            // ElementName and no path, and is expected to return an Image whose Source is a
            // WriteableBitmap.
            Assert.IsType<WriteableBitmap>(Assert.IsType<System.Windows.Controls.Image>(((System.Windows.Controls.ContentControl)named("snapshot")).Content).Source);
        }

        /// <summary>Markup of a ComputedProperty behaviour on the element x:Name, its Value two-way on the element's Property.</summary>
        static string Computed(string name, string property, string converter, string element = "TextBlock", string attributes = "")
        {
            return "<" + element + " x:Name='" + name + "' " + attributes + "><i:Interaction.Behaviors><comp:ComputedProperty ViewModel='{Binding}' Value='{Binding " + property + ", ElementName=" + name
                + ", Mode=TwoWay}'><comp:ComputedProperty.Converter>" + converter + "</comp:ComputedProperty.Converter></comp:ComputedProperty></i:Interaction.Behaviors></" + element + ">";
        }

        [Fact]
        public void TableConvertersFollowFrozenColumnsPageHeightAndTreeDepth()
        {
            // The table has 1 left frozen column, rows of 25 pixels, 100 rows in all and an offset
            // of 95. Columns A and B are hidable and C is not. The single cell's field carries a
            // tree item of depth 2.
            FrameworkElement root = Load(@"<StackPanel.Resources><table:TreeItemDepthConverter x:Key='depth'/></StackPanel.Resources>
                <StackPanel.DataContext><vm:Table AllowFrozenColumns='True' LeftFrozenColumnCount='1' ActualRowHeight='25' ArraySize='100' ArrayOffset='95'><vm:Table.Columns>
                    <vm:TableColumn Header='A' IsHidable='True' DisplayIndex='0'/><vm:TableColumn Header='B' IsHidable='True' DisplayIndex='1'/><vm:TableColumn Header='C' DisplayIndex='2'/></vm:Table.Columns>
                    <vm:Table.Rows><vm:TableRow><vm:TableCell><vm:ActiveField Value='Ann'><vm:TableTreeItemField Depth='2'/></vm:ActiveField></vm:TableCell></vm:TableRow></vm:Table.Rows></vm:Table></StackPanel.DataContext>"
                + Computed("count", "Tag", "<table:VisibleFrozenColumnCountConverter Position='Left'/>") + Computed("page", "Tag", "<table:TablePageSizeConverter/>")
                + Computed("sepA", "Visibility", "<table:FrozenSeparatorVisibilityConverter Position='Left'/>", "Border", "DataContext='{Binding Columns[0]}'")
                + Computed("sepB", "Visibility", "<table:FrozenSeparatorVisibilityConverter Position='Left'/>", "Border", "DataContext='{Binding Columns[1]}'")
                + Computed("toggleA", "Tag", "<table:TableColumnCanToggleVisibilityConverter/>", "Border", "DataContext='{Binding Columns[0]}'")
                + Computed("toggleC", "Tag", "<table:TableColumnCanToggleVisibilityConverter/>", "Border", "DataContext='{Binding Columns[2]}'")
                + "<Border x:Name='indent' Margin='{Binding Rows[0].Cells[0], Converter={StaticResource depth}, ConverterParameter=10}'/>");
            Func<string, object> named = root.FindName;
            Table table = (Table)root.DataContext;
            // VisibleFrozenColumnCountConverter with Position Left reports LeftFrozenColumnCount,
            // which is 1 here.
            Assert.Equal(1, ((FrameworkElement)named("count")).Tag);
            // With one frozen column, the separator is expected on column A, the last frozen
            // column.
            Assert.Equal(Visibility.Visible, ((UIElement)named("sepA")).Visibility);
            // Column A is hidable and C is not, so only A is expected to be able to toggle its
            // visibility.
            Assert.Equal(true, ((FrameworkElement)named("toggleA")).Tag);
            Assert.Equal(false, ((FrameworkElement)named("toggleC")).Tag);
            // Changing the view model after load must re-run the converters. With two frozen
            // columns the count becomes 2, and the separator moves from A to B.
            table.LeftFrozenColumnCount = 2;
            Assert.Equal(2, ((FrameworkElement)named("count")).Tag);
            Assert.Equal(Visibility.Collapsed, ((UIElement)named("sepA")).Visibility);
            Assert.Equal(Visibility.Visible, ((UIElement)named("sepB")).Visibility);
            ((FrameworkElement)named("page")).Tag = 250.0;
            // Writing a height of 250 back through TablePageSizeConverter gives 250 / 25 = 10 rows
            // a page. The offset of 95 then leaves only 5 of the 100 rows, so it is expected to
            // drop to 100 − 10 = 90.
            Assert.Equal(10, table.ArrayPageSize);
            Assert.Equal(90, table.ArrayOffset);
            // TreeItemDepthConverter multiplies the tree depth by ConverterParameter and puts the
            // result in the left margin: 2 × 10 = 20.
            Assert.Equal(new Thickness(20, 0, 0, 0), ((FrameworkElement)named("indent")).Margin);
        }

        /// <summary>Markup of an element whose DecorationStylesBehavior takes its state from a resolver with the converter.</summary>
        static string Decorated(string name, string attributes, string converter)
        {
            return "<Border x:Name='" + name + "' " + attributes + "><i:Interaction.Behaviors><comp:DecorationStylesBehavior Styles='{StaticResource styles}'><comp:DecorationStylesBehavior.Setters><ResourceDictionary>"
                + "<comp:DecorationStyleSetter x:Key='Mark' TargetProperty='Tag'/></ResourceDictionary></comp:DecorationStylesBehavior.Setters><comp:DecorationStylesBehavior.StateResolver><comp:DecorationStylesStateResolver ViewModel='{Binding DataContext, ElementName=" + name + "}'>"
                + "<comp:DecorationStylesStateResolver.Converter>" + converter + "</comp:DecorationStylesStateResolver.Converter></comp:DecorationStylesStateResolver></comp:DecorationStylesBehavior.StateResolver></comp:DecorationStylesBehavior></i:Interaction.Behaviors></Border>";
        }

        [Fact]
        public void StateResolversDecorateFormFieldsAndTablesByTheirState()
        {
            // In the styles, Mark is plain by default, typing for the selector input and striped
            // for even. Flag is always on. The form and table view models are only resources at
            // load time and are assigned below.
            FrameworkElement root = Load(@"<StackPanel.Resources><vm:DecorationStyles x:Key='styles'><vm:DecorationStyle Name='Mark'><vm:DecorationValue Value='plain'/><vm:DecorationValue Selector='input' Value='typing'/>
                    <vm:DecorationValue Selector='even' Value='striped'/></vm:DecorationStyle><vm:DecorationStyle Name='Flag'><vm:DecorationValue Value='on'/></vm:DecorationStyle></vm:DecorationStyles><vm:FormField x:Key='form' IsEnabled='True'/>
                    <vm:Table x:Key='table' IsEnabled='True' IsEditable='True' ArrayOffset='0'><vm:Table.Columns><vm:TableColumn Header='A' IsSelectable='True' DisplayIndex='0'/></vm:Table.Columns>
                    <vm:Table.Rows><vm:TableRow><vm:TableCell><vm:ActiveField Value='Ann'/></vm:TableCell></vm:TableRow><vm:TableRow><vm:TableCell><vm:ActiveField Value='Bob'/></vm:TableCell></vm:TableRow></vm:Table.Rows></vm:Table></StackPanel.Resources>"
                + Decorated("field", "", "<comp:DecoratedFormFieldElementStateConverter/>")
                + Decorated("table", "", "<table:DecoratedTableElementStateConverter/>")
                + Decorated("row", "DataContext='{Binding Rows[1]}'", "<table:DecoratedTableRowElementStateConverter TableElementState='display'/>")
                + Decorated("cell", "DataContext='{Binding Rows[0].Cells[0]}'", "<table:DecoratedTableCellElementStateConverter RowState='RowSelected'/>")
                + "<Border x:Name='late'><i:Interaction.Behaviors><comp:DecorationStylesBehavior Styles='{StaticResource styles}'><comp:DecorationStyleSetter x:Key='Mark' TargetProperty='Tag'/></comp:DecorationStylesBehavior></i:Interaction.Behaviors></Border>"
                + "<Border x:Name='outer'><i:Interaction.Behaviors><comp:DecorationStylesBehavior Styles='{StaticResource styles}' ElementState='input:active'><comp:DecorationStyleSetter x:Key='Flag' TargetProperty='Tag' Selector='input:active'/></comp:DecorationStylesBehavior></i:Interaction.Behaviors><StackPanel x:Name='inners'>"
                + "<Border x:Name='inner1'><i:Interaction.Behaviors><comp:DecorationStylesBehavior Styles='{StaticResource styles}' PreventOverwriting='True'><comp:DecorationStyleSetter x:Key='Flag' TargetProperty='Tag'/></comp:DecorationStylesBehavior></i:Interaction.Behaviors></Border>"
                + "<Border x:Name='inner2'><i:Interaction.Behaviors><comp:DecorationStylesBehavior Styles='{StaticResource styles}' PreventOverwriting='True'><comp:DecorationStyleSetter x:Key='Flag' TargetProperty='Tag'/></comp:DecorationStylesBehavior></i:Interaction.Behaviors></Border></StackPanel></Border>");
            Func<string, FrameworkElement> named = n => (FrameworkElement)root.FindName(n);
            Func<string, DecorationStylesBehavior> behavior = n => (DecorationStylesBehavior)System.Windows.Interactivity.Interaction.GetBehaviors(named(n))[0];
            // The view models come after the view, once the behaviours have asked their resolvers.
            root.DataContext = root.Resources["table"];
            // Assigning the form to the Border re-runs its resolver through the ElementName
            // binding on DataContext.
            named("field").DataContext = root.Resources["form"];
            Assert.Equal("input:active", behavior("field").ElementState);
            // An enabled form field resolves to input:active, and Mark's value for the selector
            // input wins over the default.
            Assert.Equal("typing", named("field").Tag);
            ((FormField)named("field").DataContext).IsEnabled = false;
            // Disabling the form is expected to give inactive, and Mark falls back to plain, its
            // value without a selector.
            Assert.Equal("inactive", behavior("field").ElementState);
            Assert.Equal("plain", named("field").Tag);
            // The table is enabled and editable, so it is expected to resolve to input:active as
            // well.
            Assert.Equal("input:active", behavior("table").ElementState);
            // Rows[1] with ArrayOffset 0 is expected to count as even, and its converter's
            // TableElementState display is put first, so Mark picks striped.
            Assert.Equal("display:even", behavior("row").ElementState);
            Assert.Equal("striped", named("row").Tag);
            // A cell whose converter sees RowState RowSelected in a selectable column is expected
            // to resolve to active.
            Assert.Equal("active", behavior("cell").ElementState);
            // A resolver set after the first sync decorates by its state, and follows it.
            FormField late = new FormField { IsEnabled = true };
            // The behaviour named late was loaded with no resolver. Assigning one now must
            // decorate at once from the resolver's state and then follow the view model's changes.
            behavior("late").StateResolver = new DecorationStylesStateResolver { Converter = new DecoratedFormFieldElementStateConverter(), ViewModel = late };
            Assert.Equal("typing", named("late").Tag);
            late.IsEnabled = false;
            Assert.Equal("plain", named("late").Tag);
            // A setter's selector of several keywords in any order; the fields that do not overwrite
            // their ancestor's style take it once the ancestor's ends, and an unloaded one no longer.
            Assert.Equal("on", named("outer").Tag);
            behavior("inner1").ElementState = "display";
            behavior("inner2").ElementState = "display";
            // While outer holds Flag, inner2 does not overwrite it and keeps no Tag of its own.
            Assert.Null(named("inner2").Tag);
            // The state input alone no longer satisfies outer's selector, so outer's Tag clears
            // and both inner boxes, which do not overwrite their ancestor's style, take on.
            behavior("outer").ElementState = "input";
            Assert.Null(named("outer").Tag);
            Assert.Equal("on", named("inner1").Tag);
            Assert.Equal("on", named("inner2").Tag);
            ((Panel)named("inners")).Children.Remove(named("inner1"));
            // Removing inner1 from the panel unloads it. Its own Tag must then survive outer's
            // state changing to active:input, which matches the setter's selector again with the
            // keywords reversed.
            named("inner1").Tag = "own";
            behavior("outer").ElementState = "active:input";
            Assert.Equal("own", named("inner1").Tag);
        }

        [Fact]
        public void FieldConvertersShowComboBoxEditAndMenuValues()
        {
            FrameworkElement root = Load(@"<StackPanel.Resources><vm:ActiveField x:Key='combo' Value='fr'><vm:ComboBox><vm:SelectableItem Value='fr' Text='France'/><vm:SelectableItem Value='it' Text='Italia'/></vm:ComboBox></vm:ActiveField>
                    <vm:ActiveField x:Key='amount' Value='1'><vm:Edit IsNumeric='True'/></vm:ActiveField><vm:ActiveField x:Key='name' Value='Ann'><vm:Edit Justify='Center'/></vm:ActiveField>
                    <vm:ActionViewGroup x:Key='menu'><vm:ActionViewItem><vm:ActionViewItem.Header><vm:ActionView><vm:ActionView.Image><vm:Image Uri='http://host/a.png'/></vm:ActionView.Image></vm:ActionView></vm:ActionViewItem.Header></vm:ActionViewItem></vm:ActionViewGroup><vm:ActionViewGroup x:Key='bare'><vm:ActionViewItem/></vm:ActionViewGroup></StackPanel.Resources>"
                + Computed("selected", "Tag", "<comp:ComboBoxSelectedItemConverter/>", "Border", "DataContext='{StaticResource combo}'")
                + Computed("text", "Tag", "<comp:ComboBoxTextConverter/>", "Border", "DataContext='{StaticResource combo}'")
                + Computed("widest", "Tag", "<comp:ComboBoxLengthiestTextConverter/>", "Border", "DataContext='{StaticResource combo}'")
                + Computed("amount", "Tag", "<comp:EditTextAlignmentConverter/>", "Border", "DataContext='{StaticResource amount}'")
                + Computed("name", "Tag", "<comp:EditTextAlignmentConverter/>", "Border", "DataContext='{StaticResource name}'")
                + Computed("header", "Visibility", "<comp:MenuGroupHeaderImageVisibilityConverter/>", "Border", "DataContext='{StaticResource menu}'")
                + Computed("bare", "Visibility", "<comp:MenuGroupHeaderImageVisibilityConverter/>", "Border", "DataContext='{StaticResource bare}'"));
            Func<string, FrameworkElement> named = n => (FrameworkElement)root.FindName(n);
            ActiveField combo = (ActiveField)root.Resources["combo"];
            BELSATEC.ViewModels.ComboBox list = (BELSATEC.ViewModels.ComboBox)combo.Widget;
            // ComboBoxSelectedItemConverter is expected to return the very SelectableItem whose
            // Value equals the field's, not a copy.
            Assert.Same(list.Items[0], named("selected").Tag);
            Assert.Equal("France", named("text").Tag);
            // France and Italia are both 6 characters long, and France is expected, so the first
            // item keeps the lead on a tie.
            Assert.Equal("France", named("widest").Tag);
            // Writing an item back sets the field to that item's Value. Writing a text back, two
            // lines down, sets the field to the Value of the item with that text.
            named("selected").Tag = list.Items[1];
            Assert.Equal("it", combo.Value);
            Assert.Equal("Italia", named("text").Tag);
            named("text").Tag = "France";
            Assert.Equal("fr", combo.Value);
            // Adding to Items after load must re-run the lengthiest text converter: Deutschland
            // has 11 characters, more than 6.
            list.Items.Add(new SelectableItem { Value = "de", Text = "Deutschland" });
            Assert.Equal("Deutschland", named("widest").Tag);
            // A numeric edit is expected to align right. An edit with an explicit Justify keeps
            // it.
            Assert.Equal(TextAlignment.Right, named("amount").Tag);
            Assert.Equal(TextAlignment.Center, named("name").Tag);
            // The header image of the group's item decides the visibility: an image gives Visible,
            // and an item without a header gives Collapsed.
            Assert.Equal(Visibility.Visible, named("header").Visibility);
            Assert.Equal(Visibility.Collapsed, named("bare").Visibility);
        }

        [Fact]
        public void NumericFilterTabKeyAndDatePickersKeepTheirFieldsText()
        {
            // Each radio button's DataContext is the matching item of the form field's RadioGroup.
            // Its ComputedProperty binds GroupName two-way through RadioButtonGroupNameConverter,
            // which is what must put both buttons in one group.
            Func<string, int, string> radio = (n, i) => "<RadioButton x:Name='" + n + "' DataContext='{Binding Widget.Items[" + i + "]}'><i:Interaction.Behaviors><comp:ComputedProperty ViewModel='{Binding}' Value='{Binding GroupName, ElementName=" + n
                + ", Mode=TwoWay}'><comp:ComputedProperty.Converter><comp:RadioButtonGroupNameConverter/></comp:ComputedProperty.Converter></comp:ComputedProperty></i:Interaction.Behaviors></RadioButton>";
            // The db field's two-digit year is computed as (current year + 60) mod 100, which has
            // the same two digits as the current year − 40, since the two years differ by exactly
            // 100. The test expects Century C to resolve it to that past year.
            FrameworkElement root = Load(@"<comp:TextBox x:Name='count'><i:Interaction.Behaviors><comp:TextBoxNumericFilter x:Name='numeric' Value='5' IsEnabled='True'/></i:Interaction.Behaviors></comp:TextBox>
                <comp:TextBox x:Name='notes'><i:Interaction.Triggers><i:EventTrigger EventName='KeyDown'><comp:TextBoxAcceptsKeyAction Key='Tab'/></i:EventTrigger></i:Interaction.Triggers></comp:TextBox>
                <DatePicker x:Name='formatted'><i:Interaction.Behaviors><comp:DatePickerValueSync/></i:Interaction.Behaviors><DatePicker.DataContext><vm:ActiveField Value='Dec 25/24'><vm:DateEdit Format='mmm dd/yy' Century='R'/></vm:ActiveField></DatePicker.DataContext></DatePicker>
                <DatePicker x:Name='db'><i:Interaction.Behaviors><comp:DatePickerValueSync/></i:Interaction.Behaviors><DatePicker.DataContext><vm:ActiveField Value='25.12." + (DateTime.Now.Year + 60) % 100 + @"'><vm:DateEdit DbDate='DMY4.' Century='C'/></vm:ActiveField></DatePicker.DataContext></DatePicker>
                <DatePicker x:Name='year'><i:Interaction.Behaviors><comp:DatePickerValueSync/></i:Interaction.Behaviors><DatePicker.DataContext><vm:ActiveField Value='25.12.2024'><vm:DateEdit Format='dd.mm.y' Century='R'/></vm:ActiveField></DatePicker.DataContext></DatePicker>
                <StackPanel><StackPanel.DataContext><vm:FormField><vm:RadioGroup><vm:SelectableItem Value='s'/><vm:SelectableItem Value='m'/></vm:RadioGroup></vm:FormField></StackPanel.DataContext>"
                + radio("small", 0) + radio("medium", 1) + "</StackPanel>");
            System.Windows.Controls.TextBox count = (System.Windows.Controls.TextBox)root.FindName("count");
            // The filter's initial Value 5 is expected to show as the box's text.
            Assert.Equal("5", count.Text);
            // With the 5 selected, typing 1 replaces it, and 2 follows it. The x is refused by the
            // numeric filter, so the text stays 12, and the filter's Value follows it as the
            // number 12.
            count.Select(0, 1);
            foreach (string key in new[] { "1", "2", "x" })
                count.SelectedText = key;
            Assert.Equal("12", count.Text);
            Assert.Equal(12, ((TextBoxNumericFilter)root.FindName("numeric")).Value);
            // Taken off the page, the box is no longer filtered.
            ((Panel)root).Children.Remove(count);
            // Once the box is off the live tree, its text no longer reaches the filter's Value,
            // which keeps 12.
            count.Text = "7";
            Assert.Equal(12, ((TextBoxNumericFilter)root.FindName("numeric")).Value);
            // The buttons of a radio group check one at a time.
            RadioButton small = (RadioButton)root.FindName("small");
            small.IsChecked = true;
            ((RadioButton)root.FindName("medium")).IsChecked = true;
            // Checking medium after small must uncheck small, which holds only if the converter
            // gave both buttons the same GroupName.
            Assert.False(small.IsChecked);
            System.Windows.Controls.TextBox notes = (System.Windows.Controls.TextBox)root.FindName("notes");
            // RaiseRoutedEvent invokes the trigger's handler on notes. TextBoxAcceptsKeyAction is
            // expected to insert a tab character and mark the key handled.
            KeyEventArgs tab = new KeyEventArgs(Key.Tab);
            notes.RaiseRoutedEvent(UIElement.KeyDownEvent, tab);
            Assert.Equal("\t", notes.Text);
            Assert.True(tab.Handled);
            DatePicker formatted = (DatePicker)root.FindName("formatted"), db = (DatePicker)root.FindName("db");
            // Century R with the two-digit year 24 is expected to land in the current century:
            // (current year / 100) × 100 + 24.
            Assert.Equal(new DateTime(DateTime.Now.Year / 100 * 100 + 24, 12, 25), formatted.SelectedDate);
            Assert.Equal(new DateTime(DateTime.Now.Year - 40, 12, 25), db.SelectedDate);
            // Choose sets the pickers' dates, and Pump lets DatePickerValueSync write them back.
            // Each field is written in its own format: mmm dd/yy gives Mar 07/25, and DbDate DMY4.
            // gives day, month and four-digit year separated by dots.
            formatted.Choose(new DateTime(2025, 3, 7));
            db.Choose(new DateTime(2025, 3, 7));
            Pump();
            Assert.Equal("Mar 07/25", ((ActiveField)formatted.DataContext).Value);
            Assert.Equal("07.03.2025", ((ActiveField)db.DataContext).Value);
            // A one-letter year is written whole; a picker loaded again follows its field again.
            DatePicker year = (DatePicker)root.FindName("year");
            year.Choose(new DateTime(2025, 3, 7));
            Pump();
            Assert.Equal("07.03.2025", ((ActiveField)year.DataContext).Value);
            // Unloading and loading again must resubscribe the picker, so a later change of the
            // field's value still reaches SelectedDate.
            root.SetLive(false);
            root.SetLive(true);
            ((ActiveField)formatted.DataContext).Value = "Jan 02/23";
            Assert.Equal(new DateTime(DateTime.Now.Year / 100 * 100 + 23, 1, 2), formatted.SelectedDate);
        }

        [Fact]
        public void HtmlBecomesRichTextXamlAndComesBackAsHtml()
        {
            bool ok = false;
            // Convert reports success through its ref argument. The expected XAML puts plain text
            // in Runs and wraps the bold part in a Span with FontWeight Bold.
            string xaml = new Html2XamlConverter().Convert("<p>Hello <b>world</b></p><ul><li>two &amp; three</li></ul>", ref ok);
            Assert.True(ok);
            Assert.Contains("<Paragraph><Run Text=\"Hello \"/><Span FontWeight=\"Bold\"><Run Text=\"world\"/></Span></Paragraph>", xaml);
            string html = new Xaml2HtmlConverter().Convert(xaml);
            // Going back, bold comes out as a span with font-weight:600, and the escaped ampersand
            // stays escaped.
            Assert.Contains("<p >Hello <span style=\" font-weight:600;\">world</span>", html);
            Assert.Contains("two &amp; three", html);
            // Setting the box's Text is expected to produce the same XAML as the converter.
            // Reading Text back gives the round-tripped HTML, not the string first assigned.
            BELSATEC.Components.RichTextBox box = new BELSATEC.Components.RichTextBox { Text = "<p>Hello <b>world</b></p><ul><li>two &amp; three</li></ul>" };
            Assert.Equal(xaml, box.Xaml);
            Assert.Equal(html, box.Text);
            // An escaped ampersand inside an href must stay escaped through both conversions.
            xaml = new Html2XamlConverter().Convert("<p><a href=\"http://x.example/?a=1&amp;b=2\">link</a></p>", ref ok);
            html = new Xaml2HtmlConverter().Convert(xaml);
            Assert.Contains("href=\"http://x.example/?a=1&amp;b=2\"", html);
            Assert.Contains(">link</a>", html);
            // A div or heading after text ends its paragraph, a heading keeps its text, an outer ordered list numbers on after a nested one, a script's text is dropped.
            xaml = new Html2XamlConverter().Convert("intro<div>Block</div>and<h2>Title</h2><ol><li>one<ul><li>sub</li></ul></li><li>two</li></ol><p>a<script>x()</script>b</p>", ref ok);
            Assert.Contains("<Paragraph><Run Text=\"intro\"/></Paragraph><Paragraph><Span><Run Text=\"Block\"/></Span></Paragraph><Paragraph><Run Text=\"and\"/></Paragraph><Paragraph><Run FontWeight=\"Bold\" FontSize=\"16\" Text=\"Title\" /></Paragraph>", xaml);
            // The ol's second item is expected to be numbered 2 even though a nested ul sits
            // between its items.
            Assert.Contains("<Run Text=\"2. \"/><Run Text=\"two\"/>", xaml);
            Assert.Contains("<Paragraph><Run Text=\"a\"/><Run Text=\"b\"/></Paragraph></Section>", xaml);
            // A Run's text given as content is kept along with what follows; the size is valid CSS and the colour drops XAML's leading alpha.
            html = new Xaml2HtmlConverter().Convert("<Section><Paragraph><Run FontSize=\"12\" Foreground=\"#FF0000FF\" Text=\"blue\"/><Run>next</Run></Paragraph><Paragraph><Run Text=\"more\"/></Paragraph></Section>");
            Assert.Contains("font-size:12pt;", html);
            Assert.Contains("color:#0000FF\">blue</span>next</p>", html);
            Assert.Contains("more", html);
            // The toolbar buttons are the template's.
            FrameworkElement root = Load("<comp:RichTextBox x:Name='rich'><comp:RichTextBox.Template><ControlTemplate TargetType='comp:RichTextBox'><Button x:Name='btnBold'/></ControlTemplate></comp:RichTextBox.Template></comp:RichTextBox>");
            BELSATEC.Components.RichTextBox rich = (BELSATEC.Components.RichTextBox)root.FindName("rich");
            ((Button)VisualTreeHelper.GetChild(rich, 0)).PerformClick();
            // Clicking it is expected to make the current selection bold.
            Assert.Equal(FontWeights.Bold, rich.Selection.GetPropertyValue(System.Windows.Documents.Inline.FontWeightProperty));
        }

        [Fact]
        public void MouseTriggersHandleTheirEventsAndThreeStateBoxesCycle()
        {
            // The table allows several rows to be selected. Its first row is unselected and its
            // second already selected, and each Border below is bound to one of them. The
            // three-state box starts checked.
            FrameworkElement root = Load(@"<StackPanel.Resources><vm:Table x:Key='table' MultiRowSelection='True'><vm:Table.Rows><vm:TableRow/><vm:TableRow IsSelected='True'/></vm:Table.Rows></vm:Table></StackPanel.Resources>
                <TextBlock x:Name='target' Text='idle'/>
                <Border x:Name='area'><i:Interaction.Triggers><comp:DoubleClickTrigger><comp:SetPropertyAction Property='{Binding Text, ElementName=target, Mode=TwoWay}' Value='double'/></comp:DoubleClickTrigger></i:Interaction.Triggers></Border>
                <Border x:Name='row' DataContext='{Binding Rows[0], Source={StaticResource table}}'><i:Interaction.Triggers><table:RowClickTrigger Model='{Binding}'><comp:RoutedEventHandledAction/></table:RowClickTrigger></i:Interaction.Triggers></Border>
                <Border x:Name='selected' DataContext='{Binding Rows[1], Source={StaticResource table}}'><i:Interaction.Triggers><table:RowClickTrigger Model='{Binding}'><comp:RoutedEventHandledAction/></table:RowClickTrigger></i:Interaction.Triggers></Border>
                <CheckBox x:Name='box' IsThreeState='True' IsChecked='True'><i:Interaction.Behaviors><comp:GeneroClickOrder/></i:Interaction.Behaviors></CheckBox>
                <comp:TableRowControl x:Name='plain' DataContext='text'/>");
            Func<string, UIElement> named = n => (UIElement)root.FindName(n);
            // A mouse move between two presses is expected to break the pair, so the first two
            // presses give no double click.
            named("area").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            named("area").RaiseRoutedEvent(UIElement.MouseMoveEvent, new MouseEventArgs());
            named("area").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            Assert.Equal("idle", ((TextBlock)named("target")).Text);
            // The third press pairs with the second, which had no move after it, so the action
            // sets the target's text.
            named("area").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            Assert.Equal("double", ((TextBlock)named("target")).Text);
            MouseButtonEventArgs down = new MouseButtonEventArgs(), up = new MouseButtonEventArgs();
            // On an unselected row the trigger fires on the press, and RoutedEventHandledAction
            // marks the press handled.
            named("row").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, down);
            Assert.True(down.Handled);
            down = new MouseButtonEventArgs();
            // On a row that is already selected, the press is expected to stay unhandled and the
            // release to be handled, so the trigger fires on the release instead.
            named("selected").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, down);
            named("selected").RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, up);
            Assert.False(down.Handled);
            Assert.True(up.Handled);
            ToggleButton box = (ToggleButton)named("box");
            // Starting from checked, GeneroClickOrder is expected to make clicks run checked,
            // unchecked, indeterminate, checked. The value is read only after Pump so that queued
            // work has run.
            foreach (bool? expected in new bool?[] { false, null, true })
            {
                box.PerformClick();
                Pump();
                Assert.Equal(expected, box.IsChecked);
            }
            // A row control without a row keeps its state under the mouse.
            named("plain").RaiseRoutedEvent(UIElement.MouseEnterEvent, new MouseEventArgs());
            // The row control's DataContext is a plain string, not a row, so a mouse enter is
            // expected to leave RowState at RowNone.
            Assert.Equal(TableRowState.RowNone, ((TableRowControl)named("plain")).RowState);
            // Unloading ends the triggers' subscriptions, the double click's timer windows with them;
            // loading again starts the row's and the box's again.
            root.SetLive(false);
            // The Pump between unloading and loading again runs whatever the unload queued before
            // the tree goes live once more.
            Pump();
            root.SetLive(true);
            down = new MouseButtonEventArgs();
            named("row").RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, down);
            // The row's trigger handles presses again after loading, so the triggers are
            // subscribed afresh.
            Assert.True(down.Handled);
            box.PerformClick();
            // The last cycle above ended checked, so this click is expected to give unchecked at
            // once, without a Pump.
            Assert.Equal(false, box.IsChecked);
        }

        [Fact]
        public void RadioGroupFocusArrowKeysChildWindowAndVisualStateFollowTheirBindings()
        {
            FrameworkElement root = Load(@"<StackPanel x:Name='group'><i:Interaction.Triggers><i:EventTrigger EventName='Loaded'><comp:RadioGroupDispatchFocus/></i:EventTrigger>
                    <i:EventTrigger EventName='KeyDown'><comp:RadioGroupKeyboardNavigation IsExclusiveSelection='True'/></i:EventTrigger></i:Interaction.Triggers>
                    <RadioButton x:Name='a'/><RadioButton x:Name='b' IsChecked='True'/><RadioButton x:Name='c'/></StackPanel>
                <Border><i:Interaction.Behaviors><comp:ChildWindowOpener x:Name='opener'><ChildWindow x:Name='dialog' Title='Hello'/></comp:ChildWindowOpener></i:Interaction.Behaviors></Border>
                <TextBox x:Name='state' Text='Warn'/>
                <ContentControl x:Name='control'><TextBlock><i:Interaction.Behaviors><comp:VisualStateSelector State='{Binding Text, ElementName=state}'/></i:Interaction.Behaviors></TextBlock></ContentControl>");
            Func<string, object> named = root.FindName;
            // The Loaded trigger's RadioGroupDispatchFocus is expected to focus the checked button
            // b.
            Assert.Same(named("b"), FocusManager.GetFocusedElement());
            // A Down key on b is expected to move focus to the next button c, check it because
            // selection is exclusive, and mark the key handled.
            KeyEventArgs down = new KeyEventArgs(Key.Down);
            ((UIElement)named("b")).RaiseRoutedEvent(UIElement.KeyDownEvent, down);
            Assert.Same(named("c"), FocusManager.GetFocusedElement());
            Assert.True(((RadioButton)named("c")).IsChecked);
            Assert.True(down.Handled);
            // Opening through the opener shows the dialog, and closing the dialog must reset the
            // opener's IsOpen.
            ChildWindow dialog = (ChildWindow)named("dialog");
            ((ChildWindowOpener)named("opener")).IsOpen = true;
            Assert.True(dialog.IsOpen);
            dialog.Close();
            Assert.False(((ChildWindowOpener)named("opener")).IsOpen);
            // The VisualStateSelector sits on the TextBlock, but the states are expected on the
            // enclosing ContentControl. Changing the bound text moves the control to the new
            // state.
            Control control = (Control)named("control");
            Assert.Equal("Warn", ((System.Collections.Generic.Dictionary<string, string>)control.GetValue(VisualStateManager.CurrentStatesProperty))["Warn"]);
            ((System.Windows.Controls.TextBox)named("state")).Text = "Calm";
            Assert.Equal("Calm", ((System.Collections.Generic.Dictionary<string, string>)control.GetValue(VisualStateManager.CurrentStatesProperty))["Calm"]);
            // A bound focus service loaded again still gives its control the flipped focus.
            if (FocusServiceLocator.Current == null)
                new FocusServiceLocator();
            // The FocusServiceLocator is created only when Current is null, so it is not replaced
            // when one is already there. The loaded tree's DataContext is the view-model
            // FocusService that the component binds to.
            FrameworkElement served = Load(@"<TextBox x:Name='served'><i:Interaction.Behaviors><comp:FocusService ViewModel='{Binding}'/></i:Interaction.Behaviors><TextBox.DataContext><vm:FocusService/></TextBox.DataContext></TextBox>");
            served.SetLive(false);
            served.SetLive(true);
            BELSATEC.ViewModels.FocusService.FlipFocus();
            Assert.Same(served.FindName("served"), FocusManager.GetFocusedElement());
            ((BELSATEC.ViewModels.FocusService)((FrameworkElement)served.FindName("served")).DataContext).Detach();
        }

        [Fact]
        public void RefusedActionAlertIsRaisedAgainOnceLoadedAgain()
        {
            // The handler counts how often the control raises UnvalidatedServerActions.
            FrameworkElement root = Load("<comp:InvalidServerActionControl x:Name='alert'/>");
            int raised = 0;
            ((InvalidServerActionControl)root.FindName("alert")).UnvalidatedServerActions += (s, e) => raised++;
            root.SetLive(false);
            root.SetLive(true);
            // The queue raises its event as when the server refuses an action.
            BELSATEC.ViewModels.ServerActions.ServerActionQueue queue = BELSATEC.ViewModels.ServerActions.ServerActionQueue.Current;
            ((Delegate)typeof(BELSATEC.ViewModels.ServerActions.ServerActionQueue).GetField("UnvalidatedServerActions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(queue))?
                .DynamicInvoke(queue, new BELSATEC.ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventArgs(1));
            // The queue's private UnvalidatedServerActions field is read by reflection and invoked
            // once. The ?. skips the call when no one has subscribed, and raised then stays 0.
            // Exactly 1 shows that after unloading and loading again the control is subscribed
            // once, neither dropped nor added twice.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void ServedFormWithComponentsFiltersClicksAndShowsTheServedGif()
        {
            using (HostSession host = _fixture.Start("components"))
            {
                // Keys are sent only after the page shows the served GIF decoded as a 2×1 bitmap.
                host.WaitFor("Source=\"bitmap 2x1\"");
                // A letter where a digit goes and a character past the picture are refused.
                foreach (string key in new[] { "1", "x", "2", "a", "b", "c" })
                    host.Send("set code SelectedText " + key);
                // The keys go into the code box first. The 1 and 2 are kept and the x, where a
                // digit goes, is refused. The a and b come out as A and B after the separator, and
                // the c, past the end of the picture, is refused, which gives 12-AB.
                host.Send("click area");
                host.WaitFor("#status name=status Text=\"clicked\"");
                Assert.Contains("TextBox #code name=code Text=\"12-AB\"", host.LastPage);
                Assert.Contains("TextBlock #kind Text=\"complete\"", host.LastPage);
                // The log must show the GIF being requested from the server.
                Assert.Contains(_fixture.Server.Log, l => l.StartsWith("GET /files/dot.gif"));
                // A key refused before the text overwrites nothing; the next one overwrites a digit.
                int from = host.LineCount;
                // The LineCount is taken before these commands, so WaitFor only looks at output
                // that comes after them. At position 0, the x is refused and changes nothing, and
                // the 3 then overwrites the first digit, giving 32-AB.
                foreach (string command in new[] { "SelectionStart 0", "SelectedText x", "SelectedText 3" })
                    host.Send("set code " + command);
                host.WaitFor("TextBox #code name=code Text=\"32-AB\"", from);
            }
        }
    }
}
