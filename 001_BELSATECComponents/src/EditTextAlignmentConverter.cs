/*
 * Computes the text alignment for an edit's value, either in a table cell or in a stand-alone
 * field, and keeps it current. Convert finds the value field and its widget, unwraps a ButtonEdit
 * to its Edit and sets the alignment at once. It then returns a subscription that recomputes the
 * alignment whenever server focus, IsNumeric or Justify changes. Without an Edit or a value field
 * it sets a fixed alignment and returns null, so nothing is tracked.
 */
namespace BELSATEC.Components
{
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;
    using Observable = System.Reactive.Linq.Observable;
    
    public class EditTextAlignmentConverter : IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {           
            ActiveField valueField = null;
            ViewModel widget = null;

            {
                // A table cell takes its value from the cell and its widget from the cell's
                // column; otherwise the view model itself must be an ActiveField.
                var cell = property.ViewModel as TableCell;
                if (cell != null)
                {
                    valueField = cell.Value;
                    widget = cell.Column.Widget;
                }
                else
                {
                    valueField = property.ViewModel as ActiveField;
                    if (valueField != null)
                        widget = valueField.Widget;
                }
            }

            var edit = widget as Edit;
            if (edit == null)
            {
                var buttonEdit = widget as ButtonEdit;
                if (buttonEdit != null)
                    edit = buttonEdit.Edit;
            }

            if (edit != null && valueField != null)
            {
                property.ConvertedValue = ConvertToTextAlignment(valueField, edit);

                var changes = Observable.Merge(
                    valueField.FromNotifyPropertyChanged("FocusSource.HasServerFocus"),
                    edit.FromNotifyPropertyChanged("IsNumeric", "Justify"));

				return changes.Subscribe(__ => property.ConvertedValue = ConvertToTextAlignment(valueField, edit));
            }

            // The fallback has no tracking: a SpinEdit aligns right and anything else aligns left.
            if (widget is SpinEdit)
                property.ConvertedValue = TextAlignment.Right;
            else
                property.ConvertedValue = TextAlignment.Left;
            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Without server focus an explicit Justify wins, and None falls back to the numeric rule;
        /// with server focus Justify is ignored, so numeric text aligns right and other text left.
        /// Example: a numeric Edit with Justify Center is centred, then right-aligned while it
        /// holds server focus.
        /// </summary>
        TextAlignment ConvertToTextAlignment(ActiveField valueField, Edit edit)
        {
            if (valueField.FocusSource == null || !valueField.FocusSource.HasServerFocus)
            {
                if (edit.Justify == Justification.None)
                {
                    if (!edit.IsNumeric)
                        return TextAlignment.Left;
                    else
                        return TextAlignment.Right;
                }
                else
                    return JustifyToTextAlignment(edit.Justify);
            }
            else if (!edit.IsNumeric)
                return TextAlignment.Left;
            else
                return TextAlignment.Right;
        }

        static TextAlignment JustifyToTextAlignment(Justification justify)
        {
            switch (justify)
            {
                case Justification.Left:
                    return TextAlignment.Left;
                case Justification.Center:
                    return TextAlignment.Center;
                case Justification.Right:
                    return TextAlignment.Right;
                default:
                    // None never reaches here, because the caller handles it first.
                    throw new ArgumentException("Justify");
            }
        }
    }
}
