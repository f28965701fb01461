/*
 * Marks an element that can receive a drop and gives it a Margin, a dependency property that is
 * zero on every side by default.
 */
namespace BELSATEC.Components.DragDrop
{
    using System.Windows;

    public class DragTarget : DragElement
    {
        public const string MarginPropertyName = "Margin";

        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register(
            MarginPropertyName, typeof (Thickness), typeof (DragTarget), new PropertyMetadata(new Thickness()));

        public Thickness Margin
        {
            get { return (Thickness) GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }
    }
}
