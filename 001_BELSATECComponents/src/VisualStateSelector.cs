using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.Expression.Interactivity;

namespace BELSATEC.Components
{
    /// <summary>
    /// Allows you to apply VisualState based on a state binding.
    /// </summary>
    public partial class VisualStateSelector : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Manages the state of the associated object using the StatesProperty and
        /// VisualStates in the StatesProperty.
        /// </summary>
        public const string StatePropertyName = "State";

        /// <summary>
        /// Determins whether or not to use transitions when applying a new VisualState.
        /// </summary>
        public const string UseTransitionsPropertyName = "UseTransitions";

        /// <summary>
        /// Identifies the StateProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            StatePropertyName, typeof(string), typeof(VisualStateSelector), new PropertyMetadata(OnStatePropertyChanged)
            );

        /// <summary>
        /// Identifies the UseTransitionsProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty UseTransitionsProperty = DependencyProperty.Register(
            UseTransitionsPropertyName, typeof(bool), typeof(VisualStateSelector), new PropertyMetadata(true)
            );

        private bool _isInitialized;
        private FrameworkElement _backingTargetObject;

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Applying the state is deferred to the dispatcher because the State binding is set
            // before the target control is reachable. The first apply is made without transitions.
            AssociatedObject.Dispatcher.BeginInvoke(() =>
                {
                    _isInitialized = true; // the DependencyProerty is set before the TargetObject is available
                    StateChanged(State, false); // apply the State on Attach
                });
        }

        private void StateChanged(string state, bool useTransitions)
        {
            // State changes that arrive before the deferred initialization are not applied
            // immediately. The deferred call picks up the latest State instead.
            if (_isInitialized && TargetObject != null)
            {
                VisualStateUtilities.GoToState(TargetObject, state, useTransitions);
            }
        }

        private FrameworkElement TargetObject
        {
            // The nearest stateful control is looked up once and cached. A null result is not
            // cached, so the lookup is tried again on later calls.
            get { return _backingTargetObject ?? (_backingTargetObject = FindNearestStatefulControl(AssociatedObject)); }
        }

        /// <summary>
        /// Gets or sets the state of the visual state selector's associated UI element.
        /// </summary>
        public string State
        {
            get { return (string)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        private static void OnStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stateSelectionBehavior = d as VisualStateSelector;
            // A State that is not a string, or a null State, passes null through to GoToState.
            stateSelectionBehavior.StateChanged(e.NewValue as string, stateSelectionBehavior.UseTransitions);
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to use the VisualStateManager's
        /// GoToState method overload that enables or disables transitions.
        /// </summary>
        public bool UseTransitions
        {
            get { return (bool)GetValue(UseTransitionsProperty); }
            set { SetValue(UseTransitionsProperty, value); }
        }
    }
}
