// Stand-in for Silverlight's HTML bridge (HtmlPage, HtmlDocument, HtmlWindow, HtmlElement, ScriptObject, HttpUtility).
using System;
using System.Collections.Generic;
using System.Net;

namespace System.Windows.Browser
{
    /// <summary>
    /// The host page. What would open or run in the browser is printed instead.
    /// </summary>
    public static class HtmlPage
    {
        static readonly HtmlDocument _document = new HtmlDocument();
        static readonly HtmlWindow _window = new HtmlWindow();
        static readonly HtmlElement _plugin = new HtmlElement();

        // The objects registered for page script, by name.
        internal static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();

        public static HtmlDocument Document
        {
            get { return _document; }
        }

        public static HtmlWindow Window
        {
            get { return _window; }
        }

        public static HtmlElement Plugin
        {
            get { return _plugin; }
        }

        public static bool IsEnabled
        {
            // Always true here; in Silverlight it is false when the host page disallows HTML
            // access.
            get { return true; }
        }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            if (scriptKey == null || instance == null)
            {
                throw new ArgumentNullException(scriptKey == null ? "scriptKey" : "instance");
            }

            ScriptableObjects[scriptKey] = instance;
        }
    }

    public class ScriptObject
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        internal ScriptObject()
        {
        }

        internal ScriptObject(params object[] namesAndValues)
        {
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                _properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
        }

        public object GetProperty(string name)
        {
            object value;
            return _properties.TryGetValue(name, out value) ? value : null;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        // Prints "invoke: name".
        public object Invoke(string name, params object[] args)
        {
            // Runs no script and returns null; Silverlight calls the named function and returns
            // its result.
            Console.WriteLine("invoke: " + name);

            return null;
        }
    }

    public sealed class HtmlDocument : ScriptObject
    {
        internal HtmlDocument() : base("title", string.Empty)
        {
        }

        // The start address the host was given.
        public Uri DocumentUri { get; internal set; }
    }

    /// <summary>
    /// A 1920x1080 screen, a navigator named "Host", and a closeHostWindow function.
    /// </summary>
    public sealed class HtmlWindow : ScriptObject
    {
        internal HtmlWindow() : base("screen", new ScriptObject("width", 1920, "height", 1080), "navigator", new ScriptObject("appName", "Host"), "closeHostWindow", new ScriptObject())
        {
        }

        // Prints "navigate: uri target".
        public void Navigate(Uri navigateToUri, string target)
        {
            // Only prints; Silverlight navigates the browser to the address.
            Console.WriteLine("navigate: {0} {1}", navigateToUri.IsAbsoluteUri ? navigateToUri.AbsoluteUri : navigateToUri.OriginalString, target);
        }

        // Prints "eval: code".
        public object Eval(string code)
        {
            // Runs nothing and returns null; Silverlight evaluates the code in the page.
            Console.WriteLine("eval: " + MessageBox.OneLine(code));

            return null;
        }
    }

    public sealed class HtmlElement : ScriptObject
    {
        internal HtmlElement()
        {
        }

        /// <summary>
        /// Empty here; Silverlight focuses the element in the page.
        /// </summary>
        public void Focus()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HttpUtility
    {
        // Spaces become '+'.
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
