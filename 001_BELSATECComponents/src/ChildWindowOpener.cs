/*
 * Behavior that ties a ChildWindow's visibility to a bindable IsOpen flag: setting it true shows
 * the window, false closes it, and a close by the user sets IsOpen back to false. The private
 * _isOpen records what was actually done, so a change is acted on only when requested and actual
 * state differ. Replacing Window closes the old window and opens the new one if IsOpen is set.
 * Unloading the host element or detaching closes a window this behavior opened, and Open and Close
 * do nothing while no element is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    /// <summary>
    /// Opens a ChildWindow while IsOpen is true.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Window")]
    public class ChildWindowOpener : Behavior<FrameworkElement>
    {
        public const string IsOpenPropertyName = "IsOpen";
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(IsOpenPropertyName, typeof(bool), typeof(ChildWindowOpener),
                new PropertyMetadata(false, OnIsOpenChanged));

        public const string WindowPropertyName = "Window";
        public static readonly DependencyProperty WindowProperty =
            DependencyProperty.Register(WindowPropertyName, typeof(ChildWindow), typeof(ChildWindowOpener),
                new PropertyMetadata(OnWindowChanged));

        /// <summary>
        /// Actual shown state, kept apart from the requested IsOpen so redundant requests are
        /// skipped and cleanup closes only windows this behavior opened.
        /// </summary>
        private bool _isOpen;

        protected override void OnAttached()
        {
            base.OnAttached();

            // IsOpen may be set in XAML before attachment, when Open does nothing, so a pending
            // request is honoured here.
            if (IsOpen && (Window != null))
            {
                Open(Window);
            }

            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so it runs at most once per attachment.
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

            // Close the window (if open) when the view is unloaded.
            if (_isOpen && (Window != null))
            {
                Close(Window);
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
            base.OnDetaching();

            if (_isOpen && (Window != null))
            {
                Close(Window);
            }
        }

        #region Open-Close Helper Methods

        private void Open(ChildWindow window)
        {
            if (AssociatedObject != null)
            {
                // Closed is hooked before Show so a user close can reset IsOpen; Close unhooks it
                // first, so a programmatic close does not re-enter Window_Closed.
                window.Closed += Window_Closed;
                window.Show();
                _isOpen = true;
            }
        }

        private void Close(ChildWindow window)
        {
            if (AssociatedObject != null)
            {
                window.Closed -= Window_Closed;
                window.Close();
                _isOpen = false;
            }
        }

        #endregion

        #region Go Datamodel Changed Handlers

        private void IsOpenChanged()
        {
            // Example: setting IsOpen true while the window is already shown does nothing, because
            // _isOpen already matches.
            if ((_isOpen != IsOpen) && (Window != null))
            {
                if (IsOpen)
                {
                    Open(Window);
                }
                else
                {
                    Close(Window);
                }
            }
        }

        /// <summary>
        /// Example: replacing window A with B while open closes A, then shows B because IsOpen is
        /// still true.
        /// </summary>
        private void WindowChanged(ChildWindow oldWindow, ChildWindow newWindow)
        {
            if (_isOpen && (oldWindow != null))
            {
                Close(oldWindow);
            }
            if (IsOpen && (newWindow != null))
            {
                Open(newWindow);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Window.Closed -= Window_Closed;
            // _isOpen is cleared before IsOpen, so the IsOpenChanged this triggers sees both false
            // and does not close an already closed window.
            IsOpen = _isOpen = false;
        }

        #endregion

        #region Dependency Properties

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChildWindowOpener).IsOpenChanged();
        }

        public ChildWindow Window
        {
            get { return (ChildWindow)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }

        private static void OnWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChildWindowOpener).WindowChanged(e.OldValue as ChildWindow, e.NewValue as ChildWindow);
        }

        #endregion
    }
}
