// Stand-in for Silverlight's System.Windows.Data binding description types (Binding, RelativeSource, IValueConverter).
using System;
using System.Globalization;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public enum UpdateSourceTrigger
    {
        Default = 0,
        PropertyChanged = 1,
        Explicit = 3
    }

    public enum RelativeSourceMode
    {
        TemplatedParent = 1,
        Self = 2,
        FindAncestor = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource()
        {
            AncestorLevel = 1;
        }

        public RelativeSource(RelativeSourceMode mode) : this()
        {
            Mode = mode;
        }

        public RelativeSourceMode Mode { get; set; }

        public Type AncestorType { get; set; }

        public int AncestorLevel { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }

        public string StringFormat { get; set; }

        public object TargetNullValue { get; set; }
    }

    /// <summary>
    /// Describes where a bound value comes from; BindingOperations.SetBinding makes it live.
    /// </summary>
    public class Binding : BindingBase
    {
        /// <summary>
        /// These properties stay settable after the binding is in use, whereas Silverlight's
        /// Binding throws InvalidOperationException when changed once it has been used.
        /// </summary>
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path) : this()
        {
            if (path != null)
            {
                Path = new PropertyPath(path);
            }
        }

        public PropertyPath Path { get; set; }

        public object Source { get; set; }

        public string ElementName { get; set; }

        public RelativeSource RelativeSource { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public CultureInfo ConverterCulture { get; set; }

        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
    }
}
