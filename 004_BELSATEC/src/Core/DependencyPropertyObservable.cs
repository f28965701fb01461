/*
 * Turns changes at binding paths on a DependencyObject into an observable of EventPattern events.
 * It binds each path to a hidden attached property, and that property's change callback sends the
 * old and new values to subscribers. Subscribing finds or creates a record keyed by the object's
 * hash code plus the path, takes a property from a reuse pool or registers a new one under a GUID
 * name, and adds the observer to the record's set. The callback maps its property name back to
 * that key through a second dictionary, so both dictionaries must change together. Disposing
 * removes the observer; once a set is empty it clears the value, pools the property and drops both
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;

namespace BELSATEC.Core
{
    public static class DependencyPropertyObservable
    {
        // A DependencyProperty binding is made per property path and belongs to an 'observed object'
        // Tuple1: a DP name, to be able to clear the DP and the binding, to find the observers and to make binding paths.
        // Tuple2: A value to hold the DependencyProperty object.
        // HashSet: The observers to whom will be sent the events.
        static Dictionary<string, Tuple<Tuple<string, DependencyProperty>, HashSet<IObserver<EventPattern<EventArgs>>>>> _Bindings = new Dictionary<string, Tuple<Tuple<string, DependencyProperty>, HashSet<IObserver<EventPattern<EventArgs>>>>>();

        /// <summary>
        /// Maps a generated property name to the binding key it serves now. The change callback
        /// only knows the name it was built with, so it reaches its observers through this map.
        /// </summary>
        static Dictionary<string, string> _ObserversByDPName = new Dictionary<string, string>();

        // For each observed object we keep track of the DP available in this list.
        static List<Tuple<string, DependencyProperty>> _AvailableDP = new List<Tuple<string, DependencyProperty>>();

        public static IObservable<EventPattern<EventArgs>> FromDependencyProperty(this DependencyObject d, params string[] propertyPaths)
        {
            return Observable.Create<EventPattern<EventArgs>>(o =>
            {
                for (int i = 0; i < propertyPaths.Length; ++i)
                {
                    string propertyPath = propertyPaths[i];
                    // Hash code and path are joined with no separator, e.g. hash 42 and path
                    // "Width" give "42Width". Every subscription to the same object and path
                    // shares one binding and one observer set.
                    string dpKey = string.Format("{0}{1}", d.GetHashCode(), propertyPath);
                            
                    Tuple<Tuple<string, DependencyProperty>, HashSet<IObserver<EventPattern<EventArgs>>>> dpInfo;
                    if (!_Bindings.TryGetValue(dpKey, out dpInfo))
                    {
                        Tuple<string, DependencyProperty> dp;
                        if (_AvailableDP.Count > 0)
                        {
                            dp = _AvailableDP[0];
                            _AvailableDP.RemoveAt(0);
                        }
                        else
                        {
                            var dpName = Guid.NewGuid().ToString();
                            // The callback closes over the GUID name, which is why the name, not
                            // the key, is what identifies a property and is carried in the record.
                            var dependencyProperty = DependencyProperty.RegisterAttached(dpName, typeof(object), typeof(DependencyPropertyObservable),
                                                           new PropertyMetadata(MakePropertyChangeCallback(dpName)));
                            dp = Tuple.Create(dpName, dependencyProperty);
                        }

                        _ObserversByDPName.Add(dp.Item1, dpKey);

                        dpInfo = Tuple.Create(dp, new HashSet<IObserver<EventPattern<EventArgs>>>());
                        // The record is stored before SetBinding, because applying the binding can
                        // raise the change callback at once, and the callback looks up this key.
                        _Bindings.Add(dpKey, dpInfo);

                        try
                        {
                            var binding = new Binding()
                            {
                                Source = d,
                                Path = new PropertyPath(propertyPath)
                            };

                            BindingOperations.SetBinding(d, dp.Item2, binding);
                        }
                        catch (Exception e)
                        {
                            // A binding that fails is reported through OnError, but the record
                            // stays and the observer is still added below.
                            o.OnError(e);
                        }
                    }

                    dpInfo.Item2.Add(o);
                }

                return () =>
                {
                    for (int i = 0; i < propertyPaths.Length; ++i)
                    {
                        string dpKey = string.Format("{0}{1}", d.GetHashCode(), propertyPaths[i]);
                        var dpInfo = _Bindings[dpKey];
                        dpInfo.Item2.Remove(o);
                        if (dpInfo.Item2.Count == 0)
                        {
                            d.ClearValue(dpInfo.Item1.Item2);
                            // Inserting at the front makes the most recently released property the
                            // next one reused.
                            _AvailableDP.Insert(0, dpInfo.Item1);
                            _ObserversByDPName.Remove(dpInfo.Item1.Item1);
                            _Bindings.Remove(dpKey);
                        }
                    }
                };
            });
        }

        static PropertyChangedCallback MakePropertyChangeCallback(string dpName)
        {
            return (d, e) =>
            {
                var observerKey = _ObserversByDPName[dpName];
                var observers = _Bindings[observerKey].Item2;

                if (observers.Count > 0)
                {
                    var args = new DependencyPropertyEventArgs()
                    {
                        OldValue = e.OldValue,
                        NewValue = e.NewValue
                    };

                    // The set is copied first, so an observer that unsubscribes inside OnNext does
                    // not change the set while it is being iterated.
                    var copy = new IObserver<EventPattern<EventArgs>>[observers.Count];
                    observers.CopyTo(copy);
                    for (int i = 0; i < copy.Length; ++i)
                    {
                        copy[i].OnNext(new EventPattern<EventArgs>(d, args));
                    }
                }
            };
        }
    }

    /// <summary>
    /// EventArgs used along with by FromDependencyProperty observable.
    /// OldValue and NewValue are the values you want to know.
    /// </summary>
    public class DependencyPropertyEventArgs : EventArgs
    {
        internal DependencyPropertyEventArgs() { }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }
}
