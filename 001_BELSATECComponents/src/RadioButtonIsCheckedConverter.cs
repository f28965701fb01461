/*
 * Computes a radio button's IsChecked from an ActiveField's string value and writes changes back
 * to that field. Convert sets the initial value, then recomputes it on later changes, returning
 * the subscription so the caller can end it. The field holds one item value for an ordinary group,
 * or several joined with '|' for a queryable group, where more than one button may be checked.
 * Both directions do nothing unless ValueField is set and the view model is a SelectableItem whose
 * Selector is a RadioGroup.
 */
using BELSATEC.Core;
using BELSATEC.ViewModels;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace BELSATEC.Components
{
    /// <summary>
    /// Connects a Datbase value field to the
    /// radio button IsChecked. Also handles
    /// strict follow result sets.
    /// </summary>
    public class RadioButtonIsCheckedConverter
        : DependencyObject, IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {
            if (this.ValueField != null)
            {
                var item =
                    property.ViewModel as SelectableItem;
                var radioGroup =
                    item == null ? null : item.Selector as RadioGroup;
                if (item != null
                    && radioGroup != null)
                {
                    // Set once now so the button shows the stored state before any change arrives.
                    property.ConvertedValue =
                        ConvertToIsChecked(
                            (string)ValueField.Value,
                            item,
                            radioGroup);

                    // Any of three changes recomputes IsChecked: the field's Value, the group's
                    // Items collection, or the item's own Value.
                    var obs =
                        Observable.Merge(
                            ValueField.FromNotifyPropertyChanged("Value"),
                            Observable.FromEventPattern<EventArgs>(
                                radioGroup.Items, "CollectionChanged"))
                        .Merge(
                            item.FromNotifyPropertyChanged("Value"));

                    // The subscription is returned so the caller can end it; null is returned when
                    // there is nothing to follow.
                    return
                        obs.Subscribe(
                            _ => property.ConvertedValue =
                                ConvertToIsChecked(
                                    (string)ValueField.Value,
                                    item,
                                    radioGroup));
                }
            }

            return null;
        }

        public void ConvertBack(
            ComputedPropertyContext property)
        {
            if (this.ValueField != null)
            {
                var item =
                    property.ViewModel as SelectableItem;
                var radioGroup =
                    item == null ? null : item.Selector as RadioGroup;
                if (item != null
                    && radioGroup != null)
                {
                    // Writes the button's new IsChecked back into the field as the updated value
                    // string.
                    ValueField.Value =
                        ConvertFromIsChecked(
                            (bool)property.Value,
                            (string)ValueField.Value,
                            item,
                            radioGroup);
                }
            }
        }

        public static readonly DependencyProperty ValueFieldProperty =
            DependencyProperty.Register(
                "ValueField", typeof(ActiveField),
                typeof(RadioButtonIsCheckedConverter), null);
        public const string ValueFieldPropertyName = "ValueField";
        public ActiveField ValueField
        {
            get { return (ActiveField)GetValue(ValueFieldProperty); }
            set { SetValue(ValueFieldProperty, value); }
        }

        private static bool ConvertToIsChecked(
            string value,
            SelectableItem item,
            RadioGroup radioGroup)
        {
            if (value != null)
            {
                var vals =
                    value.Split('|');

                // Exact token match after splitting: for value a|b, items a and b are checked but
                // item ab is not; a null field checks nothing.
                return
                    vals.Contains(item.Value);
            }
            else
            {
                return false;
            }
        }

        private static string ConvertFromIsChecked(
            bool isChecked,
            string value,
            SelectableItem item,
            RadioGroup radioGroup)
        {
            // Queryable group: checking appends the item to the list and unchecking removes it,
            // e.g. a|c plus b gives a|c|b, and a|b|c minus b gives a|c.
            if (radioGroup.IsQueryable)
            {
                if (isChecked)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return item.Value;
                    }
                    else
                    {
                        return value + '|' + item.Value;
                    }
                }
                else
                {
                    // List.Remove drops only the first equal token, and removing the last one
                    // leaves an empty string rather than null.
                    var vals =
                        value.Split('|').ToList();
                    vals.Remove(item.Value);

                    return
                        string.Join("|", vals);
                }
            }
            else
            {
                if (isChecked)
                {
                    return item.Value;
                }
                else
                {
                    // Unchecking clears the field only when it still holds this item's value; if
                    // it holds another item's value that value is kept, so this button going off
                    // cannot erase another button's choice.
                    if (value == item.Value)
                    {
                        return null;
                    }
                    else
                    {
                        return value;
                    }
                }
            }
        }
    }
}
