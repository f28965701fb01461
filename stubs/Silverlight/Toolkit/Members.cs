// Stand-in for the members of Silverlight's elements, text box, popup and dialogs that the components call (sizes, selection, offsets, cursors, system colors, SaveFileDialog).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public partial class UIElement
    {
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.Register("UseLayoutRounding", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public Geometry Clip
        {
            get { return (Geometry)GetValue(ClipProperty); }
            set { SetValue(ClipProperty, value); }
        }

        public bool UseLayoutRounding
        {
            get { return (bool)GetValue(UseLayoutRoundingProperty); }
            set { SetValue(UseLayoutRoundingProperty, value); }
        }

        // Nothing is laid out by itself here: a layout pass runs only when Measure and Arrange are called.
        public void InvalidateMeasure()
        {
        }

        public void InvalidateArrange()
        {
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }
    }

    public partial class FrameworkElement
    {
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        public double ActualWidth
        {
            get { return RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return RenderSize.Height; }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public Cursor Cursor
        {
            get { return (Cursor)GetValue(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }
    }

    public static class SystemColors
    {
        public static Color WindowColor => Color.Parse("Window");

        public static Color WindowTextColor => Color.Parse("WindowText");

        public static Color WindowFrameColor => Color.Parse("WindowFrame");

        public static Color ControlColor => Color.Parse("Control");

        public static Color ControlTextColor => Color.Parse("ControlText");

        public static Color HighlightColor => Color.Parse("Highlight");

        public static Color HighlightTextColor => Color.Parse("HighlightText");

        public static Color InfoColor => Color.Parse("Info");

        public static Color InfoTextColor => Color.Parse("InfoText");

        public static Color GrayTextColor => Color.Parse("GrayText");

        public static Color AppWorkspaceColor => Color.Parse("AppWorkspace");
    }
}

namespace System.Windows.Input
{
    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Cursors
    {
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
    }
}

namespace System.Windows.Media
{
    public static partial class VisualTreeHelper
    {
        /// <summary>
        /// Nothing is drawn, so every element covers the origin: the elements under subtree
        /// (itself included), topmost (deepest) first.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return subtree.VisualChildren().SelectMany(c => FindElementsInHostCoordinates(intersectingPoint, c)).Reverse().Concat(new[] { subtree });
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public sealed partial class Popup
    {
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public Popup()
        {
            ValueChanged += (s, e) =>
            {
                EventHandler handler = e.Property != IsOpenProperty ? null : IsOpen ? Opened : Closed;

                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public event EventHandler Opened;

        public event EventHandler Closed;
    }
}

namespace System.Windows.Controls
{
    public sealed partial class ScrollViewer
    {
        public void InvalidateScrollInfo()
        {
        }
    }

    /// <summary>
    /// The caret and selection: typing (SelectedText) replaces the selection, puts the caret after
    /// the typed text, then raises TextChanged and SelectionChanged.
    /// </summary>
    public partial class TextBox
    {
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);

        int _selectionStart;
        int _selectionLength;

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public int SelectionStart
        {
            get { return Math.Min(_selectionStart, Text.Length); }
            set { Select(value, SelectionLength); }
        }

        public int SelectionLength
        {
            get { return Math.Max(0, Math.Min(_selectionLength, Text.Length - SelectionStart)); }
            set { Select(SelectionStart, value); }
        }

        public string SelectedText
        {
            get { return Text.Substring(SelectionStart, SelectionLength); }
            set
            {
                int start = SelectionStart;
                string text = Text.Remove(start, SelectionLength).Insert(start, value ?? string.Empty);
                _selectionStart = start + (value ?? string.Empty).Length;
                _selectionLength = 0;
                Text = text;
                RaiseSelectionChanged();
            }
        }

        public event RoutedEventHandler SelectionChanged;

        // Typed text goes in at the caret, over the selection.
        protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            SelectedText = e.Text;
            e.Handled = true;
        }

        public void Select(int start, int length)
        {
            if (start < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException(start < 0 ? "start" : "length");
            }

            start = Math.Min(start, Text.Length);
            length = Math.Min(length, Text.Length - start);

            if (start != SelectionStart || length != SelectionLength)
            {
                _selectionStart = start;
                _selectionLength = length;
                RaiseSelectionChanged();
            }
        }

        void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    /// <summary>
    /// Answers with the next file the host queued ("choose PATH"), or false (cancelled).
    /// </summary>
    public sealed class SaveFileDialog
    {
        string _file;

        public string Filter { get; set; }

        public bool? ShowDialog()
        {
            _file = OpenFileDialog.Choices.Count > 0 ? OpenFileDialog.Choices.Dequeue() : null;
            Console.WriteLine("savefiledialog: {0} -> {1}", Filter, _file ?? "cancelled");
            return _file != null;
        }

        public Stream OpenFile()
        {
            return File.Create(_file);
        }
    }
}
