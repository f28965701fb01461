/*
 * Fires the trigger's actions when a UIElement gets two left-button presses within 200 ms with no
 * mouse movement between them. Listening stops when the element unloads or the trigger detaches.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public class DoubleClickTrigger : TriggerBase<UIElement>
    {
        private IDisposable _events;

        protected override void OnAttached()
        {
            base.OnAttached();

            var unloaded = Observable.FromEventPattern(
                this.AssociatedObject,
                "Unloaded");
            var leftButtonDown = Observable.FromEventPattern(
                this.AssociatedObject,
                "MouseLeftButtonDown");
            var mouseMove = Observable.FromEventPattern(
                this.AssociatedObject,
                "MouseMove");
            // For each press e1, a new inner query subscribes only after e1 is delivered, so it
            // waits for a later press. The timer is observed on the synchronization context
            // captured at attach time. Example: three presses 50 ms apart fire twice, because the
            // second press both completes the first window and opens its own.
            var doubleClick = from e1 in leftButtonDown
                              from e2 in
                                  leftButtonDown.TakeUntil(Observable.Timer(TimeSpan.FromMilliseconds(200))
                                  .ObserveOn(SynchronizationContext.Current))
                                  .TakeUntil(mouseMove)
                                  .Take(1)
                              select e1;
            this._events = doubleClick.TakeUntil(unloaded)
                .Subscribe(_ => base.InvokeActions(null));
        }

        protected override void OnDetaching()
        {
            this._events.Dispose();
            this._events = null;
            base.OnDetaching();
        }
    }
}
