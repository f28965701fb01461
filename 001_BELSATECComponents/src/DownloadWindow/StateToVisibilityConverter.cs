/*
 * Shows an element only when a bound DownloadState equals the state named in the converter
 * parameter, matched ignoring case. For example, parameter "download" with State Download gives
 * Visible, and any other state gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BELSATEC.Components.DownloadWindow
{
    public class StateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or unknown parameter makes Enum.Parse throw.
            var state = (DownloadState)Enum.Parse(typeof(DownloadState), parameter as string, true);
            return (DownloadState)value == state ?
                Visibility.Visible :
                Visibility.Collapsed;
        }

        /// <summary>
        /// Binding back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
