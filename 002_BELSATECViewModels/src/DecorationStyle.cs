/*
 * A named style that holds an observable list of DecorationValue items, filled as XAML content
 * through ContentProperty. OrderedValues exposes the same items sorted so that entries whose
 * selector has more parts come first. It is rebuilt on every change to Values until Unloaded
 * fires.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    [DebuggerDisplay("{Name},{Values}")]
    [ContentProperty("Values")]
    public class DecorationStyle : ViewModel
    {
        public const string NamePropertyName = "Name";
        string _backingName;
        public string Name
        {
            get { return _backingName; }
            set { CheckForPropertyChange(NamePropertyName, ref _backingName, value); }
        }
        DecorationValues _backingValues;
        public DecorationValues Values
        {
            // Created on first read and never replaced, so the collection that the subscription
            // watches is always the one callers add to.
            get { return _backingValues ?? (_backingValues = new DecorationValues()); }
        }

        #region OrderedValues
        public const string OrderedValuesPropertyName = "OrderedValues";
        DecorationValue[] _backingOrderedValues;
        public DecorationValue[] OrderedValues
        {
            get
            {
                // Built lazily on first read. An empty Values still yields an empty array rather
                // than null, so setup and its subscription run only once.
                if (_backingOrderedValues == null) SetUpOrderedValues();
                return _backingOrderedValues;
            }
            private set { CheckForPropertyChange(OrderedValuesPropertyName, ref _backingOrderedValues, value); }
        }
        void SetUpOrderedValues()
        {
            // Sort key is part count plus one, so a one-part selector (key 2) still ranks above a
            // null selector (key 0). OrderByDescending is stable, so equal keys keep their list
            // order.
            OrderedValues = Values.OrderByDescending(v => v.OrderedSelector != null ? v.OrderedSelector.Length + 1 : 0).ToArray();
            Observable.FromEventPattern(Values, "CollectionChanged").TakeUntil(Unloaded).Subscribe(_ => OrderedValues = Values.OrderByDescending(v => v.OrderedSelector != null ? v.OrderedSelector.Length + 1 : 0).ToArray());
        }
        #endregion
    }
}
