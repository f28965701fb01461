/*
 * Loads a XAML fragment whose root element is IncrementalMarkupParser and returns it, with the
 * element's inner markup in Content; any XamlParseException is rethrown as the nested Exception
 * carrying the failing fragment.
 */
using System;
using System.Windows.Markup;

namespace BELSATEC.Core
{
  [ContentProperty("Content")]
  public class IncrementalMarkupParser
  {
    public class Exception : System.Exception
    {
      public Exception(XamlParseException ex, string content) : base("Incremental markup parser", ex)
      {
        _content = content;
      }

      public string Content
      {
        get { return _content; }
      }

      string _content;
    }

    public static IncrementalMarkupParser Parse(string fragment)
    {
      try
      {
        // A root of any other type gives null.
        return XamlReader.Load(fragment) as IncrementalMarkupParser;
      }
      catch (XamlParseException ex)
      {
        // Within this class, Exception means the nested type.
        throw new Exception(ex, fragment);
      }
    }

    public object Content { get; set; }
  }
}
