/*
 * One-way binding converter that turns an ActionViewGroup into its Items collection; any other
 * value gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class ActionViewItemsSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ActionViewGroup group = value as ActionViewGroup;
            if (group == null)
            {
                // Null input and non-group values both end here, so the bound list shows nothing.
                return null;
            }

            return group.Items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
