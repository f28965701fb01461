// Stand-in for nRoute's ConverterHelper: converts a value (mostly text) to a type as XAML would.
using System;
using System.Globalization;
using System.Windows.Markup;

namespace nRoute.Components.TypeConverters
{
    public static class ConverterHelper
    {
        public static object ConvertToType(object value, Type type)
        {
            return XamlReader.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
