/*
 * Invokes its actions after the associated element has gone Timeout seconds without a key press,
 * left mouse down, mouse move or wheel event, and repeats after each firing. It works only while
 * IsEnabled is true and Timeout is above zero. _loadedOrUnloaded alternates between a one-shot
 * Unloaded listener and a one-shot Loaded listener, so the countdown stops while the element is
 * unloaded and restarts on its next Loaded. _disposable holds the running countdown.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public class IdleTrigger : TriggerBase<UIElement>
    {
        #region Constants/Statics

        public const string IsEnabledPropertyName = "IsEnabled";
        public const string TimeoutPropertyName = "Timeout";

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register(IsEnabledPropertyName, typeof(bool), typeof(IdleTrigger), 
            new PropertyMetadata(false, OnIsEnabledPropertyChanged));

        public static readonly DependencyProperty TimeoutProperty =
            DependencyProperty.Register(TimeoutPropertyName, typeof(int), typeof(IdleTrigger),
            new PropertyMetadata(0, OnTimeoutPropertyChanged));

        #endregion

        #region Fields

        private IDisposable _disposable;

        private IDisposable _loadedOrUnloaded;

        #endregion

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            // The cycle starts by waiting for Unloaded, and the countdown starts at once if
            // enabled.
            BindToUnloaded();

            if (IsEnabled)
            {
                Enable();
            }
        }

        protected override void OnDetaching()
        {
            // Ends the pending Loaded or Unloaded listener and the countdown, so neither calls
            // back after detaching.
            _loadedOrUnloaded.Dispose();
            Disable();

            base.OnDetaching();
        }

        #endregion

        #region Methods

        private void BindToLoaded()
        {
            _loadedOrUnloaded = Observable.FromEventPattern(AssociatedObject, "Loaded")
                .Take(1)
                .Subscribe(_ =>
                {
                    if (IsEnabled)
                    {
                        Enable();
                    }

                    BindToUnloaded();
                });
        }

        private void BindToUnloaded()
        {
            _loadedOrUnloaded = Observable.FromEventPattern(AssociatedObject, "Unloaded")
                .Take(1)
                .Subscribe(_ =>
                    {
                        // When disabled, IsEnabledChanged has already stopped the countdown.
                        if (IsEnabled)
                        {
                            Disable();
                        }

                        BindToLoaded();
                    });
        }

        private void IsEnabledChanged(bool isEnabled)
        {
            // Changes made before attachment are ignored here; OnAttached reads IsEnabled instead.
            if (AssociatedObject != null)
            {
                if (isEnabled)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        private void Enable()
        {
            PropertyChanged();
        }

        private void Disable()
        {
            if (_disposable != null)
            {
                _disposable.Dispose();
                _disposable = null;
            }
        }

        private void PropertyChanged()
        {
            // Disposing first keeps at most one countdown running, so a new Timeout restarts it
            // with the new value and a Timeout of 0 simply stops it.
            Disable();

            if (AssociatedObject != null && IsEnabled && Timeout > 0)
            {
                var eventPatterns = Observable.FromEventPattern(AssociatedObject, "KeyDown")
                    .Merge(Observable.FromEventPattern(AssociatedObject, "MouseLeftButtonDown"))
                    .Merge(Observable.FromEventPattern(AssociatedObject, "MouseMove"))
                    .Merge(Observable.FromEventPattern(AssociatedObject, "MouseWheel"));


                // With Timeout 30 the timer fires 30 s after subscribing and Repeat starts another
                // 30 s. Input at 10 s completes that round through TakeUntil without firing, and
                // Repeat begins a fresh 30 s, so each input restarts the countdown.
                var observable = Observable.Timer(TimeSpan.FromSeconds(Timeout))
                    .ObserveOn(SynchronizationContext.Current)
                    .TakeUntil(eventPatterns)
                    .Repeat();

                _disposable = observable.Subscribe(_ => InvokeActions(null));
            }
        }
        #endregion

        #region Properties

        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }

            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        public int Timeout
        {
            get
            {
                return (int)GetValue(TimeoutProperty);
            }

            set
            {
                SetValue(TimeoutProperty, value);
            }
        }

        #endregion

        #region Callbacks

        private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IdleTrigger).IsEnabledChanged((bool)e.NewValue);
        }

        private static void OnTimeoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IdleTrigger).PropertyChanged();
        }

        #endregion
    }
}
