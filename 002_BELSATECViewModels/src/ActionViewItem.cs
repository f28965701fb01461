/*
 * Base view model for an entry in an ActionViewGroup. It holds an ActionView header, an enabled
 * flag, a comment, a FocusSource and an item type, each raising property-change notification
 * through CheckForPropertyChange, plus decoration styles inherited from DecoratedModel.
 * ActionViewGroup reads these members for keyboard navigation and type-ahead.
 */
using System.ComponentModel;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Header")]
    public class ActionViewItem : DecoratedModel
    {
        public const string HeaderPropertyName = "Header";
        public const string IsEnabledPropertyName = "IsEnabled";
        public const string FocusSourcePropertyName = "FocusSource";
        public const string CommentPropertyName = "Comment";
        public const string ItemTypePropertyName = "ItemType";

        /// <summary>
        /// The owning group; setting it raises no change notification, and only code in this
        /// assembly can assign it.
        /// </summary>
        public ActionViewGroup Group { get; internal set; }

        private ActionView _backingHeader;
        public ActionView Header
        {
            get
            {
                return _backingHeader;
            }
            set
            {
                CheckForPropertyChange(HeaderPropertyName, ref _backingHeader, value);
            }
        }

        private bool _backingIsEnabled;
        /// <summary>
        /// Typed-text matching in ActionViewGroup ignores items where this is false, while
        /// arrow-key navigation does not check it.
        /// </summary>
        [DefaultValue(false)]
        public bool IsEnabled
        {
            get
            {
                return _backingIsEnabled;
            }
            set
            {
                CheckForPropertyChange(IsEnabledPropertyName, ref _backingIsEnabled, value);
            }
        }

        private FocusSource _backingFocusSource;
        /// <summary>
        /// ActionViewGroup reads and sets HasServerFocus on this object; an item with null here
        /// never receives focus from group navigation.
        /// </summary>
        public FocusSource FocusSource
        {
            get
            {
                return _backingFocusSource;
            }
            set
            {
                CheckForPropertyChange(FocusSourcePropertyName, ref _backingFocusSource, value);
            }
        }

        private string _backingComment;
        public string Comment
        {
            get
            {
                return _backingComment;
            }
            set
            {
                CheckForPropertyChange(CommentPropertyName, ref _backingComment, value);
            }
        }

        private ActionViewItemType _backingItemType;
        [DefaultValue(ActionViewItemType.Action)]
        public ActionViewItemType ItemType
        {
            get
            {
                return _backingItemType;
            }
            set
            {
                CheckForPropertyChange(ItemTypePropertyName, ref _backingItemType, value);
            }
        }
    }
}
