/*
 * A decorated model that holds a content object together with an enabled flag, an Orientation and
 * an optional ScrollBar view model. The ContentProperty attribute lets a XAML child element fill
 * Content directly.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Content")]
    public class ScrollGrid : DecoratedModel
    {
        #region Property names

        public const string IsEnabledPropertyName = "IsEnabled";
        public const string OrientationPropertyName = "Orientation";
        public const string ScrollBarPropertyName = "ScrollBar";
        public const string ContentPropertyName = "Content";
        #endregion

        #region Backing fields

        /// <summary>
        /// The defaults come from the field types: IsEnabled is false, Orientation is Horizontal
        /// (the enumeration's zero value), and ScrollBar and Content are null.
        /// </summary>
        private bool _backingIsEnabled;
        private Orientation _backingOrientation;
        private ScrollBar _backingScrollBar;
        private object _backingContent;

        #endregion


        /// <summary>
        /// Clears Content through its setter before calling the base Detach. This releases the
        /// content reference, and the change passes through CheckForPropertyChange before the base
        /// detach runs.
        /// </summary>
        public override void Detach()
        {
            Content = null;
            base.Detach();
        }
        #region Properties

        public bool IsEnabled
        {
            get { return _backingIsEnabled; }
            set
            {
                CheckForPropertyChange(IsEnabledPropertyName,
                    ref _backingIsEnabled, value);
            }
        }

        public Orientation Orientation
        {
            get { return _backingOrientation; }
            set
            {
                CheckForPropertyChange(OrientationPropertyName,
                    ref _backingOrientation, value);
            }
        }

        /// <summary>
        /// Detach clears only Content; ScrollBar keeps its value.
        /// </summary>
        public ScrollBar ScrollBar
        {
            get { return _backingScrollBar; }
            set
            {
                CheckForPropertyChange(ScrollBarPropertyName,
                                       ref _backingScrollBar, value);
                
            }
        }

        public object Content
        {
            get { return _backingContent; }
            set
            {
                CheckForPropertyChange(ContentPropertyName,
                    ref _backingContent, value);
            }
        } 
        #endregion

        #region Methods



        #endregion

    }
}
