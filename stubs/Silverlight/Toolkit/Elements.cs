// Stand-in for the members of Silverlight's UIElement and Control that the components call: mouse events (the right button's too), class handlers (OnKeyDown...).
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

[assembly: InternalsVisibleTo("nRoute")]
[assembly: InternalsVisibleTo("System.Windows.Interactivity")]

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
}

namespace System.Windows
{
    public partial class UIElement
    {
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove");
        public static readonly RoutedEvent MouseEnterEvent = new RoutedEvent("MouseEnter");
        public static readonly RoutedEvent MouseLeaveEvent = new RoutedEvent("MouseLeave");
        public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent("MouseWheel");
        public static readonly RoutedEvent MouseRightButtonDownEvent = new RoutedEvent("MouseRightButtonDown");
        internal static readonly RoutedEvent LostMouseCaptureEvent = new RoutedEvent("LostMouseCapture");

        public event MouseEventHandler MouseMove
        {
            add { AddHandler(MouseMoveEvent, value, false); }
            remove { RemoveHandler(MouseMoveEvent, value); }
        }

        public event MouseEventHandler MouseEnter
        {
            add { AddHandler(MouseEnterEvent, value, false); }
            remove { RemoveHandler(MouseEnterEvent, value); }
        }

        public event MouseEventHandler MouseLeave
        {
            add { AddHandler(MouseLeaveEvent, value, false); }
            remove { RemoveHandler(MouseLeaveEvent, value); }
        }

        public event MouseWheelEventHandler MouseWheel
        {
            add { AddHandler(MouseWheelEvent, value, false); }
            remove { RemoveHandler(MouseWheelEvent, value); }
        }

        public event MouseButtonEventHandler MouseRightButtonDown
        {
            add { AddHandler(MouseRightButtonDownEvent, value, false); }
            remove { RemoveHandler(MouseRightButtonDownEvent, value); }
        }

        public event MouseEventHandler LostMouseCapture
        {
            add { AddHandler(LostMouseCaptureEvent, value, false); }
            remove { RemoveHandler(LostMouseCaptureEvent, value); }
        }

        // The element that has captured the mouse.
        internal static UIElement Captured { get; private set; }

        /// <summary>
        /// Always takes capture and returns true, even when another element holds it, whereas
        /// Silverlight can refuse and return false; the element losing capture here gets no
        /// LostMouseCapture event.
        /// </summary>
        public bool CaptureMouse()
        {
            Captured = this;

            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (Captured == this)
            {
                Captured = null;
                RaiseRoutedEvent(LostMouseCaptureEvent, new MouseEventArgs());
            }
        }

        // Called on each element of an event's route before its handlers (the On... methods of controls; GotFocus too reaches the controls around the focused one).
        internal virtual void OnClassHandler(RoutedEvent routedEvent, RoutedEventArgs e)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public partial class Control
    {
        /// <summary>
        /// Only these six On... methods are reached; Silverlight's KeyUp, LostFocus, MouseMove,
        /// MouseLeftButtonUp and MouseWheel overrides on Control are never called from this stub.
        /// </summary>
        internal override void OnClassHandler(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (e.IsHandled)
            {
                return;
            }

            if (routedEvent == KeyDownEvent)
            {
                OnKeyDown((KeyEventArgs)e);
            }
            else if (routedEvent == GotFocusEvent)
            {
                OnGotFocus(e);
            }
            else if (routedEvent == MouseLeftButtonDownEvent)
            {
                OnMouseLeftButtonDown((MouseButtonEventArgs)e);
            }
            else if (routedEvent == TextInputEvent)
            {
                OnTextInput((TextCompositionEventArgs)e);
            }
            else if (routedEvent == MouseEnterEvent && e.OriginalSource == this)
            {
                OnMouseEnter((MouseEventArgs)e);
            }
            else if (routedEvent == MouseLeaveEvent && e.OriginalSource == this)
            {
                OnMouseLeave((MouseEventArgs)e);
            }
        }

        protected virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        protected virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnTextInput(TextCompositionEventArgs e)
        {
        }

        protected virtual void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(MouseEventArgs e)
        {
        }
    }
}
