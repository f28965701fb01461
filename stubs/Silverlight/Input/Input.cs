// Stand-in for Silverlight's System.Windows.Input (keys, modifiers, key/mouse/text event arguments, FocusManager).
using System;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Separator, Subtract, Decimal, Divide,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    public static class Keyboard
    {
        // Set by the host around the key events it raises.
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public static class FocusManager
    {
        internal static object Focused { get; set; }

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }

        public bool Handled
        {
            get { return IsHandled; }
            set { IsHandled = value; }
        }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal MouseEventArgs()
        {
        }

        // Where the host put the mouse, in the root's coordinates.
        internal Point Position { get; set; }

        // The mouse position from the element's arranged top left corner (from the root's for null).
        public Point GetPosition(UIElement relativeTo)
        {
            // Only the element's offset is subtracted, so render transforms on the element or its
            // ancestors do not change the result here, unlike Silverlight, which maps the point
            // through the element's full transform.
            Point origin = relativeTo != null ? relativeTo.RootPosition : new Point();

            return new Point(Position.X - origin.X, Position.Y - origin.Y);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs()
        {
        }

        public bool Handled
        {
            get { return IsHandled; }
            set { IsHandled = value; }
        }
    }

    public sealed class TextCompositionEventArgs : RoutedEventArgs
    {
        internal TextCompositionEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public bool Handled
        {
            get { return IsHandled; }
            set { IsHandled = value; }
        }
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        internal MouseWheelEventArgs(int delta)
        {
            Delta = delta;
        }

        public int Delta { get; private set; }

        public bool Handled
        {
            get { return IsHandled; }
            set { IsHandled = value; }
        }
    }
}
