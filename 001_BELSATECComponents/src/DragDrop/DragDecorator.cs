/*
 * A templated content control for drag visuals whose default style is looked up by its own type.
 * It exposes two bindable properties: an IconPosition point, default (0, 0), and the DragEffects
 * to show, default None.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELSATEC.Components.DragDrop
{
    public class DragDecorator : ContentControl
    {
        public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register(
            IconPositionPropertyName,
            typeof(Point),
            typeof(DragDecorator),
            new PropertyMetadata(new Point(0.0, 0.0)));

        public const string IconPositionPropertyName = "IconPosition";

        public static readonly DependencyProperty DragEffectsProperty = DependencyProperty.Register(
            DragEffectsPropertyName,
            typeof(DragEffects),
            typeof(DragDecorator),
            new PropertyMetadata(DragEffects.None));

        public const string DragEffectsPropertyName = "DragEffects";

        public DragDecorator()
        {
            this.DefaultStyleKey = typeof(DragDecorator);
        }

        #region PROPERTIES
        public Point IconPosition
        {
            get
            {
                return (Point) this.GetValue(IconPositionProperty);
            }
            set
            {
                this.SetValue(IconPositionProperty, value);
            }
        }

        public DragEffects DragEffects
        {
            get
            {
                return (DragEffects) this.GetValue(DragEffectsProperty);
            }
            set
            {
                this.SetValue(DragEffectsProperty, value);
            }
        }
        #endregion
    }
}
