// Stand-in for Silverlight's ButtonBase (Click, Command), Button, ScrollViewer, Popup and the Toolkit's ChildWindow.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);

        public event RoutedEventHandler Click;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        // Click first, then the command when it can execute.
        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }

            // Always passes null, as this stub has no CommandParameter; Silverlight's ButtonBase
            // passes its CommandParameter to CanExecute and Execute.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }

        // A click from the host: only an enabled button reacts.
        internal bool PerformClick()
        {
            if (!IsEnabled)
            {
                return false;
            }

            OnClick();

            return true;
        }
    }

    /// <summary>
    /// Shows Child apart from the page while IsOpen; the child has the popup as logical parent
    /// and no visual parent.
    /// </summary>
    [ContentProperty("Child")]
    public sealed partial class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(OnIsOpenChanged));

        // The roots shown over the page (popup children and child windows), oldest first.
        internal static readonly List<UIElement> OpenRoots = new List<UIElement>();

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Child != null ? new DependencyObject[] { Child } : Enumerable.Empty<DependencyObject>(); }
        }

        internal static void Open(UIElement root)
        {
            if (root != null && !OpenRoots.Contains(root))
            {
                OpenRoots.Add(root);
                root.SetLive(true);
                // Laid out at once, so what runs after the opening reads its size.
                root.UpdateLayout(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
        }

        internal static void Close(UIElement root)
        {
            if (root != null && OpenRoots.Remove(root))
            {
                root.SetLive(false);
            }
        }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Popup popup = (Popup)d;
            Close(e.OldValue as UIElement);
            popup.RemoveLogical(e.OldValue);
            popup.AddLogical(e.NewValue);

            if (popup.IsOpen)
            {
                Open(e.NewValue as UIElement);
            }
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Popup popup = (Popup)d;

            if ((bool)e.NewValue)
            {
                Open(popup.Child);
            }
            else
            {
                Close(popup.Child);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3
    }

    public class Button : ButtonBase
    {
    }

    public sealed partial class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }
    }

    /// <summary>
    /// A window shown over the page from Show until Close (or a DialogResult is set). Without a
    /// template of its own, its chrome's close button (CloseButton) comes before the content and
    /// sets DialogResult to false.
    /// </summary>
    public partial class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(ChildWindow), null);

        readonly Button _closeButton = new Button { Name = "CloseButton" };
        bool? _dialogResult;

        public ChildWindow()
        {
            _closeButton.Click += (s, e) => DialogResult = false;
            AddVisual(_closeButton);
        }

        internal override int VisualChildCount
        {
            get { return base.VisualChildCount + (TemplateRoot == null ? 1 : 0); }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return TemplateRoot == null && index == 0 ? _closeButton : base.GetVisualChild(index);
        }

        internal override void OnTemplateRootChanged()
        {
            RemoveVisual(TemplateRoot != null ? _closeButton : null);
            base.OnTemplateRootChanged();
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Setting it closes the window.
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        internal bool IsOpen
        {
            get { return Popup.OpenRoots.Contains(this); }
        }

        public event EventHandler Closed;

        public void Show()
        {
            _dialogResult = null;
            Popup.Open(this);
        }

        public void Close()
        {
            if (IsOpen && !CloseCanceled())
            {
                Popup.Close(this);

                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }
}
