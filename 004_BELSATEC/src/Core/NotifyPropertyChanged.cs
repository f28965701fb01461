using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace BELSATEC.Core
{
    /// <summary>
    /// This class provides the basic implementation of INotifyPropertyChanged with property change checking.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for the event; the accessors below update it with compare-and-swap
        /// instead of a lock.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Retries until no other thread changed the delegate between reading it and
                // swapping in the combined one.
                PropertyChangedEventHandler newEvent, original = PropertyChangedEvent;
                do
                {
                    newEvent = (PropertyChangedEventHandler)Delegate.Combine(newEvent = original, value);
                    original = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref PropertyChangedEvent, newEvent, newEvent = original);
                }
                while (original != newEvent);
            }

            remove
            {
                PropertyChangedEventHandler newEvent, original = PropertyChangedEvent;
                do
                {
                    newEvent = (PropertyChangedEventHandler)Delegate.Remove(newEvent = original, value);
                    original = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref PropertyChangedEvent, newEvent, newEvent = original);
                }
                while (original != newEvent);
            }
        }

        /// <summary>
        /// This method tests if two values are different, update the old value with the new one of this is the case,
        /// and then notify the change to all PropertyChanged delegates.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="propertyName">The name of the property that has changed.</param>
        /// <param name="oldValue">The old value and the destination of the new value if it's different.</param>
        /// <param name="newValue">The new value.</param>
        protected bool CheckForPropertyChange<T>(string propertyName, ref T oldValue, T newValue)
        {
            // Null-safe equality: two nulls are equal, and Equals is only called on a non-null old
            // value, so a null old and non-null new counts as a change.
            if ((oldValue == null && newValue == null) || (!object.ReferenceEquals(oldValue, null) && oldValue.Equals(newValue)))
                return false;

            // The previous value is kept so the event can report both old and new values after the
            // field is overwritten.
            T temp = oldValue;
            oldValue = newValue;

            // Listeners get ExtentedPropertyChangedEventArgs; the path observables below rely on
            // this type to read old and new values.
            PropertyChangedEventHandler handler = PropertyChangedEvent;
            if (handler != null)
                handler(this, new ExtentedPropertyChangedEventArgs(propertyName, temp, newValue));

            return true;
        }
    }

}
