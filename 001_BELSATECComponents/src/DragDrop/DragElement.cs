/*
 * A behavior that marks a FrameworkElement as a drag source and carries the data describing the
 * drag. That data is a DragType string (default empty), an IsEnabled switch (default true) and the
 * DragItem object being dragged (default null). It holds no event handling of its own; all three
 * are plain dependency properties for other code to read.
 */
using System.Windows;
using System.Windows.Interactivity;


namespace BELSATEC.Components.DragDrop
{
    public class DragElement : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty DragTypeProperty = DependencyProperty.Register(
            DragTypePropertyName,
            typeof(string),
            typeof(DragElement),
            new PropertyMetadata(string.Empty));

        public const string DragTypePropertyName = "DragType";

        /// <summary>
        /// Separate from the element's own IsEnabled property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            IsEnabledPropertyName,
            typeof(bool),
            typeof(DragElement),
            new PropertyMetadata(true));

        public const string IsEnabledPropertyName = "IsEnabled";

        public static readonly DependencyProperty DragItemProperty = DependencyProperty.Register(
            DragItemPropertyName,
            typeof(object),
            typeof(DragElement),
            null);

        public const string DragItemPropertyName = "DragItem";

        /// <summary>
        /// Returns AssociatedObject, which is null while the behavior is not attached.
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                return this.AssociatedObject;
            }
        }

        #region PROPERTIES
        public string DragType
        {
            get
            {
                return (string) this.GetValue(DragTypeProperty);
            }
            set
            {
                this.SetValue(DragTypeProperty, value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return (bool) this.GetValue(IsEnabledProperty);
            }
            set
            {
                this.SetValue(IsEnabledProperty, value);
            }
        }

        public object DragItem
        {
            get
            {
                return this.GetValue(DragItemProperty);
            }
            set
            {
                this.SetValue(DragItemProperty, value);
            }
        }
        #endregion
    }
}
