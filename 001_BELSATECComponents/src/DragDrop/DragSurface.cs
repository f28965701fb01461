/*
 * Runs a drag on the attached element from capture to drop. Drag places the content popup over the
 * pressed point and shares one DragOperation with both popups. It then follows MouseMove: each
 * move resolves a target, reports it to the DragHandler through Enter and Over, and shifts the
 * popup by the pointer's delta. A pointer that rests for a second causes repeated Over calls with
 * true. Mouse-up reports the target once more and calls Drop, and when the drag ends the cleanup
 * calls Finished and closes both popups.
 */
namespace BELSATEC.Components.DragDrop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class DragSurface : DragElement
    {
        public const string DragSourcePropertyName = "DragSource";
        public const string HandlerPropertyName = "DragHandler";
        public const string DragContentPopupPropertyName = "DragContentPopup";
        public const string DragInsertionIndicatorPopupPropertyName = "DragInsertionIndicatorPopup";
        public const string OrientationPropertyName = "Orientation";

        /// <summary>
        /// Set to the source being dragged while a drag runs and cleared in the cleanup; only this
        /// class can set it.
        /// </summary>
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.Register(
            DragSourcePropertyName, typeof (DragSource), typeof (DragSurface), null);

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.Register(
            HandlerPropertyName, typeof (DragHandler), typeof (DragSurface), null);

        /// <summary>
        /// Both popups must be set, or Drag returns without starting.
        /// </summary>
        public static readonly DependencyProperty DragContentPopupProperty = DependencyProperty.Register(
            DragContentPopupPropertyName, typeof (Popup), typeof (DragSurface), null);

        public static readonly DependencyProperty DragInsertionIndicatorPopupProperty = DependencyProperty.Register(
            DragInsertionIndicatorPopupPropertyName, typeof (Popup), typeof (DragSurface), null);

        /// <summary>
        /// Orientation limits the axes on which the content popup follows the pointer; Both is the
        /// default.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            OrientationPropertyName, typeof (DragOrientation), typeof (DragSurface), new PropertyMetadata(DragOrientation.Both));

        /// <summary>
        /// Needs both popups and a DragHandler. If capture fails, no handler call is made. The
        /// method returns right after subscribing, and the rest runs on later mouse events.
        /// </summary>
        public void Drag(DragSource dragSource, Point mouseDownPosition, MouseEventArgs firstMoveArgs)
        {
            // Are all necessary properties hooked up?
            if (DragContentPopup == null || DragInsertionIndicatorPopup == null) return;

            // Check whether we can capture
            if (!AssociatedObject.CaptureMouse()) return;

            DragSource = dragSource;

            DragHandler.Start(dragSource);

            // orgMove holds the last pointer position in surface coordinates; each move shifts the
            // popup by the distance from it.
            var orgMove = firstMoveArgs.GetPosition(AssociatedObject);

            GeneralTransform trans = dragSource.Element.TransformToVisual(AssociatedObject);
            Point sourceOrigin = trans.Transform(new Point(0, 0));

            // Example: source origin (100, 40) and a press at (10, 5) give offsets (110, 45); with
            // Vertical orientation the horizontal offset is 0 and stays there.
            DragContentPopup.HorizontalOffset = (Orientation == DragOrientation.Both || Orientation == DragOrientation.Horizontal)
                                                    ? sourceOrigin.X + mouseDownPosition.X
                                                    : 0;
            DragContentPopup.VerticalOffset = (Orientation == DragOrientation.Both || Orientation == DragOrientation.Vertical)
                                                  ? sourceOrigin.Y + mouseDownPosition.Y
                                                  : 0;

            DragEventArgs lastDragEventArgs = null;
            DragTarget dragTarget = null;

            // MousePosition is the first move relative to the popup: a first move at (112, 47)
            // with offsets (110, 45) gives (2, 2).
            var dragOperation = new DragOperation {
                MousePosition = new Point(orgMove.X - DragContentPopup.HorizontalOffset, orgMove.Y - DragContentPopup.VerticalOffset)
            };

            // One DragOperation serves both popups, so their bindings see the same state.
            DragContentPopup.DataContext = DragInsertionIndicatorPopup.DataContext = dragOperation;
            DragContentPopup.IsOpen = DragInsertionIndicatorPopup.IsOpen = true;

            var mouseMove = Observable.FromEventPattern<MouseEventArgs>(AssociatedObject, "MouseMove")
                .Do(e =>
                {
                    // Enter is called on every move, with a null target too when nothing is under
                    // the pointer.
                    dragTarget = DragTarget(e.EventArgs);
                    DragHandler.Enter(dragTarget);

                    // A new DragEventArgs is made per move and kept in lastDragEventArgs so the
                    // hover timer can repeat Over with the latest position.
                    lastDragEventArgs = new DragEventArgs(AssociatedObject, e.EventArgs) {DragOperation = dragOperation};

                    if (dragTarget != null)
                        DragHandler.Over(lastDragEventArgs, false);
                    else
                    {
                        lastDragEventArgs.DragOperation.DragIndicator = DragIndicator.None;
                        lastDragEventArgs.DragOperation.DragEffects = DragEffects.NotAllowed;
                    }

                    var relativeMove = e.EventArgs.GetPosition(AssociatedObject);
                    // Example: with orgMove (112, 47), a move to (120, 50) adds 8 and 3 to the
                    // offsets, on the axes the orientation allows.
                    if (Orientation == DragOrientation.Both || Orientation == DragOrientation.Horizontal)
                        DragContentPopup.HorizontalOffset = DragContentPopup.HorizontalOffset + (relativeMove.X - orgMove.X);

                    if (Orientation == DragOrientation.Both || Orientation == DragOrientation.Vertical)            
                        DragContentPopup.VerticalOffset = DragContentPopup.VerticalOffset + (relativeMove.Y - orgMove.Y);

                    orgMove = relativeMove;
                });

            var moves = mouseMove.Select(e => e);

            // After each move a timer waits 1000 ms, then ticks every 250 ms until the next
            // MouseMove, calling Over with true while a target is known. ObserveOn, using the
            // context current during the move event, brings these calls back from the timer's
            // thread.
            moves = moves.SelectMany(e => Observable.Timer(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(250))
                .ObserveOn(System.Threading.SynchronizationContext.Current).TakeUntil(Observable.FromEventPattern(AssociatedObject, "MouseMove"))
                .Do(_ =>
                {
                    if (dragTarget != null)
                        DragHandler.Over(lastDragEventArgs, true);
                }), (e, _) => e);

            // On release the target under the release point is reported first, so Drop acts on
            // where the button came up.
            var mouseUp = Observable.FromEventPattern(AssociatedObject, "MouseLeftButtonUp")
                .Do(e =>
                {
                    DragHandler.Enter(DragTarget(e.EventArgs as MouseEventArgs));
                    DragHandler.Drop();
                });

            // The drag ends on mouse-up or lost capture; until then the per-move work runs only
            // through this subscribed chain.
            IObservable<EventPattern<MouseEventArgs>> mouseEnd = moves.TakeUntil(mouseUp.Merge(Observable.FromEventPattern(AssociatedObject, "LostMouseCapture")));

            // Finally runs once the stream ends and restores the surface: Finished is called, both
            // popups close, and their DataContext and DragSource are cleared.
            mouseEnd.Finally(() =>
                {
                    DragHandler.Finished();
     
                    DragInsertionIndicatorPopup.IsOpen = DragContentPopup.IsOpen = false;
                    DragInsertionIndicatorPopup.DataContext = DragContentPopup.DataContext = null;

                    DragSource = null;
                }).Subscribe();
        }

        public DragSource DragSource
        {
            get { return (DragSource) GetValue(DragSourceProperty); }
            private set { SetValue(DragSourceProperty, value); }
        }

        public DragHandler DragHandler
        {
            get { return (DragHandler) GetValue(DragHandlerProperty); }
            set { SetValue(DragHandlerProperty, value); }
        }

        public Popup DragContentPopup
        {
            get { return (Popup) GetValue(DragContentPopupProperty); }
            set { SetValue(DragContentPopupProperty, value); }
        }

        public Popup DragInsertionIndicatorPopup
        {
            get { return (Popup) GetValue(DragInsertionIndicatorPopupProperty); }
            set { SetValue(DragInsertionIndicatorPopupProperty, value); }
        }

        public DragOrientation Orientation
        {
            get { return (DragOrientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Picks the element under the pointer. With Both it is the event's own source; otherwise
        /// the pointer, in root-visual coordinates, is clamped into the surface bounds and
        /// hit-tested. Vertical fixes X at the centre and keeps Y 3 px inside the edges, and
        /// Horizontal does the reverse. Example: bounds (0, 0, 200, 100), Vertical, pointer (20,
        /// 150) gives (100, 97).
        /// </summary>
        FrameworkElement OriginalSource(MouseEventArgs e)
        {
            switch (Orientation)
            {
                case DragOrientation.Both:
                    return e.OriginalSource as FrameworkElement;
            }

            var overallPoint = e.GetPosition(Application.Current.RootVisual);
            var pos = AssociatedObject.TransformToVisual(Application.Current.RootVisual).Transform(new Point(0, 0));

            var bounds = new Rect(pos, new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight));

            double vertOffset = (Orientation == DragOrientation.Vertical) ? bounds.Width/2 : 3;
            double horOffset = (Orientation == DragOrientation.Horizontal) ? bounds.Height/2 : 3;

            var middlePoint = new Point(
                overallPoint.X < bounds.Left + vertOffset ? bounds.Left + vertOffset : overallPoint.X > bounds.Right - vertOffset ? bounds.Right - vertOffset : overallPoint.X, 
                overallPoint.Y < bounds.Top + horOffset ? bounds.Top + horOffset : overallPoint.Y > bounds.Bottom - horOffset ? bounds.Bottom - horOffset : overallPoint.Y);

            // Returns the first element the hit test yields, or null when there is none or it is
            // not a FrameworkElement.
            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(middlePoint, AssociatedObject);

            return elements.FirstOrDefault() as FrameworkElement;
        }

        /// <summary>
        /// Matches a target only when its DragType equals the surface's own.
        /// </summary>
        bool Filter(DragTarget t)
        {
            return t.DragType == DragType;
        }
    }
}
