/*
 * Attaches to a framework element and drives DecorationStyleSetter entries from merged style
 * collections and a string state. Styles, StaredStyles and DefaultStyles are merged, in that
 * order, into ComputedStyles. Each computed style whose name is a key in Setters goes to that
 * setter along with a per-name SetterData that remembers the original property value. The state
 * comes from StateResolver when one is set and otherwise from ElementState; it is split on ':' and
 * sorted. Property changes, resolver events and collection edits all lead into ApplyStyles or
 * StateChanged, and Unloaded tears down the subscriptions.
 */
using BELSATEC.Core;
using BELSATEC.ViewModels;
using nRoute.Components;
using nRoute.Components.TypeConverters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BELSATEC.Components
{
    [ContentProperty("Setters")]
    public partial class DecorationStylesBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
    {
        public const string StateResolverPropertyName = "StateResolver";
        /// <summary>
        /// A resolver, when set, takes precedence over ElementState as the source of state.
        /// </summary>
        public static readonly DependencyProperty StateResolverProperty =
            DependencyProperty.Register(StateResolverPropertyName, typeof(DecorationStylesStateResolver), typeof(DecorationStylesBehavior), new PropertyMetadata(OnStateResolverPropertyChanged));

        public const string StylesPropertyName = "Styles";
        public static readonly DependencyProperty StylesProperty =
            DependencyProperty.Register(StylesPropertyName, typeof(DecorationStyles), typeof(DecorationStylesBehavior), new PropertyMetadata(OnStylesPropertyChanged));

        /// <summary>
        /// Styles removed from a watched collection since the last deferred re-apply; null when
        /// none are pending.
        /// </summary>
        DecorationStyles _removedStyles;
        private bool _styleCollectionsChangedIncrementally = false;

        public const string DefaultStylesPropertyName = "DefaultStyles";
        public static readonly DependencyProperty DefaultStylesProperty =
            DependencyProperty.Register(DefaultStylesPropertyName, typeof(DecorationStyles), typeof(DecorationStylesBehavior), new PropertyMetadata(OnDefaultStylesPropertyChanged));

        public const string StaredStylesPropertyName = "StaredStyles";
        /// <summary>
        /// Merged after Styles and before DefaultStyles, so its values override defaults but not
        /// Styles.
        /// </summary>
        public static readonly DependencyProperty StaredStylesProperty =
            DependencyProperty.Register(StaredStylesPropertyName, typeof(DecorationStyles), typeof(DecorationStylesBehavior), new PropertyMetadata(OnStaredStylesPropertyChanged));

        public const string PreventOverwritingPropertyName = "PreventOverwriting";
        /// <summary>
        /// When true, a style name that the ancestor behavior currently has applied is not applied
        /// here.
        /// </summary>
        public static readonly DependencyProperty PreventOverwritingProperty =
            DependencyProperty.Register(PreventOverwritingPropertyName, typeof(bool), typeof(DecorationStylesBehavior), new PropertyMetadata(false));

        public const string ElementStatePropertyName = "ElementState";
        public static readonly DependencyProperty ElementStateProperty =
            DependencyProperty.Register(ElementStatePropertyName, typeof(string), typeof(DecorationStylesBehavior), new PropertyMetadata(OnElementStatePropertyChanged));

        public const string SettersPropertyName = "Setters";
        /// <summary>
        /// Keys are style names and values are read back as DecorationStyleSetter.
        /// </summary>
        public static readonly DependencyProperty SettersProperty =
            DependencyProperty.Register(SettersPropertyName, typeof(ResourceDictionary), typeof(DecorationStylesBehavior), null);

        /// <summary>
        /// Cleared on unload, after the ancestor-watch subscriptions held in SettersData are
        /// disposed.
        /// </summary>
        private DecorationStylesBehavior _decorationStylesBehaviorAncestor;

        /// <summary>
        /// StylesChanged skips ApplyStyles while there is no element, so styles set before
        /// attachment are first applied here.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Unloaded += AssociatedObject_Unloaded;

            // Apply Styles
            ApplyStyles();
        }

        /// <summary>
        /// Shared handler for all three style properties: moves the CollectionChanged subscription
        /// from the old collection to the new one and reapplies only once attached.
        /// </summary>
        private void StylesChanged(DecorationStyles oldStyles, DecorationStyles newStyles)
        {
            if (oldStyles != null)
                oldStyles.CollectionChanged -= Styles_CollectionChanged;

            if (newStyles != null)
                newStyles.CollectionChanged += Styles_CollectionChanged;

            if (DecoratedElement != null)
            {
                ApplyStyles();
            }
        }

        /// <summary>
        /// A Remove queues the first entry of OldItems in _removedStyles, creating it on demand;
        /// every action then requests a deferred re-apply.
        /// </summary>
        private void Styles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
                (_removedStyles = _removedStyles ?? new DecorationStyles()).Add(e.OldItems[0] as DecorationStyle);

            StyleCollectionsChangedIncrementally = true;
        }

        /// <summary>
        /// Setting true from false schedules one deferred action through Server.Current. Further
        /// changes before it runs only set the flag again, so a burst of edits is merged into one
        /// re-sync. The action syncs queued removals with toRemove, clears the queue, reapplies and
        /// resets the flag.
        /// </summary>
        private bool StyleCollectionsChangedIncrementally
        {
            get { return _styleCollectionsChangedIncrementally; }
            set
            {
                if (value && !_styleCollectionsChangedIncrementally)
                    Server.Current.DeferAction(() =>
                    {
                        if (_removedStyles != null)
                        {
                            SyncStyles(_removedStyles, true);

                            _removedStyles = null;
                        }

                        ApplyStyles();

                        _styleCollectionsChangedIncrementally = false;
                    }, 1);
                _styleCollectionsChangedIncrementally = value;
            }
        }

        /// <summary>
        /// Undoes each subscription made during attachment and use: the Unloaded handler itself,
        /// the three collection handlers, the resolver subscription and any ancestor-property
        /// watches.
        /// </summary>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

            if (Styles != null)
                Styles.CollectionChanged -= Styles_CollectionChanged;

            if (StaredStyles != null)
                StaredStyles.CollectionChanged -= Styles_CollectionChanged;

            if (DefaultStyles != null)
                DefaultStyles.CollectionChanged -= Styles_CollectionChanged;

            if (_stateResolverDisposable != null)
            {
                _stateResolverDisposable.Dispose();
                _stateResolverDisposable = null;
            }

            if (_decorationStylesBehaviorAncestor != null)
            {
                // Only entries that created an ancestor watch in CanApplyAttribute hold a
                // disposable.
                foreach (var setter in SettersData.Where(p => p.Value.AncestorPropertyDisposable != null))
                {
                    setter.Value.AncestorPropertyDisposable.Dispose();
                    setter.Value.AncestorPropertyDisposable = null;
                }

                _decorationStylesBehaviorAncestor = null;
            }
        }

        /// <summary>
        /// Rebuilds ComputedStyles from scratch on each call, so any edit to a source collection is
        /// fully reflected, then syncs the setters against the current state.
        /// </summary>
        private void ApplyStyles()
        {
            ComputedStyles.Clear();

            if (Styles != null && Styles.Count > 0)
                ComputeStyles(Styles);

            if (StaredStyles != null && StaredStyles.Count > 0)
                ComputeStyles(StaredStyles);

            if (DefaultStyles != null && DefaultStyles.Count > 0)
                ComputeStyles(DefaultStyles);

            StateChanged();
        }

        /// <summary>
        /// Merges by style name. A value is added only if no value already in the computed style
        /// has an equal OrderedSelector (both null, or the same tokens in order), and because
        /// Styles is merged first, its values win. Example: Styles gives Background a "hover"
        /// value, and DefaultStyles gives Background a "hover" value and a null-selector value; the
        /// result holds the hover value from Styles and the null-selector value from DefaultStyles.
        /// </summary>
        private void ComputeStyles(DecorationStyles styles)
        {
            foreach (var s in styles)
            {
                var style = ComputedStyles.FirstOrDefault(v => v.Name == s.Name);
                if (style == null)
                    ComputedStyles.Add(style = new DecorationStyle() { Name = s.Name });

                foreach (var sv in s.Values)
                    if (!style.Values.Any(v => (v.OrderedSelector == null && sv.OrderedSelector == null) || (v.OrderedSelector != null && sv.OrderedSelector != null && v.OrderedSelector.SequenceEqual(sv.OrderedSelector))))
                        style.Values.Add(sv);
            }
        }

        /// <summary>
        /// Does nothing until the element is attached, computed styles exist and any resolver
        /// reports itself initialized.
        /// </summary>
        private void StateChanged()
        {
            if (DecoratedElement != null && ComputedStyles.Count > 0)
                if (IsStateAvailable)
                {
                    SyncStyles(ComputedStyles, false);
                    if (StateResolver != null)
                    {
                        // Copies the resolver state into ElementState so it can be bound or read;
                        // the flag stops OnElementStatePropertyChanged from invalidating the cache
                        // and re-entering StateChanged during this write.
                        _preventStateResolverPropagation = true;
                        ElementState = StateResolver.State;
                        _preventStateResolverPropagation = false;
                    }
                }
        }

        /// <summary>
        /// Walks ComputedStyles and skips names that have no entry in Setters; SettersData creates
        /// the per-name data on first use.
        /// </summary>
        private void SyncStyles(DecorationStyles styles, bool toRemove)
        {
            DecorationStyleSetter setter;
            foreach (var style in ComputedStyles)
                if (Setters.Contains(style.Name))
                {
                    setter = Setters[style.Name] as DecorationStyleSetter;
                    setter.SynchronizeValue(this, style, SettersData[style.Name, setter], toRemove);
                }
        }

        private bool _isStateAvailable = false;
        private IDisposable _stateResolverDisposable;
        private bool IsStateAvailable
        {
            get
            {
                // The resolver event is subscribed once, on first query, even if the resolver is
                // not yet initialized. Availability is re-checked on each call until it turns
                // true, then cached until the resolver changes.
                if (!_isStateAvailable)
                {
                    if (StateResolver != null && _stateResolverDisposable == null)
                        _stateResolverDisposable = Observable
                            .FromEventPattern<DecorationStylesStateResolverArgs>(StateResolver, "StateChanged")
                            .Subscribe(_ =>
                            {
                                // Resolver events drop the cached sorted state so that
                                // BuildOrderedElementState reads the new resolver state.
                                InvalidateOrderedElementState();
                                StateChanged();
                            });
                    // A null resolver counts as available, so ElementState alone drives the
                    // styles.
                    _isStateAvailable = StateResolver == null || StateResolver.IsInitialized;
                }

                return _isStateAvailable;
            }
        }

        /// <summary>
        /// Null until the behavior is attached; the apply paths check it before doing any work.
        /// </summary>
        public FrameworkElement DecoratedElement
        {
            get { return AssociatedObject; }
        }

        private DecorationStyles _backingComputedStyles;
        /// <summary>
        /// Created on first read, then cleared rather than replaced by each ApplyStyles.
        /// </summary>
        internal DecorationStyles ComputedStyles
        {
            get { return _backingComputedStyles ?? (_backingComputedStyles = new DecorationStyles()); }
        }

        #region public DecorationStylesStateResolver StateResolver
        public DecorationStylesStateResolver StateResolver
        {
            get { return (DecorationStylesStateResolver)GetValue(StateResolverProperty); }
            set { SetValue(StateResolverProperty, value); }
        }

        /// <summary>
        /// A resolver bound or set later drops the former one's subscription and cached
        /// availability, so the next query subscribes to the new one.
        /// </summary>
        private static void OnStateResolverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (d as DecorationStylesBehavior);

            if (me._stateResolverDisposable != null)
            {
                me._stateResolverDisposable.Dispose();
                me._stateResolverDisposable = null;
            }
            me._isStateAvailable = false;
            me.InvalidateOrderedElementState();
            me.StateChanged();
        }
        #endregion

        #region public DecorationStyles Styles
        public DecorationStyles Styles
        {
            get { return (DecorationStyles)GetValue(StylesProperty); }
            set { SetValue(StylesProperty, value); }
        }

        private static void OnStylesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DecorationStylesBehavior).StylesChanged(e.OldValue as DecorationStyles, e.NewValue as DecorationStyles);
        }
        #endregion

        #region public DecorationStyles DefaultStyles
        public DecorationStyles DefaultStyles
        {
            get { return (DecorationStyles)GetValue(DefaultStylesProperty); }
            set { SetValue(DefaultStylesProperty, value); }
        }

        private static void OnDefaultStylesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DecorationStylesBehavior).StylesChanged(e.OldValue as DecorationStyles, e.NewValue as DecorationStyles);
        }
        #endregion

        #region public DecorationStyles StaredStyles
        public DecorationStyles StaredStyles
        {
            get { return (DecorationStyles)GetValue(StaredStylesProperty); }
            set { SetValue(StaredStylesProperty, value); }
        }

        private static void OnStaredStylesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DecorationStylesBehavior).StylesChanged(e.OldValue as DecorationStyles, e.NewValue as DecorationStyles);
        }
        #endregion

        #region bool PreventOverwriting
        public bool PreventOverwriting
        {
            get { return (bool)GetValue(PreventOverwritingProperty); }
            set { SetValue(PreventOverwritingProperty, value); }
        }

        /// <summary>
        /// Returns false when PreventOverwriting is on and the ancestor behavior has data for the
        /// same style name with its style currently applied. It also subscribes once to the
        /// ancestor's target property, so that a change there, such as the ancestor restoring its
        /// value, reruns StateChanged and repeats this check.
        /// </summary>
        internal bool CanApplyAttribute(DecorationStyle style, DecorationStyleSetter setter)
        {
            SetterData setterData;

            if (PreventOverwriting && DecorationStylesBehaviorAncestor != null && DecorationStylesBehaviorAncestor.SettersData.TryGetValue(style.Name, out setterData))
            {
                // The watch is kept in this behavior's own data, so each descendant has its own and
                // drops it on unload.
                if (SettersData[style.Name, setter].AncestorPropertyDisposable == null)
                    SettersData[style.Name, setter].AncestorPropertyDisposable = DependencyPropertyObservable.FromDependencyProperty(setterData.DependencyObject, setterData.Setter.TargetProperty).Subscribe(_ => StateChanged());

                return !setterData.StyleApplied;
            }

            return true;
        }
        #endregion

        #region public string ElementState
        public string ElementState
        {
            get { return (string)GetValue(ElementStateProperty); }
            set { SetValue(ElementStateProperty, value); }
        }

        private static void OnElementStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (d as DecorationStylesBehavior);

            // An external write to ElementState invalidates the sorted cache and re-syncs; it
            // changes the matching only when no resolver is set, because BuildOrderedElementState
            // prefers the resolver.
            if (!me._preventStateResolverPropagation)
            {
                me.InvalidateOrderedElementState();
                me.StateChanged();
            }
        }

        private string[] _orderedElementState;
        /// <summary>
        /// Cached sorted tokens; each change of the state source must call
        /// InvalidateOrderedElementState before StateChanged, or setters match the stale state.
        /// </summary>
        internal string[] OrderedElementState
        {
            get { return _orderedElementState ?? (_orderedElementState = BuildOrderedElementState()); }
        }

        private bool _preventStateResolverPropagation;

        private string[] BuildOrderedElementState()
        {
            // Example: "selected:hover" splits and sorts to ["hover","selected"], the same
            // ordering setters use for selectors. A null state yields null, which SelectorMatch
            // accepts only for values with null selectors.
            var state = StateResolver != null ? StateResolver.State : ElementState;
            if (state == null)
                return null;

            return state.Split(new char[] { ':' }).OrderBy(v => v).ToArray();
        }

        private void InvalidateOrderedElementState()
        {
            _orderedElementState = null;
        }
        #endregion

        #region public ResourceDictionary Setters
        /// <summary>
        /// Created lazily and stored through SetValue, so XAML content (the ContentProperty) is
        /// added into a dictionary that the property owns.
        /// </summary>
        public ResourceDictionary Setters
        {
            get
            {
                var setters = GetValue(SettersProperty) as ResourceDictionary;
                if (setters == null)
                    SetValue(SettersProperty, setters = new ResourceDictionary());
                return setters;
            }
            set { SetValue(SettersProperty, value); }
        }
        #endregion

        /// <summary>
        /// One SetterData per style name, kept across syncs, so the saved former value lasts from
        /// one state change to the next.
        /// </summary>
        internal _SettersData SettersData
        {
            get { return _settersData ?? (_settersData = new _SettersData(this)); }
        }
        private _SettersData _settersData;

        /// <summary>
        /// Tracks one style's effect on its target property: the value to restore, whether a style
        /// value is in place, the ancestor watch and the lazily resolved property.
        /// </summary>
        internal class SetterData
        {
            private DecorationStylesBehavior _behavior;
            public object FormerValue;
            public bool StyleApplied;
            private DecorationStyleSetter _setter;
            private DependencyProperty _dependencyProperty;
            private Type _propertyType;
            private ServerContentLoader.OwnedPropertyInfo? _propertyInfo;

            public SetterData(DecorationStylesBehavior behavior, DecorationStyleSetter setter)
            {
                _behavior = behavior;
                _setter = setter;
                // UnsetValue here means a restore clears the property when nothing was captured.
                FormerValue = DependencyProperty.UnsetValue;
                StyleApplied = false;
            }

            public DependencyObject DependencyObject
            {
                // Evaluated on each read, falling back to the decorated element when TargetObject
                // is null.
                get { return _setter.TargetObject ?? _behavior.DecoratedElement; }
            }

            public DecorationStyleSetter Setter
            {
                get { return _setter; }
            }

            public DependencyProperty DependencyProperty
            {
                get { return _dependencyProperty ?? (_dependencyProperty = ServerContentLoader.GetDependencyProperty(PropertyInfo)); }
            }

            public Type PropertyType
            {
                get { return _propertyType ?? (_propertyType = ServerContentLoader.GetPropertyType(PropertyInfo)); }
            }

            public ServerContentLoader.OwnedPropertyInfo PropertyInfo
            {
                get
                {
                    // Resolved once from the current target object and TargetProperty;
                    // DependencyProperty and PropertyType derive from this cached value, so later
                    // changes to either input are not picked up.
                    if (!_propertyInfo.HasValue)
                        _propertyInfo = ServerContentLoader.GetPropertyInfo(DependencyObject, _setter.TargetProperty);
                    return _propertyInfo.Value;
                }
            }

            public IDisposable AncestorPropertyDisposable { get; set; }
        }

        internal class _SettersData : Dictionary<string, SetterData>
        {
            DecorationStylesBehavior _behavior;

            public _SettersData(DecorationStylesBehavior behavior)
            {
                _behavior = behavior;
            }

            /// <summary>
            /// Get-or-add: the setter argument is used only when the name has no entry yet, and an
            /// existing entry keeps its original setter.
            /// </summary>
            public SetterData this[string name, DecorationStyleSetter setter]
            {
                get
                {
                    SetterData setterData;
                    if (!TryGetValue(name, out setterData))
                        Add(name, setterData = new SetterData(_behavior, setter));
                    return setterData;
                }
            }
        }
    }
}
