/*
 * Converts a tree depth into a left margin that indents table tree items. The depth comes from a
 * TableCell's TableTreeItemField widget or from the bound int itself.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using BELSATEC.ViewModels;

namespace BELSATEC.Components.Table
{
    public class TreeItemDepthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int depth = 0;
            var cell = value as TableCell;
            if (cell != null)
            {
                // A cell whose widget is not a tree item field stays at depth 0.
                var field = cell.Value.Widget as TableTreeItemField;
                if (field != null)
                    depth = field.Depth;
            }
            else
                depth = (int)value;
            // Example: depth 3 with parameter 16 gives a left margin of 48.
            int offset = System.Convert.ToInt32(parameter);
            return new Thickness(depth * offset, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
