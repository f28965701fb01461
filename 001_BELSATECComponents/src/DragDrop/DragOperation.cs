/*
 * Holds the live state of one drag as dependency properties, so XAML bindings can follow it: the
 * indicator to show, the insertion bounds, the allowed effect and the pointer position.
 * DragSurface.Drag creates one instance per drag and makes it the DataContext of both its popups.
 * It sets MousePosition once at the start, and sets the indicator and effects itself only when no
 * target is under the pointer.
 */
namespace BELSATEC.Components.DragDrop
{
    using System.Windows;

    public class DragOperation : DependencyObject
    {
        /// <summary>
        /// These constants are the registered property names, so they match the strings used in
        /// bindings and change notifications.
        /// </summary>
        public const string DragIndicatorPropertyName = "DragIndicator";
        public const string InsertionBoundsPropertyName = "InsertionBounds";
        public const string DragEffectsPropertyName = "DragEffects";
        public const string MousePositionPropertyName = "MousePosition";

        /// <summary>
        /// Indicator and effects default to None; InsertionBounds and MousePosition are registered
        /// without metadata, so no default is declared for them.
        /// </summary>
        public static readonly DependencyProperty DragIndicatorProperty = DependencyProperty.Register(
            DragIndicatorPropertyName, typeof (DragIndicator), typeof (DragOperation), new PropertyMetadata(DragIndicator.None));

        public static readonly DependencyProperty InsertionBoundsProperty = DependencyProperty.Register(
            InsertionBoundsPropertyName, typeof (Rect), typeof (DragOperation), null);

        public static readonly DependencyProperty DragEffectsProperty = DependencyProperty.Register(
            DragEffectsPropertyName, typeof (DragEffects), typeof (DragOperation), new PropertyMetadata(DragEffects.None));

        public static readonly DependencyProperty MousePositionProperty = DependencyProperty.Register(
            MousePositionPropertyName, typeof (Point), typeof (DragOperation), null);

        public DragIndicator DragIndicator
        {
            get { return (DragIndicator) GetValue(DragIndicatorProperty); }
            set { SetValue(DragIndicatorProperty, value); }
        }

        public Rect InsertionBounds
        {
            get { return (Rect) GetValue(InsertionBoundsProperty); }
            set { SetValue(InsertionBoundsProperty, value); }
        }

        public DragEffects DragEffects
        {
            get { return (DragEffects) GetValue(DragEffectsProperty); }
            set { SetValue(DragEffectsProperty, value); }
        }

        public Point MousePosition
        {
            get { return (Point) GetValue(MousePositionProperty); }
            set { SetValue(MousePositionProperty, value); }
        }
    }
}
