/*
 * Computes the longest item text of a combo box widget, found through an active field or a table
 * cell's column, and keeps it current as the item list changes. Converting back throws.
 */
using System;
using System.Reactive.Linq;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    /// <summary>
    /// Converts the lengthiest text of all the items within a ComboBox.
    /// </summary>
    public class ComboBoxLengthiestTextConverter : IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {
            ActiveField valueField = property.ViewModel as ActiveField;
            BELSATEC.ViewModels.ComboBox comboBox = null;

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

            // Only the widget matters here; the field's value is not observed, since the result
            // depends only on the items.
            if (comboBox != null)
            {
                // Set once now, then recomputed on every CollectionChanged of Items; the returned
                // subscription must be disposed to stop updates.
                property.ConvertedValue = ConvertToLengthiestText(comboBox);

                // Observe any changes to the list.
                return Observable.FromEventPattern(comboBox.Items, "CollectionChanged")
                .Subscribe(_ => property.ConvertedValue = ConvertToLengthiestText(comboBox));
            }

            // Null when no combo box widget is found, leaving ConvertedValue unset.
            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ties keep the earlier item, and an empty list gives an empty string. Example: texts
        /// "Yes", "Maybe", "Never" give "Maybe", because "Never" is not strictly longer.
        /// </summary>
        private static string ConvertToLengthiestText(BELSATEC.ViewModels.ComboBox comboBox)
        {
            string max = string.Empty;
            foreach (SelectableItem item in comboBox.Items)
            {
                if (item.Text.Length > max.Length)
                {
                    max = item.Text;
                }
            }
            return max;
        }
    }
}
