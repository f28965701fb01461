/*
 * Works with the nearest GridLayoutParent ancestor to defer layout. When Policy has a width or
 * height policy that LayoutPresenter.IsInitialPolicy accepts, the parent is told through
 * DeferredLoadingElement(true) that an element is pending. When the trigger fires,
 * OnDeferredElementLoaded reports that the element is loaded. Both steps run only while the action
 * is enabled. The policy is checked on attach and on each Policy change.
 */
using BELSATEC.Core;
using BELSATEC.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace BELSATEC.Components.Layout
{
    public class InitialLayoutPolicyAction : TriggerAction<UIElement>
    {
        #region Constants/Statics
        public const string PolicyPropertyName = "Policy";

        public static readonly DependencyProperty PolicyProperty =
            DependencyProperty.Register(PolicyPropertyName, typeof(LayoutPolicy), typeof(InitialLayoutPolicyAction),
            new PropertyMetadata(OnPolicyPropertyChanged));
        #endregion
        #region Overrides
        protected override void OnAttached()
        {
            base.OnAttached();

            var policy = Policy;
            if (policy != null)
            {
                PolicyChanged(policy);
            }
        }

        private void PolicyChanged(LayoutPolicy policy)
        {
            // Either dimension qualifying is enough, and each qualifying call repeats
            // DeferredLoadingElement(true).
            if (IsEnabled && policy != null && 
                (LayoutPresenter.IsInitialPolicy(policy.WidthPolicy) || LayoutPresenter.IsInitialPolicy(policy.HeightPolicy)))
            {
                // The search starts at the associated element itself and takes the first
                // GridLayoutParent found; when there is none, nothing happens.
                var layout = AssociatedObject.GetAncestorsOrSelf().OfType<GridLayoutParent>().FirstOrDefault();
                if (layout != null)
                {
                    layout.DeferredLoadingElement(true);
                }
            }
        }

        protected override void Invoke(object parameter)
        {
            if (IsEnabled)
            {
                // Each firing of the trigger sends one OnDeferredElementLoaded to the ancestor
                // found.
                var layout = AssociatedObject.GetAncestorsOrSelf().OfType<GridLayoutParent>().FirstOrDefault();
                if (layout != null)
                {
                    layout.OnDeferredElementLoaded();
                }
            }
        }
        #endregion
        #region Properties
        public LayoutPolicy Policy
        {
            get
            {
                return (LayoutPolicy)GetValue(PolicyProperty);
            }

            set
            {
                SetValue(PolicyProperty, value);
            }
        }
        #endregion
        #region Callbacks
        private static void OnPolicyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InitialLayoutPolicyAction).PolicyChanged(e.NewValue as LayoutPolicy);
        }
        #endregion
    }
}
