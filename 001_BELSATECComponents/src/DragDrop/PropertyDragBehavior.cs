/*
 * Turns left-button drags on the attached element into changes of the HorizontalProperty and
 * VerticalProperty numbers, clamped at MinValue. A press records the start point and captures the
 * mouse, and each MouseMove until capture is lost adds its delta to the enabled axes. The whole
 * pipeline is built once in OnAttached and kept in _subscription.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BELSATEC.Components.DragDrop
{
    public class PropertyDragBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Registered with null metadata, so it starts at 0.0; drags add deltas to whatever it
        /// holds, including a value set by a binding.
        /// </summary>
        public static readonly DependencyProperty HorizontalPropertyProperty = DependencyProperty.Register("HorizontalProperty", typeof(Double), typeof(PropertyDragBehavior), null);

        public const string HorizontalPropertyPropertyName = "HorizontalProperty";

        public double HorizontalProperty
        {
            get
            {
                return (double)GetValue(HorizontalPropertyProperty);
            }
            set
            {
                SetValue(HorizontalPropertyProperty, value);
            }
        }


        public static readonly DependencyProperty VerticalPropertyProperty = DependencyProperty.Register("VerticalProperty", typeof(Double), typeof(PropertyDragBehavior), null);

        public const string VerticalPropertyPropertyName = "VerticalProperty";

        public double VerticalProperty
        {
            get
            {
                return (double)GetValue(VerticalPropertyProperty);
            }
            set
            {
                SetValue(VerticalPropertyProperty, value);
            }
        }


        /// <summary>
        /// A drag never sets either property below this, though a value already below it stays
        /// until the next applied move.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Double), typeof(PropertyDragBehavior), null);

        public const string MinValuePropertyName = "MinValue";

        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }


        /// <summary>
        /// An axis that is not selected gets a delta of 0 and is never written.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(DragOrientation), typeof(PropertyDragBehavior), new PropertyMetadata(DragOrientation.Both));

        public const string OrientationPropertyName = "Orientation";

        public DragOrientation Orientation
        {
            get
            {
                return (DragOrientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        private IDisposable _subscription;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Pointer position relative to the root, shared by the press and move handlers; each
            // move's delta is measured from it.
            var orgPoint = new Point();
            // Where passes a press on only if CaptureMouse succeeds, so moves keep coming while
            // the pointer is outside the element, until LostMouseCapture ends that drag.
            var mouseMoves = Observable.FromEventPattern<MouseButtonEventArgs>(AssociatedObject, "MouseLeftButtonDown")
                .Do(a => orgPoint = a.EventArgs.GetPosition(null))
                .Where(e => AssociatedObject.CaptureMouse())
                .SelectMany(e => Observable.FromEventPattern<MouseEventArgs>(AssociatedObject, "MouseMove")
                    .TakeUntil(Observable.FromEventPattern<MouseEventArgs>(AssociatedObject, "LostMouseCapture")),
                    (e, e2) => e2.EventArgs);

            // Everything stops when the element unloads and starts again when it loads. Kept so
            // that detaching stops it too.
            var moves = mouseMoves.TakeUntil(Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Unloaded"));
            // Switch keeps one drag pipeline live at a time: each Loaded replaces the previous
            // inner subscription with a fresh one.
            _subscription = Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Loaded").Select(e => moves).StartWith(moves).Switch()
                .Subscribe(args =>
                    {
                        var position = args.GetPosition(null);
                        var dragDeltaPoint = new Point(Orientation == DragOrientation.Horizontal || Orientation == DragOrientation.Both ? position.X - orgPoint.X : 0
                            , Orientation == DragOrientation.Vertical || Orientation == DragOrientation.Both ? position.Y - orgPoint.Y : 0);
                        var posElement = args.GetPosition(AssociatedObject);
                        // A move applies only when, on some axis, the delta has the sign of the
                        // pointer's position inside the element: +5 with X = 30 gives 150 > 0 and
                        // applies, while +5 with X = -10 does not. If either axis passes, both
                        // enabled axes update.
                        if (dragDeltaPoint.X * posElement.X > 0 || dragDeltaPoint.Y * posElement.Y > 0)
                        {
                            if (Orientation == DragOrientation.Horizontal || Orientation == DragOrientation.Both)
                                HorizontalProperty = Math.Max(MinValue, HorizontalProperty + dragDeltaPoint.X);
                            if (Orientation == DragOrientation.Vertical || Orientation == DragOrientation.Both)
                                VerticalProperty = Math.Max(MinValue, VerticalProperty + dragDeltaPoint.Y);
                        }
                        // Moved on even after a skipped move, so a rejected delta is dropped
                        // rather than carried into the next one.
                        orgPoint = position;
                    });


        }

        protected override void OnDetaching()
        {
            _subscription.Dispose();
            base.OnDetaching();
        }
    }
}
