using System;
using System.IO;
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
    public class ComponentTests : IClassFixture<ServerFixture>
    {
        const string Namespaces = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'"
            + " xmlns:i='clr-namespace:System.Windows.Interactivity;assembly=System.Windows.Interactivity'"
            + " xmlns:comp='clr-namespace:BELSATEC.Components;assembly=BELSATEC.Components'"
            + " xmlns:vm='clr-namespace:BELSATEC.ViewModels;assembly=BELSATEC.ViewModels'";

        readonly Dispatcher _dispatcher = Dispatcher.Install();
        readonly ServerFixture _fixture;

        public ComponentTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Loads a StackPanel holding the markup, puts it in the live tree and runs what it queued.</summary>
        FrameworkElement Load(string markup)
        {
            FrameworkElement root = (FrameworkElement)XamlReader.Load("<StackPanel " + Namespaces + ">" + markup + "</StackPanel>");
            root.SetLive(true);
            Pump();
            return root;
        }

        void Pump()
        {
            while (_dispatcher.RunOne(0))
            {
            }
        }

        [Fact]
        public void ComputedPropertyShowsTheFieldValueAndWritesTheUsersChoiceBack()
        {
            FrameworkElement root = Load(@"<StackPanel.DataContext><vm:ActiveField Value='Y'><vm:ActiveField.Widget><vm:CheckBox ValueChecked='Y' ValueUnchecked='N'/></vm:ActiveField.Widget></vm:ActiveField></StackPanel.DataContext>
                <ToggleButton x:Name='box'><i:Interaction.Behaviors>
                    <comp:ComputedProperty ViewModel='{Binding}' Value='{Binding IsChecked, ElementName=box, Mode=TwoWay}'><comp:ComputedProperty.Converter><comp:CheckBoxIsCheckedConverter/></comp:ComputedProperty.Converter></comp:ComputedProperty>
                </i:Interaction.Behaviors></ToggleButton>");
            ToggleButton box = (ToggleButton)root.FindName("box");
            ActiveField field = (ActiveField)root.DataContext;
            Assert.True(box.IsChecked);
            box.IsChecked = false;
            Assert.Equal("N", field.Value);
            field.Value = "neither";
            Assert.Null(box.IsChecked);
        }

        [Fact]
        public void ConvertersOfBindingsInMarkupMapTheBoundValues()
        {
            FrameworkElement root = Load(@"<StackPanel.Resources><comp:SwitchConverter x:Key='switch'/><comp:ColorConverter x:Key='color'/></StackPanel.Resources>
                <TextBlock x:Name='mode' DataContext='Mobile' Text='{Binding Converter={StaticResource switch}, ConverterParameter=Mouse/Pointer|Mobile/Touch|Other}'/>
                <TextBlock x:Name='other' DataContext='Pen' Text='{Binding Converter={StaticResource switch}, ConverterParameter=Mouse/Pointer|Mobile/Touch|Other}'/>
                <TextBlock x:Name='colored' DataContext='HighlightText' Foreground='{Binding Converter={StaticResource color}}'/>");
            Assert.Equal("Touch", ((TextBlock)root.FindName("mode")).Text);
            Assert.Equal("Other", ((TextBlock)root.FindName("other")).Text);
            Assert.Equal(SystemColors.HighlightTextColor, ((SolidColorBrush)((TextBlock)root.FindName("colored")).Foreground).Color);
        }

        [Fact]
        public void InputFilterKeepsTypedTextToItsPictureAndShift()
        {
            FrameworkElement root = Load(@"<TextBox x:Name='code'><i:Interaction.Behaviors><comp:TextBoxInputFilter x:Name='filter' Picture='##-AA' Shift='Up' IsEnabled='True'/></i:Interaction.Behaviors></TextBox>");
            System.Windows.Controls.TextBox code = (System.Windows.Controls.TextBox)root.FindName("code");
            foreach (string key in new[] { "1", "x", "2", "a", "b", "c" })
            {
                code.SelectedText = key;
                Pump();
            }
            Assert.Equal("12-AB", code.Text);
            Assert.Equal("12-AB", ((TextBoxInputFilter)root.FindName("filter")).Value);
        }

        [Fact]
        public void HtmlBecomesRichTextXamlAndComesBackAsHtml()
        {
            bool ok = false;
            string xaml = new Html2XamlConverter().Convert("<p>Hello <b>world</b></p>", ref ok);
            Assert.True(ok);
            Assert.Contains("<Paragraph", xaml);
            Assert.Contains("world", xaml);
            string html = new Xaml2HtmlConverter().Convert(xaml);
            Assert.Contains("<p", html);
            Assert.Contains("world", html);
            BELSATEC.Components.RichTextBox box = new BELSATEC.Components.RichTextBox { Text = "<p>Hello <b>world</b></p>" };
            Assert.Equal(xaml, box.Xaml);
            Assert.Equal(html, box.Text);
        }

        [Fact]
        public void ClickTriggerRunsItsSetPropertyAction()
        {
            FrameworkElement root = Load(@"<TextBlock x:Name='target' Text='idle'/>
                <Border x:Name='area'><i:Interaction.Triggers><comp:MouseLeftButtonDownUpTrigger>
                    <comp:SetPropertyAction Property='{Binding Text, ElementName=target, Mode=TwoWay}' Value='clicked'/>
                </comp:MouseLeftButtonDownUpTrigger></i:Interaction.Triggers></Border>");
            UIElement area = (UIElement)root.FindName("area");
            area.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            Assert.Equal("idle", ((TextBlock)root.FindName("target")).Text);
            area.RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs());
            Assert.Equal("clicked", ((TextBlock)root.FindName("target")).Text);
        }

        [Fact]
        public void ImageConverterShowsTheFirstFrameOfAGif()
        {
            using (var gif = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(2, 1))
            {
                gif[0, 0] = new SixLabors.ImageSharp.PixelFormats.Rgba32(255, 0, 0, 255);
                gif[1, 0] = new SixLabors.ImageSharp.PixelFormats.Rgba32(0, 0, 255, 255);
                SixLabors.ImageSharp.ImageExtensions.SaveAsGif(gif, Path.Combine(AppContext.BaseDirectory, "component-test.gif"));
            }
            FrameworkElement root = Load(@"<Image x:Name='picture' Source='component-test.gif'><i:Interaction.Triggers><i:EventTrigger EventName='Loaded'><comp:ImageConverter/></i:EventTrigger></i:Interaction.Triggers></Image>");
            System.Windows.Controls.Image picture = (System.Windows.Controls.Image)root.FindName("picture");
            WriteableBitmap bitmap = Assert.IsType<WriteableBitmap>(picture.Source);
            Assert.Equal(2.0, picture.Width);
            Assert.Equal(1.0, picture.Height);
            Assert.Equal(new[] { unchecked((int)0xFFFF0000), unchecked((int)0xFF0000FF) }, bitmap.Pixels);
        }

        [Fact]
        public void ServedFormWithComponentsFiltersClicksAndShowsTheServedGif()
        {
            using (HostSession host = _fixture.Start("components"))
            {
                host.WaitFor("Source=\"bitmap 2x1\"");
                foreach (string key in new[] { "1", "2", "a", "b" })
                    host.Send("set code SelectedText " + key);
                host.Send("click area");
                host.WaitFor("#status name=status Text=\"clicked\"");
                Assert.Contains("TextBox #code name=code Text=\"12-AB\"", host.LastPage);
                Assert.Contains("TextBlock #kind Text=\"complete\"", host.LastPage);
                Assert.Contains(_fixture.Server.Log, l => l.StartsWith("GET /files/dot.gif"));
            }
        }
    }
}
