// Stand-in for Silverlight's UIElement with routed events, visual parent/children and the live tree.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Input;

namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }

        // Backs Handled on the argument types that have it.
        internal bool IsHandled { get; set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    /// <summary>
    /// This stub's SizeChangedEventArgs carries no sizes. Silverlight's has PreviousSize and
    /// NewSize.
    /// </summary>
    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown");
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp");
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");
        public static readonly RoutedEvent TextInputEvent = new RoutedEvent("TextInput");
        internal static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus");
        internal static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus");

        List<Tuple<RoutedEvent, Delegate, bool>> _handlers;

        internal UIElement VisualParent { get; private set; }

        // True while the element is under the root visual or an open popup.
        internal bool IsLive { get; private set; }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Size DesiredSize { get; private set; }

        public Size RenderSize { get; private set; }

        public event KeyEventHandler KeyDown
        {
            add { AddHandler(KeyDownEvent, value, false); }
            remove { RemoveHandler(KeyDownEvent, value); }
        }

        public event KeyEventHandler KeyUp
        {
            add { AddHandler(KeyUpEvent, value, false); }
            remove { RemoveHandler(KeyUpEvent, value); }
        }

        public event RoutedEventHandler GotFocus
        {
            add { AddHandler(GotFocusEvent, value, false); }
            remove { RemoveHandler(GotFocusEvent, value); }
        }

        public event RoutedEventHandler LostFocus
        {
            add { AddHandler(LostFocusEvent, value, false); }
            remove { RemoveHandler(LostFocusEvent, value); }
        }

        public event MouseButtonEventHandler MouseLeftButtonDown
        {
            add { AddHandler(MouseLeftButtonDownEvent, value, false); }
            remove { RemoveHandler(MouseLeftButtonDownEvent, value); }
        }

        public event MouseButtonEventHandler MouseLeftButtonUp
        {
            add { AddHandler(MouseLeftButtonUpEvent, value, false); }
            remove { RemoveHandler(MouseLeftButtonUpEvent, value); }
        }

        public event TextCompositionEventHandler TextInput
        {
            add { AddHandler(TextInputEvent, value, false); }
            remove { RemoveHandler(TextInputEvent, value); }
        }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (routedEvent == null || handler == null)
            {
                throw new ArgumentNullException(routedEvent == null ? "routedEvent" : "handler");
            }

            if (_handlers == null)
            {
                _handlers = new List<Tuple<RoutedEvent, Delegate, bool>>();
            }

            _handlers.Add(Tuple.Create(routedEvent, handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (_handlers != null)
            {
                int i = _handlers.FindLastIndex(h => h.Item1 == routedEvent && Equals(h.Item2, handler));

                if (i >= 0)
                {
                    _handlers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Raises the event here, then (when it bubbles) on each parent up the tree (visual parent,
        /// else logical).
        /// </summary>
        internal void RaiseRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e, bool bubbles = true)
        {
            if (e.OriginalSource == null)
            {
                e.OriginalSource = this;
            }

            for (UIElement element = this; element != null; element = !bubbles ? null : element.VisualParent ?? ((element as FrameworkElement) != null ? ((FrameworkElement)element).Parent as UIElement : null))
            {
                element.OnClassHandler(routedEvent, e);

                if (element._handlers == null)
                {
                    continue;
                }

                foreach (Tuple<RoutedEvent, Delegate, bool> handler in element._handlers.ToArray())
                {
                    if (handler.Item1 == routedEvent && (!e.IsHandled || handler.Item3))
                    {
                        try
                        {
                            handler.Item2.DynamicInvoke(element, e);
                        }
                        catch (TargetInvocationException ex)
                        {
                            ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
                        }
                    }
                }
            }
        }

        // Where the last Arrange put the element in its visual parent.
        internal Point VisualOffset { get; set; }

        // A collapsed element takes no room.
        public void Measure(Size availableSize)
        {
            DesiredSize = Visibility == Visibility.Collapsed ? new Size() : MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            VisualOffset = new Point(finalRect.X, finalRect.Y);
            Size previous = RenderSize;
            RenderSize = Visibility == Visibility.Collapsed ? new Size() : ArrangeCore(new Size(finalRect.Width, finalRect.Height));

            // SizeChanged is raised here, inside Arrange, as soon as the size differs. Silverlight
            // raises it after the layout pass instead.
            if (RenderSize != previous && this is FrameworkElement)
            {
                ((FrameworkElement)this).RaiseSizeChanged();
            }
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size();
        }

        internal virtual Size ArrangeCore(Size finalSize)
        {
            return finalSize;
        }

        #region Visual tree

        internal virtual int VisualChildCount
        {
            get { return 0; }
        }

        internal virtual UIElement GetVisualChild(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        internal List<UIElement> VisualChildren()
        {
            List<UIElement> children = new List<UIElement>();

            for (int i = 0; i < VisualChildCount; i++)
            {
                children.Add(GetVisualChild(i));
            }

            return children;
        }

        /// <summary>
        /// Makes child a visual child of this element; call after the child is counted.
        /// </summary>
        internal void AddVisual(UIElement child)
        {
            if (child == null)
            {
                return;
            }

            if (child.VisualParent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }

            FrameworkElement.Reparent(child, () => child.VisualParent = this);

            if (IsLive)
            {
                child.SetLive(true);
            }
        }

        internal void RemoveVisual(UIElement child)
        {
            if (child == null || child.VisualParent != this)
            {
                return;
            }

            FrameworkElement.Reparent(child, () => child.VisualParent = null);
            child.SetLive(false);
        }

        /// <summary>
        /// Attaches to or detaches from the live tree: templates are applied on the way in, then
        /// children follow, then Loaded or Unloaded is raised.
        /// </summary>
        internal void SetLive(bool live)
        {
            if (IsLive == live)
            {
                return;
            }

            IsLive = live;

            if (live)
            {
                OnAttaching();
            }
            else if (FocusManager.Focused == this)
            {
                FocusManager.Focused = null;
            }

            foreach (UIElement child in VisualChildren())
            {
                child.SetLive(live);
            }

            OnLiveChanged();
        }

        internal virtual void OnAttaching()
        {
        }

        internal virtual void OnLiveChanged()
        {
        }

        #endregion
    }
}
