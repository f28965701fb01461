// Stand-in for the Silverlight SDK and Toolkit controls the components use: ToggleButton, RadioButton, DatePicker, TimeUpDown, MediaElement, Canvas, Line, and ChildWindow's closing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// A click moves IsChecked on: false, true, then null when IsThreeState.
    /// </summary>
    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        public event RoutedEventHandler Indeterminate;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            IsChecked = IsChecked == true ? (IsThreeState ? (bool?)null : false) : IsChecked == null ? false : true;
        }

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton button = (ToggleButton)d;
            bool? value = (bool?)e.NewValue;
            RoutedEventHandler handler = value == true ? button.Checked : value == false ? button.Unchecked : button.Indeterminate;

            if (handler != null)
            {
                handler(button, new RoutedEventArgs { OriginalSource = button });
            }
        }
    }

    /// <summary>
    /// A scrolling presenter: the members a ScrollViewer calls.
    /// </summary>
    public interface IScrollInfo
    {
        bool CanHorizontallyScroll { get; set; }

        bool CanVerticallyScroll { get; set; }

        ScrollViewer ScrollOwner { get; set; }

        void MouseWheelUp();

        void MouseWheelDown();
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Checking one unchecks the others of its GroupName under the same root (without a group
    /// name: under the same parent).
    /// </summary>
    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);

        public RadioButton()
        {
            Checked += (s, e) => UncheckOthers();
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        protected override void OnToggle()
        {
            IsChecked = true;
        }

        void UncheckOthers()
        {
            DependencyObject scope = GroupName == null ? (DependencyObject)VisualParent ?? Parent : this;

            if (GroupName != null)
            {
                for (DependencyObject d = this; d != null; d = VisualTreeHelper.GetParent(d) ?? (d is FrameworkElement ? ((FrameworkElement)d).Parent : null))
                {
                    scope = d;
                }
            }

            foreach (RadioButton other in Descendants(scope).OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName && r.IsChecked == true).ToList())
            {
                other.IsChecked = false;
            }
        }

        static IEnumerable<DependencyObject> Descendants(DependencyObject d)
        {
            UIElement element = d as UIElement;

            return element == null ? Enumerable.Empty<DependencyObject>() : element.VisualChildren().SelectMany(c => new DependencyObject[] { c }.Concat(Descendants(c)));
        }
    }

    /// <summary>
    /// A date chosen in a calendar (Choose), which then closes.
    /// </summary>
    public class DatePicker : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(DatePicker), null);

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public event RoutedEventHandler CalendarClosed;

        // The user chose a date in the calendar and it closed.
        internal void Choose(DateTime? date)
        {
            SelectedDate = date;

            if (CalendarClosed != null)
            {
                CalendarClosed(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    /// <summary>
    /// A time of day, typed or stepped with the arrow keys.
    /// </summary>
    public class TimeUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimeUpDown), null);

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    /// <summary>
    /// Plays a sound or film: here it only counts what it was asked to play.
    /// </summary>
    public sealed class MediaElement : FrameworkElement
    {
        public TimeSpan Position { get; set; }

        internal int PlayCount { get; private set; }

        public void Play()
        {
            PlayCount++;
        }
    }

    // Children at the top left corner, at their own size; the canvas asks for no room.
    public class Canvas : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(new Rect(new Point(), child.DesiredSize));
            }

            return finalSize;
        }
    }
}

namespace System.Windows.Shapes
{
    public sealed class Line : FrameworkElement
    {
        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }
    }
}

namespace System.Windows.Controls
{
    public partial class ChildWindow
    {
        public event EventHandler<ComponentModel.CancelEventArgs> Closing;

        protected virtual void OnClosing(ComponentModel.CancelEventArgs e)
        {
            if (Closing != null)
            {
                Closing(this, e);
            }
        }

        // Asks OnClosing whether the window may close: true when it is kept open.
        bool CloseCanceled()
        {
            ComponentModel.CancelEventArgs e = new ComponentModel.CancelEventArgs();
            OnClosing(e);

            return e.Cancel;
        }
    }
}
