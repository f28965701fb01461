/*
 * Builds observables of property changes on INotifyPropertyChanged objects and follows dotted
 * paths such as "A.B.C" through nested objects. Each root object gets one shared subscription to
 * its PropertyChanged event. Its observers are filed in _Bindings under the first path segment and
 * then the rest of the path. For a deep path, a nested subscription on the current child covers
 * the remaining path and is recorded in _SubPathBindings by child, sub-path and parent. That
 * record lets the nested subscription be torn down when the parent replaces the child. When a
 * first segment changes, OnNext unbinds the old child, reports the old child's leaf against its
 * declared default, and rebinds to the new child. Unsubscribing removes observers level by level
 * and disposes a subscription once nothing uses it.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reflection;

namespace BELSATEC.Core
{
    public static class NotifyPropertyChangedObservable
    {
        // Used to keep track of the hierarchy
        static Dictionary<INotifyPropertyChanged, Tuple<IDisposable, Dictionary<string, Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>>>>> _Bindings 
            = new Dictionary<INotifyPropertyChanged, Tuple<IDisposable, Dictionary<string, Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>>>>>();

        // Used to create a binding on the first part of deep path
        // Squirrel content updates its children by creating new ranges, thich resutl to the loss of the binding.
        // This dictionary is used to hold a binding to restore it when it's lost.
        static Dictionary<INotifyPropertyChanged, Dictionary<string, Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>>>> _SubPathBindings
            = new Dictionary<INotifyPropertyChanged, Dictionary<string, Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>>>>();

        /// <summary>
        /// Every path is bound with bubbling off, so subscribers get later changes only, not an
        /// event for the current value.
        /// </summary>
        public static IObservable<EventPattern<EventArgs>> FromNotifyPropertyChanged(this INotifyPropertyChanged d, params string[] propertyPaths)
        {
            return Observable.Create<EventPattern<EventArgs>>(o =>
            {
                for (int i = 0; i < propertyPaths.Length; ++i)
                {
                    CreateBinding(d, propertyPaths[i], false, o);
                }

                return () =>
                {
                    for (int i = 0; i < propertyPaths.Length; ++i)
                    {
                        RemoveBinding(d, propertyPaths[i], o);
                    }
                };
            });
        }

        /// <summary>
        /// With bubbleValue set, subscribing also sends an immediate event when the current value
        /// differs from the property's DefaultValueAttribute.
        /// </summary>
        public static IObservable<EventPattern<EventArgs>> FromNotifyPropertyChanged(this INotifyPropertyChanged d, string propertyPath, bool bubbleValue)
        {
            return Observable.Create<EventPattern<EventArgs>>(o =>
            {
                CreateBinding(d, propertyPath, bubbleValue, o);

                return () =>
                {
                    RemoveBinding(d, propertyPath, o);
                };
            });
        }

        static void CreateBinding(INotifyPropertyChanged d, string propertyPath, bool bubbleValue, IObserver<EventPattern<EventArgs>> o)
        {
            string level0Bind = propertyPath;
            // Example: "A.B.C" gives level0Bind "A" and remaining path "B.C", while "A" gives an
            // empty remaining path. A dot at index 0 is not split, so ".A" stays whole.
            int firstDot = propertyPath.IndexOf('.');
            if (firstDot > 0)
            {
                level0Bind = propertyPath.Substring(0, firstDot);
                propertyPath = propertyPath.Substring(firstDot + 1);
            }
            else propertyPath = string.Empty;

            // Level 0 - The root object. We need to subscribe to the static event.
            Tuple<IDisposable, Dictionary<string, Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>>>> level0;
            IDisposable staticBinding;
            if (!_Bindings.TryGetValue(d, out level0))
            {
                // Subscribes through reflection to the event named PropertyChanged. This one
                // subscription serves every path on this root and is disposed only when the root's
                // last first-segment entry goes.
                staticBinding = Observable.FromEventPattern<EventArgs>(d, "PropertyChanged")
                    .Subscribe(OnNext);

                level0 = Tuple.Create(staticBinding, new Dictionary<string, Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>>>());
                _Bindings.Add(d, level0);
            }

            Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>> level1;
            if (!level0.Item2.TryGetValue(level0Bind, out level1))
            {
                level0.Item2.Add(level0Bind, level1 = new Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>>());
            }

            HashSet<IObserver<EventPattern<EventArgs>>> obsSet; 
            if (!level1.TryGetValue(propertyPath, out obsSet))
            {
                level1.Add(propertyPath, obsSet = new HashSet<IObserver<EventPattern<EventArgs>>>());
            }
            obsSet.Add(o);

            if (!string.IsNullOrEmpty(propertyPath))
            {
                // Binds deeper only if the first segment now holds an INotifyPropertyChanged.
                // Otherwise the observer waits in obsSet until OnNext sees a new child there.
                var childObject = GetValue(d, level0Bind) as INotifyPropertyChanged;
                if (childObject != null)
                {
                    BindToSubPath(d, childObject, propertyPath, bubbleValue, set => set.Add(o));
                }
            }
            else if (bubbleValue)
            {
                // check initial value against default value
                var defaultValue = GetDefaultValue(d.GetType(), level0Bind);
                var value = GetValue(d, level0Bind);

                // Nothing is sent when both values are null or when a non-null default Equals the
                // value. E.g. a default of 0 with a value of 5 sends OldValue 0 and NewValue 5. A
                // default of 0 with a null value also sends an event.
                if (defaultValue != null || value != null)
                {
                    if (defaultValue == null || !defaultValue.Equals(value))
                    {
                        NotifyNext(obsSet, d, new ExtentedPropertyChangedEventArgs(level0Bind, defaultValue, value));
                    }
                }
            }
        }

        static void RemoveBinding(INotifyPropertyChanged d, string propertyPath, IObserver<EventPattern<EventArgs>> o)
        {
            string level0Bind = propertyPath;
            int firstDot = propertyPath.IndexOf('.');
            if (firstDot > 0)
            {
                level0Bind = propertyPath.Substring(0, firstDot);
                propertyPath = propertyPath.Substring(firstDot + 1);
            }
            else propertyPath = string.Empty;

            // Level 0 - The root object.
            var level0 = _Bindings[d];
            // These indexers throw KeyNotFoundException if this path was never bound on this root.
            var level1 = level0.Item2[level0Bind];
            var obsSet = level1[propertyPath];

            obsSet.Remove(o);

            if (obsSet.Count == 0)
            {
                level1.Remove(propertyPath);

                if (level1.Count == 0)
                {
                    level0.Item2.Remove(level0Bind);

                    if (level0.Item2.Count == 0)
                    {
                        // Disposes the shared PropertyChanged subscription once no first segment
                        // is watched on this root.
                        level0.Item1.Dispose();
                        _Bindings.Remove(d);
                    }
                }
            }

            if (!string.IsNullOrEmpty(propertyPath))
            {
                // The nested record is found through the child the first segment holds now, which
                // is the child OnNext last bound for this path.
                var childObj = GetValue(d, level0Bind) as INotifyPropertyChanged;
                if (childObj != null)
                {
                    RemoveSubPathBinding(d, childObj, propertyPath, o);
                }
            }
        }

        static void RemoveSubPathBinding(INotifyPropertyChanged parent, INotifyPropertyChanged child, string propertyPath, IObserver<EventPattern<EventArgs>> o)
        {
            // Walks child, path and parent, removes the observer, and prunes each level as it
            // empties. The nested subscription is disposed when its last observer leaves.
            var childDic = _SubPathBindings[child];
            var parentDic = childDic[propertyPath];
            var subPathBinding = parentDic[parent];
            subPathBinding.Item2.Remove(o);
            if (subPathBinding.Item2.Count == 0)
            {
                subPathBinding.Item1.Dispose();
                parentDic.Remove(parent);
                if (parentDic.Count == 0)
                {
                    childDic.Remove(propertyPath);
                    if (childDic.Count == 0)
                    {
                        _SubPathBindings.Remove(child);
                    }
                }
            }
        }

        static void NotifyNext(HashSet<IObserver<EventPattern<EventArgs>>> observers, INotifyPropertyChanged d, EventArgs args)
        {
            // The set is copied first, so observers that subscribe or unsubscribe during OnNext do
            // not change the set being iterated.
            var copy = new IObserver<EventPattern<EventArgs>>[observers.Count];
            observers.CopyTo(copy);
            for (int i = 0; i < copy.Length; ++i)
            {
                copy[i].OnNext(new EventPattern<EventArgs>(d, args));
            }
        }

        /// <summary>
        /// Runs for each PropertyChanged on a bound root. The args are read as
        /// ExtentedPropertyChangedEventArgs, which carries the old and new child objects used
        /// below.
        /// </summary>
        static void OnNext(EventPattern<EventArgs> args)
        {
            var senderObject = args.Sender as INotifyPropertyChanged;
            var level0 = _Bindings[senderObject];
            var eventArgs = args.EventArgs as ExtentedPropertyChangedEventArgs;
            Dictionary<string, HashSet<IObserver<EventPattern<EventArgs>>>> level1;
            if (level0.Item2.TryGetValue(eventArgs.PropertyName, out level1))
            {
                foreach (var pair in level1)
                {
                    // An empty key holds observers of the first segment itself, so the event is
                    // forwarded unchanged.
                    if (string.IsNullOrEmpty(pair.Key))
                    {
                        NotifyNext(pair.Value, senderObject, args.EventArgs);
                    }
                    else
                    {
                        // s'il y a une ancienne valeur on doit inspecter l'arbre et supprimer les liens.
                        if (eventArgs.OldValue != null)
                        {
                            var old = eventArgs.OldValue as INotifyPropertyChanged;
                            if (old != null)
                            {
                                foreach (var o in pair.Value)
                                {
                                    // Unbinds every observer of this sub-path from the child being
                                    // replaced, so its later changes no longer reach this parent.
                                    RemoveSubPathBinding(senderObject, old, pair.Key, o);
                                }

                                var pp = pair.Key.Split('.');
                                // Reads the old child's leaf along the remaining path. Item1 is
                                // false when a value in the middle is null or not
                                // INotifyPropertyChanged, and then nothing is reported for the old
                                // child.
                                var s = GetPathValue(old, pp);
                                if (s.Item1)
                                {
                                    var defaultValue = GetPathDefaultValue(old.GetType(), pp);
                                    if (defaultValue != null || s.Item2 != null)
                                    {
                                        if (defaultValue == null || !defaultValue.Equals(s.Item2))
                                        {
                                            // Reported as a change from the old child's leaf value
                                            // back to the leaf's declared default. E.g. an old
                                            // leaf "x" with no default gives OldValue "x" and
                                            // NewValue null.
                                            NotifyNext(pair.Value, senderObject, new ExtentedPropertyChangedEventArgs(pp[pp.Length - 1], s.Item2, defaultValue));
                                        }
                                    }
                                }
                            }
                        }

                        if (eventArgs.NewValue != null)
                        {
                            var newValue = eventArgs.NewValue as INotifyPropertyChanged;
                            if (newValue != null)
                            {
                                // Binds the new child with bubbling on. A newly created nested
                                // subscription then reports the new child's leaf against its
                                // default, so subscribers see the current value after the swap.
                                BindToSubPath(senderObject, newValue, pair.Key, true, set => { foreach (var o in pair.Value) set.Add(o); });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates the nested subscription for this child, sub-path and parent, and uses
        /// observerAcc to add observers to its set. On creation the set is filled before
        /// subscribing, so any event bubbled by the new subscription reaches them. Events from the
        /// child are re-sent with the parent as sender.
        /// </summary>
        static void BindToSubPath(INotifyPropertyChanged parent, INotifyPropertyChanged child, string propertyPath, bool bubbleValue, Action<HashSet<IObserver<EventPattern<EventArgs>>>> observerAcc)
        {
            Dictionary<string, Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>>> childDics;
            if (!_SubPathBindings.TryGetValue(child, out childDics))
            {
                _SubPathBindings.Add(child, childDics = new Dictionary<string, Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>>>());
            }

            Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>> parentDic = null;
            if (!childDics.TryGetValue(propertyPath, out parentDic))
            {
                childDics.Add(propertyPath, parentDic = new Dictionary<INotifyPropertyChanged, Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>>>());
            }

            Tuple<IDisposable, HashSet<IObserver<EventPattern<EventArgs>>>> subPathBinding;
            if (!parentDic.TryGetValue(parent, out subPathBinding))
            {
                HashSet<IObserver<EventPattern<EventArgs>>> parentObservers = new HashSet<IObserver<EventPattern<EventArgs>>>();
                observerAcc(parentObservers);

                var holder = child.FromNotifyPropertyChanged(propertyPath, bubbleValue)
                    .Subscribe(args =>
                    {
                        NotifyNext(parentObservers, parent, args.EventArgs);
                    });

                parentDic.Add(parent, subPathBinding = Tuple.Create(holder, parentObservers));
            }
            else
            {
                observerAcc(subPathBinding.Item2);
            }
        }

        static object GetValue(INotifyPropertyChanged d, string propertyName)
        {
            // Looks up a public property by exact name through reflection. A missing property
            // returns null, which callers cannot tell apart from a null value.
            var property = d.GetType().GetProperty(propertyName);
            if (property != null)
                return property.GetValue(d, null);
            return null;
        }

        /// <summary>
        /// Walks every segment but the last, and each value on the way must be
        /// INotifyPropertyChanged. E.g. ["B","C"] on X reads X.B, then B.C. Returns (false, null)
        /// if a middle value fails, and (true, leaf value) otherwise, even if the leaf is null.
        /// </summary>
        static Tuple<bool, object> GetPathValue(INotifyPropertyChanged d, string[] properties)
        {
            object previousValue = null;
            for (int i = 0; i < properties.Length - 1; ++i)
            {
                previousValue = GetValue(d, properties[i]);
                var previousNPC = previousValue as INotifyPropertyChanged;
                if (previousNPC != null)
                {
                    d = previousNPC;
                }
                else
                {
                    return Tuple.Create(false, (object)null);
                }
            }

            return Tuple.Create(true, GetValue(d, properties[properties.Length - 1]));
        }

        static object GetDefaultValue(Type type, string propertyPath)
        {
            var property = type.GetProperty(propertyPath);
            if (property != null)
            {
                // Inherited attributes are included, and only the first DefaultValueAttribute
                // found is used. A property without one has a default of null.
                object[] attrs = property.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), true);
                if (attrs.Length > 0)
                {
                    return (attrs[0] as System.ComponentModel.DefaultValueAttribute).Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows declared property types, not values, so it still works after the old child is
        /// detached. A missing middle property gives null.
        /// </summary>
        static object GetPathDefaultValue(Type type, string[] properties)
        {
            for (int i = 0; i < properties.Length - 1; ++i)
            {
                var property = type.GetProperty(properties[i]);
                if (property == null)
                {
                    return null;
                }
                type = property.PropertyType;
            }

            return GetDefaultValue(type, properties[properties.Length - 1]);
        }
    }
}
