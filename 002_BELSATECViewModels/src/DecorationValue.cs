/*
 * A selector and value pair for decoration styles; setting Selector also rebuilds OrderedSelector,
 * which is the selector split on ':' and sorted.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    [DebuggerDisplay("{Selector},{Value}")]
    public class DecorationValue : ViewModel
    {
        public const string SelectorPropertyName = "Selector";
        string _backingSelector;

        void SelectorChanged(string selector)
        {
            // Example: "b:a:c" becomes ["a","b","c"]. A null selector gives a null array, which
            // DecorationStyle ranks last. Parts are sorted with the default string comparer.
            OrderedSelector = selector == null ? null : selector.Split(':').OrderBy(v => v).ToArray();
        }

        public string Selector
        {
            get { return _backingSelector; }
            // SelectorChanged runs only when CheckForPropertyChange returns true.
            set { if (CheckForPropertyChange(SelectorPropertyName, ref _backingSelector, value)) SelectorChanged(value); }
        }

        public const string OrderedSelectorPropertyName = "OrderedSelector";
        string[] _backingOrderedSelector;
        public string[] OrderedSelector
        {
            get { return _backingOrderedSelector; }
            private set { CheckForPropertyChange(OrderedSelectorPropertyName, ref _backingOrderedSelector, value); }
        }

        public const string ValuePropertyName = "Value";
        string _backingValue;
        public string Value
        {
            get { return _backingValue; }
            set { CheckForPropertyChange(ValuePropertyName, ref _backingValue, value); }
        }
    }
}
