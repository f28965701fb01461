/*
 * Translates between a field's stored item value and the text shown for it in a combo box. Convert
 * finds the item whose Value matches and shows its Text, refreshing when the field or the item
 * list changes; ConvertBack finds an item by Text and stores its Value. Strings that match no item
 * pass through unchanged both ways, so free-typed text is kept as the value.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    /// <summary>
    /// Converts a combobox item value to its respective text, so it gets displayed in a combobox.
    /// </summary>
    public class ComboBoxTextConverter : IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {
            BELSATEC.ViewModels.ComboBox comboBox = null;
            ActiveField valueField = property.ViewModel as ActiveField;
            if (valueField != null)
            {
                comboBox = valueField.Widget as BELSATEC.ViewModels.ComboBox;
            }
            else
            {
                TableCell cell = property.ViewModel as TableCell;
                if (cell != null)
                {
                    valueField = cell.Value;
                    comboBox = cell.Column.Widget as BELSATEC.ViewModels.ComboBox;
                }
            }
            if (comboBox != null)
            {
                // Also reached for a table cell, since valueField is taken from the cell whenever
                // its column's widget is a combo box.
                property.ConvertedValue = ConvertToText((string)valueField.Value, comboBox);
                return Observable.Merge(
                    NotifyPropertyChangedObservable.FromNotifyPropertyChanged(valueField, new string[] { "Value" }),
                    Observable.FromEventPattern<EventArgs>(comboBox.Items, "CollectionChanged"))
                .Subscribe(_ => property.ConvertedValue = ConvertToText((string)valueField.Value, comboBox));
            }

            return null;
        }

        /// <summary>
        /// Only a plain active field is handled; for a table cell nothing is written back.
        /// </summary>
        public void ConvertBack(ComputedPropertyContext property)
        {
            BELSATEC.ViewModels.ComboBox comboBox = null;
            ActiveField valueField = property.ViewModel as ActiveField;
            if (valueField != null)
            {
                comboBox = valueField.Widget as BELSATEC.ViewModels.ComboBox;
                if (comboBox != null)
                {
                    valueField.Value = ConvertFromText((string)property.Value, comboBox);
                }
            }
        }

        /// <summary>
        /// Example: with items ("M","Male") and ("F","Female"), value "F" shows "Female" and value
        /// "X" shows "X".
        /// </summary>
        private static string ConvertToText(string value, BELSATEC.ViewModels.ComboBox comboBox)
        {
            SelectableItem selectedItem = comboBox.Items.FirstOrDefault(i => value == i.Value);
            if (selectedItem != null)
            {
                return selectedItem.Text;
            }
            return value;
        }

        /// <summary>
        /// Reverse lookup by exact Text; if texts repeat, the first item wins.
        /// </summary>
        private static string ConvertFromText(string text, BELSATEC.ViewModels.ComboBox comboBox)
        {
            SelectableItem selectedItem = comboBox.Items.FirstOrDefault(i => text == i.Text);
            if (selectedItem != null)
            {
                return selectedItem.Value;
            }
            return text;
        }
    }
}
