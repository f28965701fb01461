using System.ComponentModel;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BELSATEC.Core
{
    /// <summary>
    /// This class extends PropertyChangedEventArgs to give the old value and the new value of the changed property.
    /// </summary>
    public class ExtentedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Carries the value before and after the change so listeners need not cache the previous
        /// value themselves.
        /// </summary>
        public ExtentedPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
