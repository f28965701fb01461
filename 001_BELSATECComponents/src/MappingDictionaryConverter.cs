/*
 * One-way converter that looks bound values up in a resource dictionary filled from XAML content
 * and returns the matching entry.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BELSATEC.Components
{
  [ContentProperty("PredefinedValues")]
  public class MappingDictionaryConverter : IValueConverter
  {
    private ResourceDictionary _backingPredefinedValues;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null) throw new ArgumentNullException("value");

      // A value with no entry gives null; a null value throws.
      if (PredefinedValues.Contains(value))
        return PredefinedValues[value];
      else
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public ResourceDictionary PredefinedValues
    {
      // Created on first read, so XAML can add entries without setting the dictionary.
      get { return _backingPredefinedValues ?? (_backingPredefinedValues = new ResourceDictionary()); }
    }
  }
}
