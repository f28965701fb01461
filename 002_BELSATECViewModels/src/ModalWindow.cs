/*
 * View model for a modal window that exposes a title text and the ActionView used to close the
 * window. Both values raise change notification through CheckForPropertyChange.
 */
namespace BELSATEC.ViewModels
{
    public class ModalWindow : ViewModel
    {
        #region Text property

        public const string TextPropertyName = "Text";
        string _backingText;

        ///<summary>Current <see cref="ModalWindow"/> title text.</summary>
        public string Text
        {
            get { return _backingText; }
            set
            {
                CheckForPropertyChange(TextPropertyName, ref _backingText, value);
            }
        }

        #endregion

        #region CloseAction property

        public const string CloseActionPropertyName = "CloseAction";
        /// <summary>
        /// Holds whatever ActionView is assigned; nothing here runs it, so the view decides when it
        /// is invoked.
        /// </summary>
        ActionView _backingCloseAction;

        ///<summary>Accessor to associated <see cref="ActionView"/>.</summary>
        public ActionView CloseAction
        {
            get { return _backingCloseAction; }
            set
            {
                CheckForPropertyChange(CloseActionPropertyName, ref _backingCloseAction, value);
            }
        }

        #endregion
    }
}
