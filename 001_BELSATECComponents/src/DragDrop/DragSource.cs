/*
 * Turns a press of the left mouse button followed by a move into the start of a drag. Each press
 * opens a window that keeps only the first MouseMove and closes on LostMouseCapture or
 * MouseLeftButtonUp, so a click without movement starts nothing. The pair then goes to
 * DragSurface.BeginDrag with the press position relative to the element. Listening follows
 * IsEnabled and stops for good when the element is Unloaded.
 */
namespace BELSATEC.Components.DragDrop
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using BELSATEC.Core;
    using Observable = System.Reactive.Linq.Observable;

    public class DragSource : DragElement
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            var dragEvents = Observable.FromEventPattern<MouseButtonEventArgs>(AssociatedObject, "MouseLeftButtonDown")
                .SelectMany(e => Observable
                    .FromEventPattern<MouseEventArgs>(AssociatedObject, "MouseMove")
                        .TakeUntil(Observable.FromEventPattern(AssociatedObject, "LostMouseCapture")
                            .Merge(Observable.FromEventPattern(AssociatedObject, "MouseLeftButtonUp")))
                        .Take(1), (e, e2) => new
                            {
                                MouseDown = e.EventArgs,
                                MouseMove = e2.EventArgs
                            });

            var unloaded = Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Unloaded");

            // Each call builds a fresh subscription; the caller keeps it in subscriber so that
            // disabling can dispose it.
            Func<IDisposable> Subscribe = () => dragEvents
                .TakeUntil(unloaded)
                .Subscribe(e => DragSurface.BeginDrag(this,
                    e.MouseDown.GetPosition(AssociatedObject),
                    e.MouseMove));

            IDisposable subscriber = null;
            if (IsEnabled)
                subscriber = Subscribe();

            // Reacts to each IsEnabled change: enabling subscribes again, and disabling disposes
            // the current subscription.
            DependencyPropertyObservable.FromDependencyProperty(this, new[] { IsEnabledPropertyName }).TakeUntil(unloaded)
                .Subscribe(_ =>
                    {
                        if (IsEnabled)
                            subscriber = Subscribe();
                        else
                        {
                            subscriber.Dispose();
                            subscriber = null;
                        }
                    });
        }
    }
}
