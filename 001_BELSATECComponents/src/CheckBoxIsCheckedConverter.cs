/*
 * Maps a field's string value onto a three-state checked flag and back, using the ValueChecked and
 * ValueUnchecked strings of the check box widget. The field and widget come either from a table
 * cell, with the value from the cell and the widget from its column, or from an active field and
 * its own widget. Convert sets the flag once, then recomputes it whenever the field's Value or
 * either marker string changes. ConvertBack resolves the same pair and writes the mapped string
 * into the field.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    /// <summary>
    /// Converts to and from a nullable bool (to be displayed in a 3-state BELSATECCheckBox).
    /// </summary>
    public class CheckBoxIsCheckedConverter : IComputedPropertyConverter
    {
        /// <summary>
        /// Returns the subscription that keeps the flag current, which the caller disposes to stop
        /// updates; returns null, leaving ConvertedValue unset, when there is no field or no check
        /// box widget.
        /// </summary>
        public IDisposable Convert(ComputedPropertyContext property)
        {
            ActiveField valueField = null;
            BELSATEC.ViewModels.CheckBox checkBox = null;

            // A cell takes its widget from its column, so every cell in a column shares one check
            // box definition.
            TableCell cell = property.ViewModel as TableCell;
            if (cell != null)
            {
                valueField = cell.Value;
                checkBox = cell.Column.Widget as BELSATEC.ViewModels.CheckBox;
            }
            else
            {
                valueField = property.ViewModel as ActiveField;
                if (valueField != null)
                {
                    checkBox = valueField.Widget as BELSATEC.ViewModels.CheckBox;
                }
            }
            if ((valueField != null) && (checkBox != null))
            {
                property.ConvertedValue = ConvertToIsChecked((string)valueField.Value, checkBox);
                return Observable.Merge(
                    NotifyPropertyChangedObservable.FromNotifyPropertyChanged(valueField, new string[] { "Value" }),
                    NotifyPropertyChangedObservable.FromNotifyPropertyChanged(checkBox, new string[] { "ValueChecked", "ValueUnchecked" }))
                .Subscribe(_ => property.ConvertedValue = ConvertToIsChecked((string)valueField.Value, checkBox));
            }

            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            ActiveField valueField = null;
            BELSATEC.ViewModels.CheckBox checkBox = null;

            TableCell cell = property.ViewModel as TableCell;
            if (cell != null)
            {
                valueField = cell.Value;
                checkBox = cell.Column.Widget as BELSATEC.ViewModels.CheckBox;
            }
            else
            {
                valueField = property.ViewModel as ActiveField;
                if (valueField != null)
                {
                    checkBox = valueField.Widget as BELSATEC.ViewModels.CheckBox;
                }
            }
            if ((valueField != null) && (checkBox != null))
            {
                // property.Value must be a bool or null for this cast; null means the
                // indeterminate state.
                valueField.Value = ConvertFromIsChecked((bool?)property.Value, checkBox);
            }
        }

        /// <summary>
        /// Example: with ValueChecked "Y" and ValueUnchecked "N", "Y" gives true, "N" gives false
        /// and any other string gives null. If both markers are equal, checked wins.
        /// </summary>
        private static bool? ConvertToIsChecked(string value, BELSATEC.ViewModels.CheckBox checkBox)
        {
            if (value == checkBox.ValueChecked)
            {
                return true;
            }
            else if (value == checkBox.ValueUnchecked)
            {
                return false;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of ConvertToIsChecked; the indeterminate state stores an empty string, which
        /// reads back as null unless one marker is itself empty.
        /// </summary>
        private static string ConvertFromIsChecked(bool? isChecked, BELSATEC.ViewModels.CheckBox checkBox)
        {
            if (isChecked == true)
            {
                return checkBox.ValueChecked;
            }
            else if (isChecked == false)
            {
                return checkBox.ValueUnchecked;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
