/*
 * Connects a control to a focus view model. When the view model flips focus, the control takes
 * focus, and local actions from the view model go to BubbleLocalAction. The control's own focus
 * and its readiness are reported back through the static FocusOwner. ViewModelChanged keeps one
 * CompositeDisposable: it is built on attach, on a view model change or on a new load, and
 * disposed on a view model change or an unload.
 */
namespace BELSATEC.Components
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using BELSATEC.Core;
    using System.Reactive.Linq;
    using Observable = System.Reactive.Linq.Observable;

    public partial class FocusService : Behavior<Control>
    {
        public const string ViewModelPropertyName = "ViewModel";

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            ViewModelPropertyName, typeof(ViewModels.FocusService), typeof(FocusService), new PropertyMetadata(OnViewModelPropertyChanged));

        /// <summary>
        /// Null while nothing is wired; AssociatedObject_Loaded uses this to decide whether to wire
        /// again.
        /// </summary>
        private IDisposable _subscriptions;

        protected override void OnAttached()
        {
            base.OnAttached();

            ViewModelChanged(null, ViewModel);
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded again after an unload: the subscriptions are wired anew to the view model.
            if (_subscriptions == null)
                ViewModelChanged(null, ViewModel);
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the subscriptions on unload, as a change from the view model to none would,
            // and keeps the view model and its binding for the next load.
            ViewModelChanged(ViewModel, null);
        }

        private void ViewModelChanged(ViewModels.FocusService oldFocusService, ViewModels.FocusService newFocusService)
        {
            // Existing subscriptions are disposed before new ones are made.
            if (oldFocusService != null && _subscriptions != null)
            {
                _subscriptions.Dispose();
                _subscriptions = null;
            }

            // AssociatedObject is null when the property is set before attach; OnAttached then
            // wires up the current view model.
            if (AssociatedObject != null && newFocusService != null)
            {
                _subscriptions = new System.Reactive.Disposables.CompositeDisposable(
                    Observable.FromEventPattern(newFocusService, "FocusFlipped").Subscribe(_ => AssociatedObject.Focus()),
                    Observable.FromEventPattern<ViewModels.LocalActionArgs>(newFocusService, "LocalAction").Subscribe(a => BubbleLocalAction(a.EventArgs)),
                    Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "GotFocus").Subscribe(a =>
                    {
                        // Only focus landing on the control itself, not on a child, hands server
                        // focus back, and only when a FocusOwner exists.
                        if (a.EventArgs.OriginalSource == AssociatedObject && ViewModels.FocusService.FocusOwner != null)
                            ViewModels.FocusService.FocusOwner.DispatchServerFocus(false);
                    }),
                    Observable.Merge(Observable.FromEventPattern(Server.Current, "UIInteractive"), Observable.FromEventPattern(AssociatedObject, "Loaded"))
                        .TakeUntil(Observable.FromEventPattern(AssociatedObject, "Unloaded"))
                        .Subscribe(_ => AssociatedObject.Dispatcher.BeginInvoke(() =>
                            {
                                if(ViewModels.FocusService.FocusOwner != null)
                                    ViewModels.FocusService.FocusOwner.DispatchServerFocus(false);
                                else
                                    AssociatedObject.Focus();
                            }
                        )));
            }
        }

        public ViewModels.FocusService ViewModel
        {
            get { return (ViewModels.FocusService) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Routes each change of the ViewModel property, including those made before attach, to
        /// ViewModelChanged.
        /// </summary>
        private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FocusService).ViewModelChanged(e.OldValue as ViewModels.FocusService, e.NewValue as ViewModels.FocusService);
        }
    }
}
