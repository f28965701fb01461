/*
 * Runs its trigger actions for a left-button press on a table row, choosing when by the row's
 * Model. Without multi-row selection, or on a row not yet selected, the actions run at mouse down.
 * On an already selected row in a multi-select table they run at release or lost capture, but only
 * if no mouse move comes first.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using BELSATEC.ViewModels;

namespace BELSATEC.Components.Table
{
    public class RowClickTrigger : System.Windows.Interactivity.TriggerBase<System.Windows.UIElement>
    {
       /// <summary>
       /// Read at every mouse down through Model.Table and Model.IsSelected, so it must be set
       /// before the first press.
       /// </summary>
       public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(
                "Model", typeof(TableRow), typeof(RowClickTrigger), null);
        public const string ModelPropertyName = "Model";
        public TableRow Model
        {
            get { return (TableRow)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private IDisposable _subscription;

        protected override void OnAttached()
        {
            base.OnAttached();

            var mouseDown =
                Observable.FromEventPattern(
                        AssociatedObject, "MouseLeftButtonDown");
            var mouseUp =
                Observable.FromEventPattern(
                    AssociatedObject, "MouseLeftButtonUp")
                .Merge(
                    Observable.FromEventPattern(
                        AssociatedObject, "LostMouseCapture"));
            var mouseMove =
                Observable.FromEventPattern(
                    AssociatedObject, "MouseMove");

            // Drag select
            var dragSelect =
                mouseDown
                .Where(e => !Model.Table.MultiRowSelection || !Model.IsSelected);

            // Multi selected click
            var multiSelect =
                mouseDown
                .Where(e => Model.Table.MultiRowSelection && Model.IsSelected)
                .SelectMany(
                    e =>
                    {
                        // Waits for the first release or capture loss after this press; a mouse
                        // move first ends the wait with no click.
                        return
                            mouseUp
                            .TakeUntil(mouseMove)
                            .Take(1);
                    },
                    (e, e2) =>
                    {
                        return e2;
                    });

            // Stop when Unloaded
            var unloaded =
                Observable.FromEventPattern<RoutedEventArgs>(
                    AssociatedObject, "Unloaded");
            // Ends the subscription when the element is unloaded so the handlers do not outlive
            // it; each load starts it again. Kept so that detaching ends it too.
            var clicks =
                multiSelect
                .Merge(dragSelect)
                .TakeUntil(unloaded);
            // StartWith covers an element that is already loaded when attached, and Switch drops
            // the previous click stream each time Loaded fires again, so one press never fires
            // twice.
            _subscription =
                Observable.FromEventPattern<RoutedEventArgs>(
                    AssociatedObject, "Loaded")
                .Select(e => clicks)
                .StartWith(clicks)
                .Switch()
                .Subscribe(e => InvokeActions(e.EventArgs));
        }

        protected override void OnDetaching()
        {
            // Assumes OnAttached ran, since it disposes the subscription built there.
            _subscription.Dispose();
            base.OnDetaching();
        }
    }
}
