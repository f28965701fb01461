/*
 * Links a field's stored string value to the matching item of its combo box widget, so the
 * control's selected item follows the field and a new selection writes back that item's Value. The
 * field and widget come from a table cell, with the value from the cell and the widget from its
 * column, or from an active field. Convert sets the item now and recomputes it whenever the
 * field's Value or the item list changes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class ComboBoxSelectedItemConverter : IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {
            ActiveField valueField = null;
            BELSATEC.ViewModels.ComboBox comboBox = null;

            TableCell cell = property.ViewModel as TableCell;
            if (cell != null)
            {
                valueField = cell.Value;
                comboBox = cell.Column.Widget as BELSATEC.ViewModels.ComboBox;
            }
            else
            {
                valueField = property.ViewModel as ActiveField;
                if (valueField != null)
                {
                    comboBox = valueField.Widget as BELSATEC.ViewModels.ComboBox;
                }
            }
            if ((valueField != null) && (comboBox != null))
            {
                // Matching is by exact string equality on Value; no match, including a value
                // removed from the list, gives null and so no selection.
                property.ConvertedValue = ConvertToSelectedItem((string)valueField.Value, comboBox);
                // Either stream can change which item matches; the caller disposes the returned
                // subscription to stop updates.
                return Observable.Merge(
                    NotifyPropertyChangedObservable.FromNotifyPropertyChanged(valueField, new string[] { "Value" }),
                    Observable.FromEventPattern<EventArgs>(comboBox.Items, "CollectionChanged"))
                .Subscribe(_ => property.ConvertedValue = ConvertToSelectedItem((string)valueField.Value, comboBox));
            }

            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            // A null selection is ignored, so clearing the control's selection never blanks the
            // field.
            if (property.Value != null)
            {
                ActiveField valueField = null;
                BELSATEC.ViewModels.ComboBox comboBox = null;

                TableCell cell = property.ViewModel as TableCell;
                if (cell != null)
                {
                    valueField = cell.Value;
                    comboBox = cell.Column.Widget as BELSATEC.ViewModels.ComboBox;
                }
                else
                {
                    valueField = property.ViewModel as ActiveField;
                    if (valueField != null)
                    {
                        comboBox = valueField.Widget as BELSATEC.ViewModels.ComboBox;
                    }
                }
                if ((valueField != null) && (comboBox != null))
                {
                    valueField.Value = ConvertFromSelectedItem(property.Value, comboBox);
                }
            }
        }

        private static object ConvertToSelectedItem(string value, BELSATEC.ViewModels.ComboBox comboBox)
        {
            return comboBox.Items.FirstOrDefault(i => value == i.Value);
        }

        private static string ConvertFromSelectedItem(object selectedItem, BELSATEC.ViewModels.ComboBox comboBox)
        {
            if (selectedItem == null)
            {
                return null;
            }
            // The selected object is expected to be a SelectableItem, as held in Items.
            return (selectedItem as SelectableItem).Value;
        }
    }
}
