// Stand-in for Silverlight's TextBlock, TextBox and the document inlines (Inline, Run).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Text reads the runs' texts while there are inlines; setting Text drops the inlines.
    /// </summary>
    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public TextBlock()
        {
            Inlines = new InlineCollection();
        }

        public string Text
        {
            get { return Inlines.Count > 0 ? string.Concat(Inlines.OfType<Run>().Select(r => r.Text)) : (string)GetValue(TextProperty) ?? string.Empty; }
            set { SetValue(TextProperty, value); }
        }

        public InlineCollection Inlines { get; private set; }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Inlines; }
        }

        /// <summary>
        /// Nothing is drawn, so text is measured plainly: FontSize * 0.6 a character and
        /// FontSize * 4/3 a line, rounded up.
        /// </summary>
        internal static Size TextSize(string text, double fontSize)
        {
            // Silverlight measures with the font's glyph metrics, but this estimate ignores
            // FontFamily and FontWeight.
            string[] lines = (text ?? string.Empty).Split('\n');

            return new Size(Math.Ceiling(lines.Max(l => l.Length) * fontSize * 0.6), lines.Length * Math.Ceiling(fontSize * 4 / 3));
        }

        /// <summary>
        /// availableSize and TextWrapping are not used here, so text never wraps to the width
        /// offered, unlike Silverlight's TextBlock with TextWrapping.Wrap.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return TextSize(Text, FontSize);
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBlock)d).Inlines.Clear();
        }
    }

    public partial class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty) ?? string.Empty; }
            set { SetValue(TextProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;

        // The text with the padding and border, or the template's size when larger.
        protected override Size MeasureOverride(Size availableSize)
        {
            Size text = TextBlock.TextSize(Text, FontSize), template = base.MeasureOverride(availableSize);
            Thickness p = Padding, b = BorderThickness;

            return new Size(Math.Max(template.Width, text.Width + p.Left + p.Right + b.Left + b.Right), Math.Max(template.Height, text.Height + p.Top + p.Bottom + b.Top + b.Bottom));
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = (TextBox)d;

            if (box.TextChanged != null)
            {
                box.TextChanged(box, new TextChangedEventArgs { OriginalSource = box });
            }
        }
    }
}

namespace System.Windows.Documents
{
    // Text in markup becomes a Run.
    [TypeConverter(typeof(TextConverter<Run>))]
    public abstract partial class Inline : DependencyObject
    {
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Inline), null);

        public string Name { get; set; }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static Run Parse(string text)
        {
            return new Run { Text = text };
        }
    }

    public sealed class InlineCollection : Collection<Inline>
    {
    }
}
