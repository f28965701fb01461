/*
 * Drag handle that resizes the rows or columns of the GridLayout it sits in. Its alignment and
 * actual size set its direction, which picks the shown template part and the cursor, while mouse,
 * focus and size events drive its visual states. A left-button press captures the mouse and
 * subscribes to move and capture-loss events. Each move then sends the pointer's displacement
 * along that direction to the parent GridLayout through MoveChild, and losing capture unsubscribes
 * both handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELSATEC.Components.Layout
{
    [TemplatePart(Name = "HorizontalTemplate", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "VerticalTemplate", Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    public class GridLayoutSplitter : Control
    {
        public GridLayoutSplitter()
        {
            this.DefaultStyleKey = typeof(GridLayoutSplitter);
            MouseEnter += (s, e) => { _isMouseOver = true; ChangeVisualState(true); };
            MouseLeave += (s, e) => { _isMouseOver = false; ChangeVisualState(true); };
            GotFocus += (s, e) => { ChangeVisualState(true); };
            LostFocus += (s, e) => { ChangeVisualState(true); };
            // The direction rests on the actual size, known only once laid out.
            SizeChanged += (s, e) => { UpdateTemplateOrientation(); ChangeVisualState(false); };
            MouseLeftButtonDown += new MouseButtonEventHandler(GridLayoutSplitter_MouseLeftButtonDown);
        }

        void GridLayoutSplitter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the root (null), which does not shift when the
            // splitter itself moves under the pointer.
            _originalPoint = e.GetPosition(null);
            // The move and capture-loss handlers are attached only when capture succeeds, and
            // GridLayoutSplitter_LostMouseCapture detaches them again.
            if (_isMouseCaptured = this.CaptureMouse())
            {
                this.MouseMove += GridLayoutSplitter_MouseMove;
                this.LostMouseCapture += GridLayoutSplitter_LostMouseCapture;
            }
        }

        void GridLayoutSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseCaptured)
            {
                if (null == _gridLayout)
                {
                    // The GridLayout is looked up on the first drag move and then cached. A
                    // splitter whose parent is not a GridLayout retries each move and ignores the
                    // drag.
                    _gridLayout = this.Parent as GridLayout;
                }
                if (null != _gridLayout)
                {
                    Point currentPoint = e.GetPosition(null);
                    // Only the component along the current direction is kept. In the Auto state
                    // both components are zero, so nothing moves.
                    Point offsetPoint = new Point
                        ( (this._currentGridResizeDirection == GridResizeDirection.Columns) ?
                            currentPoint.X - _originalPoint.X : 0
                        , (this._currentGridResizeDirection == GridResizeDirection.Rows) ?
                            currentPoint.Y - _originalPoint.Y : 0
                        );
                    Point thisPoint = e.GetPosition(this);
                    // Moves only when the delta and the pointer's position relative to the
                    // splitter's left or top edge have the same sign. Example for columns: x = -3
                    // with delta -2 gives 6 > 0 and moves, while x = 5 with delta -2 gives -10 and
                    // does not.
                    if (offsetPoint.X * thisPoint.X > 0 || offsetPoint.Y * thisPoint.Y > 0)
                    {
                        _gridLayout.MoveChild(this, offsetPoint);
                    }
                    // The reference point advances even when no move is made, so a skipped delta
                    // is dropped, not accumulated.
                    _originalPoint = currentPoint;
                }
            }
        }

        void GridLayoutSplitter_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isMouseCaptured)
            {
                _isMouseCaptured = false;
                this.LostMouseCapture -= GridLayoutSplitter_LostMouseCapture;
                this.MouseMove -= GridLayoutSplitter_MouseMove;
            }
        }

        private enum GridResizeDirection
        {
            Auto,
            Columns,
            Rows
        }

        bool _isMouseOver;

        private GridResizeDirection _currentGridResizeDirection;

        private FrameworkElement _elementHorizontalTemplateFrameworkElement;
        private FrameworkElement _elementVerticalTemplateFrameworkElement;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _elementHorizontalTemplateFrameworkElement = GetTemplateChild("HorizontalTemplate") as FrameworkElement;
            _elementVerticalTemplateFrameworkElement = GetTemplateChild("VerticalTemplate") as FrameworkElement;

            // GetEffectiveResizeDirection never returns Auto, so resetting to it makes
            // UpdateTemplateOrientation apply visibilities to the newly fetched template parts.
            this._currentGridResizeDirection = GridResizeDirection.Auto;

            UpdateTemplateOrientation();
            ChangeVisualState(false);
        }

        void ChangeVisualState(bool useTransitions)
        {
            // Disabled takes priority over MouseOver, which takes priority over Normal; the focus
            // group is set separately below.
            if (!IsEnabled) { VisualStateManager.GoToState(this, "Disabled", useTransitions); }
            else if (this._isMouseOver) { VisualStateManager.GoToState(this, "MouseOver", useTransitions); }
            else { VisualStateManager.GoToState(this, "Normal", useTransitions); }

            if (this.HasKeyboardFocus && this.IsEnabled)
            {
                VisualStateManager.GoToState(this, "Focused", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unfocused", useTransitions);
            }

            if ((this.GetEffectiveResizeDirection() == GridResizeDirection.Columns))
            {
                Cursor = Cursors.SizeWE;
            }
            else
            {
                Cursor = Cursors.SizeNS;
            }
        }

        private void UpdateTemplateOrientation()
        {
            GridResizeDirection newGridResizeDirection = this.GetEffectiveResizeDirection();

            // Visibility changes only when the direction does. Columns shows the vertical part and
            // hides the horizontal one, and Rows does the reverse.
            if (this._currentGridResizeDirection != newGridResizeDirection)
            {
                if (newGridResizeDirection == GridResizeDirection.Columns)
                {
                    if (this._elementHorizontalTemplateFrameworkElement != null)
                    {
                        this._elementHorizontalTemplateFrameworkElement.Visibility = Visibility.Collapsed;
                    }
                    if (this._elementVerticalTemplateFrameworkElement != null)
                    {
                        this._elementVerticalTemplateFrameworkElement.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (this._elementHorizontalTemplateFrameworkElement != null)
                    {
                        this._elementHorizontalTemplateFrameworkElement.Visibility = Visibility.Visible;
                    }
                    if (this._elementVerticalTemplateFrameworkElement != null)
                    {
                        this._elementVerticalTemplateFrameworkElement.Visibility = Visibility.Collapsed;
                    }
                }

                this._currentGridResizeDirection = newGridResizeDirection;
            }
        }

        private GridResizeDirection GetEffectiveResizeDirection()
        {
            // Examples: a non-stretched horizontal alignment always gives Columns. With both
            // alignments stretched, 5 by 200 gives Columns and 200 by 5 gives Rows. A horizontal
            // stretch with a non-stretched vertical alignment gives Rows.
            if (HorizontalAlignment != HorizontalAlignment.Stretch)
            {
                return GridResizeDirection.Columns;
            }

            if (VerticalAlignment == VerticalAlignment.Stretch && ActualWidth <= ActualHeight)
            {
                return GridResizeDirection.Columns;
            }

            return GridResizeDirection.Rows;
        }

        private bool HasKeyboardFocus
        {
            get
            {
                // Compares against the globally focused element instead of tracking GotFocus and
                // LostFocus itself.
                return FocusManager.GetFocusedElement() == this;
            }
        }

        private bool _isMouseCaptured;
        private Point _originalPoint;
        private GridLayout _gridLayout;
    }
}
