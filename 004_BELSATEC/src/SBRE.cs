/*
 * Registers eight string-typed attached properties owned by the static class SBRE, each with a
 * static getter and setter that read or write the value on any DependencyObject. All are
 * registered with null metadata, so none has a change callback or coercion and an unset value
 * reads back as null. The class never interprets the strings itself, so whatever consumes them
 * must call the getters, and values may be set in any order.
 */
namespace BELSATEC
{
    using System.Windows.Controls;
    using System.Windows;

    public static class SBRE
    {
        #region statements
        /// <summary>
        /// The registered name "Define" must match the GetDefine/SetDefine pair, because XAML
        /// resolves attached-property syntax by finding static Get and Set methods with that name;
        /// renaming either side breaks markup that sets it.
        /// </summary>
        public static readonly DependencyProperty DefineProperty =
            DependencyProperty.RegisterAttached("Define", typeof(string), typeof(SBRE), null);

        /// <summary>
        /// Returns null if the property was never set on the element, and throws if element is null
        /// because GetValue is called on it directly.
        /// </summary>
        public static string GetDefine(DependencyObject element)
        {
            return (string)element.GetValue(DefineProperty);
        }

        public static void SetDefine(DependencyObject element, string value)
        {
            element.SetValue(DefineProperty, value);
        }

        /// <summary>
        /// Passing null metadata here, as for every property in this class, leaves the default at
        /// null and adds no validation beyond the string type check, so any string, including an
        /// empty one, is stored as given.
        /// </summary>
        public static readonly DependencyProperty ConditionProperty =
            DependencyProperty.RegisterAttached("Condition", typeof(string), typeof(SBRE), null);

        public static string GetCondition(DependencyObject element)
        {
            return (string)element.GetValue(ConditionProperty);
        }

        public static void SetCondition(DependencyObject element, string value)
        {
            element.SetValue(ConditionProperty, value);
        }

        public static readonly DependencyProperty RepeatProperty =
            DependencyProperty.RegisterAttached("Repeat", typeof(string), typeof(SBRE), null);

        public static string GetRepeat(DependencyObject element)
        {
            return (string)element.GetValue(RepeatProperty);
        }

        public static void SetRepeat(DependencyObject element, string value)
        {
            element.SetValue(RepeatProperty, value);
        }

        /// <summary>
        /// Because SBRE owns this property, it is a separate property from a control's own Content,
        /// and setting one never changes the other.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(string), typeof(SBRE), null);

        public static string GetContent(DependencyObject element)
        {
            return (string)element.GetValue(ContentProperty);
        }

        public static void SetContent(DependencyObject element, string value)
        {
            element.SetValue(ContentProperty, value);
        }

        public static readonly DependencyProperty ReplaceProperty =
            DependencyProperty.RegisterAttached("Replace", typeof(string), typeof(SBRE), null);

        public static string GetReplace(DependencyObject element)
        {
            return (string)element.GetValue(ReplaceProperty);
        }

        public static void SetReplace(DependencyObject element, string value)
        {
            element.SetValue(ReplaceProperty, value);
        }

        public static readonly DependencyProperty OmitTagProperty =
            DependencyProperty.RegisterAttached("OmitTag", typeof(string), typeof(SBRE), null);

        public static string GetOmitTag(DependencyObject element)
        {
            return (string)element.GetValue(OmitTagProperty);
        }

        public static void SetOmitTag(DependencyObject element, string value)
        {
            element.SetValue(OmitTagProperty, value);
        }
        #endregion

        #region labels
        /// <summary>
        /// These two properties are independent of the ones above and share only the owner type, so
        /// setting one never changes another.
        /// </summary>
        public static readonly DependencyProperty AttributesProperty =
            DependencyProperty.RegisterAttached("Attributes", typeof(string), typeof(SBRE), null);

        public static string GetAttributes(DependencyObject element)
        {
            return (string)element.GetValue(AttributesProperty);
        }

        public static void SetAttributes(DependencyObject element, string value)
        {
            element.SetValue(AttributesProperty, value);
        }

        public static readonly DependencyProperty MarksProperty =
            DependencyProperty.RegisterAttached("Marks", typeof(string), typeof(SBRE), null);

        public static string GetMarks(DependencyObject element)
        {
            return (string)element.GetValue(MarksProperty);
        }

        public static void SetMarks(DependencyObject element, string value)
        {
            element.SetValue(MarksProperty, value);
        }
        #endregion
    }
}
