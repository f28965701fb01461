using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public partial class MenuItemStates : Behavior<UIElement>
    {
        public const string StatePropertyName = "State";
        public const string EventPropertyName = "Event";
        public const string AutoCloseDelayPropertyName = "AutoCloseDelay";

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(StatePropertyName, typeof(MenuItemState), typeof(MenuItemStates),
            new PropertyMetadata(MenuItemState.Normal));

        public static readonly DependencyProperty EventProperty = DependencyProperty.Register(EventPropertyName, typeof(MenuItemEvent), typeof(MenuItemStates),
            new PropertyMetadata(MenuItemEvent.None, OnEventChanged));

        /// <summary>
        /// The default delay is zero, so a deferred reset still happens asynchronously, just
        /// without waiting.
        /// </summary>
        public static readonly DependencyProperty AutoCloseDelayProperty = DependencyProperty.Register(AutoCloseDelayPropertyName, typeof(Duration), typeof(MenuItemStates),
            new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(0))));

        /// <summary>
        /// True exactly while an auto-close timer is pending; _timer is non-null only then.
        /// </summary>
        private bool _resetDeferred;

        private IDisposable _timer;

        /// <summary>
        /// State machine driven by the Event property. Events a state does not list are ignored;
        /// for example, Reset does nothing in DescendantVisible.
        /// </summary>
        private void OnEvent(MenuItemEvent e)
        {
            switch (State)
            {
                case MenuItemState.Normal:
                    switch (e)
                    {
                        case MenuItemEvent.Reset:
                            ResetDeferred = false;
                            break;

                        case MenuItemEvent.HeaderEnter:
                            State = MenuItemState.HeaderSelected;
                            break;

                        case MenuItemEvent.ContentOpen:
                        case MenuItemEvent.ContentEnter:
                        case MenuItemEvent.DescendantEnter:
                            State = MenuItemState.ContentVisible;
                            break;

                        case MenuItemEvent.HeaderLeave:
                        case MenuItemEvent.ContentClose:
                        case MenuItemEvent.ContentLeave:
                            return;
                    }
                    break;

                case MenuItemState.HeaderSelected:
                    switch (e)
                    {
                        case MenuItemEvent.Reset:
                            State = MenuItemState.Normal;
                            ResetDeferred = false;
                            break;

                        case MenuItemEvent.HeaderEnter:
                            // Back over the header within AutoCloseDelay: the pending reset is
                            // cancelled.
                            ResetDeferred = false;
                            break;

                        case MenuItemEvent.ContentOpen:
                            State = MenuItemState.ContentVisible;
                            break;

                        case MenuItemEvent.ContentClose:
                            State = MenuItemState.Normal;
                            break;

                        case MenuItemEvent.HeaderLeave:
                            // Leaving the header only schedules a reset, so entering the content
                            // within AutoCloseDelay cancels it before the menu closes.
                            ResetDeferred = true;
                            break;

                        case MenuItemEvent.ContentEnter:
                        case MenuItemEvent.DescendantEnter:
                            ResetDeferred = false;
                            State = MenuItemState.ContentVisible;
                            break;

                        case MenuItemEvent.ContentLeave:
                            break;
                    }
                    break;

                case MenuItemState.ContentVisible:
                    switch (e)
                    {
                        case MenuItemEvent.Reset:
                            State = MenuItemState.Normal;
                            ResetDeferred = false;
                            ReleaseParent();
                            break;

                        case MenuItemEvent.HeaderEnter:
                            ResetDeferred = false;
                            break;

                        case MenuItemEvent.ContentOpen:
                            break;

                        case MenuItemEvent.ContentClose:
                            State = MenuItemState.Normal;
                            ResetDeferred = false;
                            break;

                        case MenuItemEvent.ContentEnter:
                            ResetDeferred = false;
                            KeepParentVisible();
                            break;

                        case MenuItemEvent.HeaderLeave:
                        case MenuItemEvent.ContentLeave:
                            ResetDeferred = true;
                            break;

                        case MenuItemEvent.DescendantEnter:
                            ResetDeferred = false;
                            State = MenuItemState.DescendantVisible;
                            break;
                    }
                    break;

                case MenuItemState.DescendantVisible:
                    switch (e)
                    {
                        case MenuItemEvent.ContentClose:
                            State = MenuItemState.Normal;
                            break;

                        case MenuItemEvent.HeaderEnter:
                        case MenuItemEvent.ContentEnter:
                            ResetDeferred = false;
                            State = MenuItemState.ContentVisible;
                            break;

                        case MenuItemEvent.DescendantLeave:
                            ResetDeferred = false;
                            State = MenuItemState.Normal;
                            ReleaseParent();
                            break;

                        case MenuItemEvent.HeaderLeave:
                        case MenuItemEvent.ContentLeave:
                        case MenuItemEvent.DescendantEnter:
                            break;
                    }
                    break;
            }
        }

        public MenuItemState State
        {
            get { return (MenuItemState)GetValue(StateProperty); }
            // Private, so State changes only by writing Event.
            private set { SetValue(StateProperty, value); }
        }

        private bool ResetDeferred
        {
            get { return _resetDeferred; }
            set
            {
                // Only a change of value starts or stops the timer. Deferring again while a timer
                // is pending does not restart it, so the delay counts from the first leave.
                if (value && !_resetDeferred)
                {
                    // The timer fires off the UI thread. ObserveOn posts to the context captured
                    // when the timer starts, so Event is set where the dependency object can be
                    // used.
                    _timer = Observable.Timer(AutoCloseDelay.TimeSpan).ObserveOn(System.Threading.SynchronizationContext.Current).Subscribe(_ => { Event = MenuItemEvent.Reset; });
                }
                else if (!value && _resetDeferred)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                _resetDeferred = value;
            }
        }

        public MenuItemEvent Event
        {
            get { return (MenuItemEvent)GetValue(EventProperty); }

            set
            {
                // Change callbacks run only when the value differs, so the same event written
                // twice in a row is handled once.
                SetValue(EventProperty, value);
            }
        }

        private static void OnEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MenuItemStates).OnEvent((MenuItemEvent)e.NewValue);
        }

        public Duration AutoCloseDelay
        {
            get { return (Duration)GetValue(AutoCloseDelayProperty); }
            set { SetValue(AutoCloseDelayProperty, value); }
        }
    }
}
