// Stand-in for the members of Silverlight's elements, text box, popup, scroll viewer and dialogs that the components call (sizes, layout, selection, offsets, scrolling, cursors, system colors, SaveFileDialog).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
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

        // Set by InvalidateMeasure and InvalidateArrange: the host runs its layout pass again.
        internal static bool LayoutInvalidated { get; set; }

        /// <summary>
        /// Both invalidations only set one static flag that all elements share. Unlike Silverlight,
        /// no layout is scheduled for this element. Nothing is measured again until the host's
        /// UpdateLayout(Size) pass finds the flag set.
        /// </summary>
        public void InvalidateMeasure()
        {
            LayoutInvalidated = true;
        }

        public void InvalidateArrange()
        {
            LayoutInvalidated = true;
        }

        /// <summary>
        /// The result is only the offset between the two layout positions, and render transforms
        /// are left out, unlike Silverlight. A null visual measures from the root's origin, so an
        /// element at 30,40 gives an offset of 30,40.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point from = RootPosition, to = visual != null ? visual.RootPosition : new Point();

            return new GeneralTransform(new Point(from.X - to.X, from.Y - to.Y));
        }

        // The top left corner in the root's (or the open popup's) coordinates: the visual offsets up
        // the tree; a popup's child sits at the popup plus its offsets.
        internal Point RootPosition
        {
            get
            {
                Popup popup = VisualParent == null && this is FrameworkElement ? ((FrameworkElement)this).Parent as Popup : null;
                Point parent = VisualParent != null ? VisualParent.RootPosition : popup != null ? popup.RootPosition : new Point();
                Point offset = popup != null ? new Point(popup.HorizontalOffset, popup.VerticalOffset) : VisualOffset;

                return new Point(parent.X + offset.X, parent.Y + offset.Y);
            }
        }

        /// <summary>
        /// The layout pass of the host: measures and arranges the element in the size given, again
        /// while the pass invalidates layout (at most ten times).
        /// </summary>
        internal void UpdateLayout(Size size)
        {
            for (int pass = 0; pass < 10; pass++)
            {
                LayoutInvalidated = false;
                Measure(size);
                Arrange(new Rect(VisualOffset, new Size(double.IsInfinity(size.Width) ? DesiredSize.Width : size.Width, double.IsInfinity(size.Height) ? DesiredSize.Height : size.Height)));

                if (!LayoutInvalidated)
                {
                    break;
                }
            }
        }
    }

    public partial class FrameworkElement
    {
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        // A text block outside the live tree has the size of its text, as Silverlight's has.
        public double ActualWidth
        {
            get { return Unplaced.Width; }
        }

        public double ActualHeight
        {
            get { return Unplaced.Height; }
        }

        Size Unplaced
        {
            get { TextBlock text = this as TextBlock; return text != null && !IsLive ? TextBlock.TextSize(text.Text, text.FontSize) : RenderSize; }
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
        /// The visible, hit-testable elements of subtree (itself included) whose arranged bounds
        /// hold the point, topmost (deepest, last drawn) first.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            // Hit bounds come only from the layout position and RenderSize. Clip and render
            // transforms are not considered here, as Silverlight considers them.
            Point p = subtree.RootPosition;
            bool hit = intersectingPoint.X >= p.X && intersectingPoint.Y >= p.Y && intersectingPoint.X < p.X + subtree.RenderSize.Width && intersectingPoint.Y < p.Y + subtree.RenderSize.Height;

            if (subtree.Visibility != Visibility.Visible || !subtree.IsHitTestVisible)
            {
                return Enumerable.Empty<UIElement>();
            }

            return subtree.VisualChildren().AsEnumerable().Reverse().SelectMany(c => FindElementsInHostCoordinates(intersectingPoint, c)).Concat(hit ? new[] { subtree } : new UIElement[0]);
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
    /// <summary>
    /// Scrolls through the presenter of its template that is an IScrollInfo: it may scroll the ways
    /// whose scroll bar is not disabled, a wheel notch down scrolls down.
    /// </summary>
    public sealed partial class ScrollViewer
    {
        IScrollInfo _scrollInfo;

        /// <summary>
        /// Does nothing here. Silverlight's ScrollViewer reads extent, viewport and offsets from
        /// the IScrollInfo at this call to update its scroll bars.
        /// </summary>
        public void InvalidateScrollInfo()
        {
        }

        internal override void OnPresenterFound(FrameworkElement presenter)
        {
            base.OnPresenterFound(presenter);
            _scrollInfo = presenter as IScrollInfo;

            if (_scrollInfo != null)
            {
                _scrollInfo.ScrollOwner = this;
                _scrollInfo.CanHorizontallyScroll = HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled;
                _scrollInfo.CanVerticallyScroll = VerticalScrollBarVisibility != ScrollBarVisibility.Disabled;
            }
        }

        internal override void OnClassHandler(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            base.OnClassHandler(routedEvent, e);

            if (routedEvent == MouseWheelEvent && !e.IsHandled && _scrollInfo != null)
            {
                if (((MouseWheelEventArgs)e).Delta < 0)
                {
                    _scrollInfo.MouseWheelDown();
                }
                else
                {
                    _scrollInfo.MouseWheelUp();
                }

                e.IsHandled = true;
            }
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

        // Typed text goes in at the caret, over the selection, as far as MaxLength (0: no limit) leaves room.
        protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            int room = MaxLength > 0 ? MaxLength - Text.Length + SelectionLength : e.Text.Length;

            if (room > 0)
            {
                SelectedText = e.Text.Substring(0, Math.Min(room, e.Text.Length));
            }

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

        /// <summary>
        /// No dialog is shown and Filter is only printed. The path is the next one queued in
        /// OpenFileDialog.Choices and is not checked against the filter. Silverlight instead throws
        /// a SecurityException when the dialog is not opened from a user action.
        /// </summary>
        public bool? ShowDialog()
        {
            _file = OpenFileDialog.Choices.Count > 0 ? OpenFileDialog.Choices.Dequeue() : null;
            Console.WriteLine("savefiledialog: {0} -> {1}", Filter, _file ?? "cancelled");
            return _file != null;
        }

        /// <summary>
        /// After a cancelled ShowDialog the path is null, so File.Create throws
        /// ArgumentNullException here. Silverlight throws InvalidOperationException when no file
        /// was chosen.
        /// </summary>
        public Stream OpenFile()
        {
            return File.Create(_file);
        }
    }
}
