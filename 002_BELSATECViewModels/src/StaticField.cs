/*
 * A decorated model that pairs a widget view model with a layout policy and a comment string. The
 * ContentProperty attribute lets a XAML child element fill Widget.
 */
using System.Windows.Markup;


namespace BELSATEC.ViewModels
{
    [ContentProperty("Widget")]
    public class StaticField : DecoratedModel
    {
        #region Property names

        public const string LayoutPolicyPropertyName = "LayoutPolicy";
        public const string CommentPropertyName = "Comment";
        public const string WidgetPropertyName = "Widget"; 

        #endregion

        #region Backing fields

        /// <summary>
        /// All three start null. The setters store any value, including null, and do not link the
        /// LayoutPolicy to the Widget.
        /// </summary>
        private LayoutPolicy _backingLayoutPolicy;
        private string _backingComment;
        private ViewModel _backingWidget;

        #endregion

        #region Properties

        public LayoutPolicy LayoutPolicy
        {
            get { return _backingLayoutPolicy; }
            set
            {
                CheckForPropertyChange(LayoutPolicyPropertyName, ref _backingLayoutPolicy, value);
            }
        }

        public string Comment
        {
            get { return _backingComment; }
            set
            {
                CheckForPropertyChange(CommentPropertyName, ref _backingComment, value);
            }
        }

        /// <summary>
        /// Widget is typed ViewModel, so any of these view models, such as Label or Image, can be
        /// placed in it.
        /// </summary>
        public ViewModel Widget
        {
            get { return _backingWidget; }
            set
            {
                CheckForPropertyChange(WidgetPropertyName, ref _backingWidget, value);
            }
        }

        #endregion
    }
}
