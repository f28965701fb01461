/*
 * Extends the platform RichTextBox with formatting buttons taken from its template and an
 * HTML-valued Text property. OnApplyTemplate looks up named template buttons and hooks each to a
 * handler that changes the selection's weight, style, underline, block alignment or font size,
 * then gives focus back to the editor. Setting Text runs the string through Html2XamlConverter
 * into Xaml; reading Text converts the current Xaml back with Xaml2HtmlConverter, or returns the
 * raw string when the last conversion did not succeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BELSATEC.Components
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public RichTextBox() : base() {}

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToolBarButtons();
        }

        /// <summary>
        /// Each button is optional: a template that lacks a name, or holds something other than a
        /// Button under it, just leaves that feature unhooked.
        /// </summary>
        private void AttachToolBarButtons()
        {
            attachBold(GetTemplateChild("btnBold") as Button);
            attachItalic(GetTemplateChild("btnItalic") as Button);
            attachUnderline(GetTemplateChild("btnUnderline") as Button);
            attachLeft(GetTemplateChild("btnLeft") as Button);
            attachCenter(GetTemplateChild("btnCenter") as Button);
            attachRight(GetTemplateChild("btnRight") as Button);
            attachJustify(GetTemplateChild("btnJustify") as Button);
            attachFontSizeDown(GetTemplateChild("btnFontSizeDown") as Button);
            attachFontSizeUp(GetTemplateChild("btnFontSizeUp") as Button);
        }

        private void attachBold(Button b)
        {
            if (b != null) 
                b.Click += new RoutedEventHandler(toggleBold);
        }

        private void attachItalic(Button b)
        {
            if (b != null) 
                b.Click += new RoutedEventHandler(toggleItalic);
        }

        private void attachUnderline(Button b)
        {
            if (b != null) 
                b.Click += new RoutedEventHandler(toggleUnderline);
        }

        private void attachLeft(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(setLeft);
        }

        private void attachCenter(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(setCenter);
        }

        private void attachRight(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(setRight);
        }

        private void attachJustify(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(setJustify);
        }

        private void attachFontSizeUp(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(increaseFontSize);
        }

        private void attachFontSizeDown(Button b)
        {
            if (b != null)
                b.Click += new RoutedEventHandler(decreaseFontSize);
        }

        /// <summary>
        /// The changed callback fires only when the new string differs from the stored one, so
        /// setting the same HTML again does not reconvert it.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                                        typeof(string),
                                        typeof(RichTextBox),
                                        new PropertyMetadata(null, InnerHtmlPropertyChanged));

        private string rawdata;
        /// <summary>
        /// Set by reference by Html2XamlConverter; decides whether Text is rebuilt from the Xaml or
        /// returned as the raw input.
        /// </summary>
        private bool convertOk;
        private static void InnerHtmlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Html2XamlConverter c = new Html2XamlConverter();
            RichTextBox me = d as RichTextBox;
            me.rawdata = e.NewValue as string;
            me.Xaml = c.Convert(me.rawdata, ref me.convertOk);
        }

        /// <summary>
        /// The getter ignores the stored dependency value and rebuilds the string on every read, so
        /// edits made in the box are included.
        /// </summary>
        public new string Text
        {
            get
            {
                return getHtml();
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private string getHtml()
        {
            if (convertOk)
            {
                Xaml2HtmlConverter c = new Xaml2HtmlConverter();
                return c.Convert(this.Xaml);
            }
            else
            {
                return rawdata;
            }
        }

        public void toggleBold(object sender, RoutedEventArgs e)
        {
            // Only a selection whose weight is exactly Normal becomes Bold; any other weight, or a
            // value that is not a FontWeight, is reset to Normal.
            if (Selection.GetPropertyValue(Inline.FontWeightProperty) is FontWeight && (FontWeight)Selection.GetPropertyValue(Inline.FontWeightProperty) == FontWeights.Normal)
                Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Bold);
            else
                Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Normal);
            // Clicking the toolbar button can take focus from the editor; this hands it back.
            Focus();
        }

        public void toggleItalic(object sender, RoutedEventArgs e)
        {
            if (Selection.GetPropertyValue(Inline.FontStyleProperty) is FontStyle && (FontStyle)Selection.GetPropertyValue(Inline.FontStyleProperty) == FontStyles.Normal)
                Selection.ApplyPropertyValue(Inline.FontStyleProperty, FontStyles.Italic);
            else
                Selection.ApplyPropertyValue(Inline.FontStyleProperty, FontStyles.Normal);
            Focus();
        }

        public void toggleUnderline(object sender, RoutedEventArgs e)
        {
            // A null decoration turns underline on; any other value, underline or not, clears
            // decorations.
            if (Selection.GetPropertyValue(Inline.TextDecorationsProperty) == null)
                Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
            else
                Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
            Focus();
        }

        public void setLeft(object sender, RoutedEventArgs e)
        {
            foreach (Block b in Blocks)
            {
                // A block is aligned when it overlaps the selection: its end is not before the
                // selection start and its start is not after the selection end, so a bare caret
                // aligns the block it sits in. Only top-level Blocks are checked.
                if ((b.ContentEnd.CompareTo(Selection.Start) >= 0) && (b.ContentStart.CompareTo(Selection.End) <= 0))
                {
                    b.TextAlignment = TextAlignment.Left;
                }
            }
            Focus();
        }

        public void setCenter(object sender, RoutedEventArgs e)
        {
            foreach (Block b in Blocks)
            {
                if ((b.ContentEnd.CompareTo(Selection.Start) >= 0) && (b.ContentStart.CompareTo(Selection.End) <= 0))
                {
                    b.TextAlignment = TextAlignment.Center;
                }
            }
            Focus();
        }

        public void setRight(object sender, RoutedEventArgs e)
        {
            foreach (Block b in Blocks)
            {
                if ((b.ContentEnd.CompareTo(Selection.Start) >= 0) && (b.ContentStart.CompareTo(Selection.End) <= 0))
                {
                    b.TextAlignment = TextAlignment.Right;
                }
            }
            Focus();
        }

        public void setJustify(object sender, RoutedEventArgs e)
        {
            foreach (Block b in Blocks)
            {
                if ((b.ContentEnd.CompareTo(Selection.Start) >= 0) && (b.ContentStart.CompareTo(Selection.End) <= 0))
                {
                    b.TextAlignment = TextAlignment.Justify;
                }
            }
            Focus();
        }

        public void increaseFontSize(object sender, RoutedEventArgs e)
        {
            double fontSize;
            try
            {
                // The size is parsed from its string form; when that fails it falls back to 8.25,
                // which the step below turns into 9.25.
                fontSize = double.Parse((Selection.GetPropertyValue(Inline.FontSizeProperty)).ToString());
            }
            catch (FormatException)
            {
                fontSize = 8.25;
            }
            fontSize = getNextFontSize(fontSize);
            Selection.ApplyPropertyValue(Inline.FontSizeProperty, fontSize);
            Focus();
        }

        public void decreaseFontSize(object sender, RoutedEventArgs e)
        {
            double fontSize;
            try
            {
                fontSize = double.Parse((Selection.GetPropertyValue(Inline.FontSizeProperty)).ToString());
            }
            catch (FormatException)
            {
                fontSize = 8.25;
            }
            // From the 8.25 fallback this gives 7.25.
            fontSize = getPreviousFontSize(fontSize);
            Selection.ApplyPropertyValue(Inline.FontSizeProperty, fontSize);
            Focus();
        }

        /// <summary>
        /// Steps down a ladder of sizes: below 1 jumps to 7, 1 stays 1, up to 12 (and 29) drops by
        /// 1, up to 28 by 2 (20 to 18), then snaps to 28, 36, 48 or 72, and above 80 goes to the
        /// next lower multiple of ten (95 to 90, 81 to 80).
        /// </summary>
        private double getPreviousFontSize(double current)
        {
            if (current < 1.0)
                return 7.0;
            if (current == 1.0)
                return 1.0;
            if ((current <= 12.0) || (current == 29.0))
                return Math.Max(current - 1.0, 1.0);
            if (current <= 28.0)
                return current - 2.0;
            if (current <= 36.0)
                return 28.0;
            if (current <= 48.0)
                return 36.0;
            if (current <= 72.0)
                return 48.0;
            if (current <= 80.0)
                return 72.0;
            return Math.Floor((current - 1) / 10) * 10;
        }

        /// <summary>
        /// The same ladder going up: 0 becomes 9, up to 11 (and 13 and 27) adds 1, up to 26 adds 2
        /// (12 to 14, 26 to 28), then snaps to 36, 48, 72 or 80, and from 80 on goes to the next
        /// multiple of ten (80 to 90, 85 to 90).
        /// </summary>
        private double getNextFontSize(double current)
        {
            if (current == 0.0)
                return 9.0;
            if ((current <= 11.0) || (current == 13.0) || (current == 27.0))
                return current + 1.0;
            if ((current == 12.0) || (current <= 26.0))
                return current + 2.0;
            if (current <= 35.0)
                return 36.0;
            if (current <= 47.0)
                return 48.0;
            if (current <= 71.0)
                return 72.0;
            if (current <= 79.0)
                return 80.0;
            return (Math.Floor(current / 10) + 1) * 10;
        }
    }
}
