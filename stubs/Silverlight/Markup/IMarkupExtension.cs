// Stand-in for Silverlight's System.Xaml.IMarkupExtension<T> (Silverlight 5 declares it in System.Xaml).
using System;

namespace System.Xaml
{
    /// <summary>
    /// A custom markup extension; the loader calls ProvideValue and uses the result.
    /// </summary>
    public interface IMarkupExtension<out T> where T : class
    {
        T ProvideValue(IServiceProvider serviceProvider);
    }
}
