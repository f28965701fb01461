/*
 * Holds one input field's value, its focus origin, the widget view model that shows it and an
 * error message from the server. It reports that message through INotifyDataErrorInfo so bound
 * controls can display it. Every property setter goes through CheckForPropertyChange from the base
 * model. A changed ErrorMessage also raises ErrorsChanged, and HasErrors and GetErrors are both
 * derived from whether that message is empty.
 */
using System;
using System.ComponentModel;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    /// <summary>
    /// In XAML, child content given inside an ActiveField element is assigned to Widget.
    /// </summary>
    [ContentProperty("Widget")]
    public class ActiveField : DecoratedModel, INotifyDataErrorInfo
    {
        #region Properties

        #region Value property

        public const string ValuePropertyName = "Value";
        object _backingValue;

        ///<summary>The value holded by the field.</summary>
        public object Value
        {
            get { return _backingValue; }
            set
            {
                CheckForPropertyChange(ValuePropertyName, ref _backingValue, value);
            }
        }

        #endregion

        #region FocusSource property

        public const string FocusSourcePropertyName = "FocusSource";
        FocusSource _backingFocusSource;

        ///<summary>Origin of the field focusing (used by fast-seek).</summary>
        public FocusSource FocusSource
        {
            get { return _backingFocusSource; }
            set
            {
                CheckForPropertyChange(FocusSourcePropertyName, ref _backingFocusSource, value);
            }
        }

        #endregion

        #region ErrorMessage property

        public const string ErrorMessagePropertyName = "ErrorMessage";
        string _backingErrorMessage;

        ///<summary>Error message returned from server.</summary>
        public string ErrorMessage
        {
            get { return _backingErrorMessage; }
            set
            {
                // ErrorsChanged fires only when CheckForPropertyChange returns true, so setting
                // the same message again raises nothing.
                if(CheckForPropertyChange(ErrorMessagePropertyName, ref _backingErrorMessage, value))
                {
                    RaiseErrorChanged();
                }
            }
        }

        #endregion

        #region Widget property

        public const string WidgetPropertyName = "Widget";
        ViewModel _backingWidget;

        public ViewModel Widget
        {
            get { return _backingWidget; }
            set
            {
                CheckForPropertyChange(WidgetPropertyName, ref _backingWidget, value);
            }
        }

        #endregion

        #endregion

        #region INotifyDataErrorInfo

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // The propertyName argument is ignored: every property reports the same single
            // message, and the result is null rather than an empty sequence when there is no
            // error.
            return HasErrors ? (new string[] { ErrorMessage }) : null;
        }

        public bool HasErrors
        {
            // A null message and an empty message both mean no error.
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        void RaiseErrorChanged()
        {
            if (ErrorsChanged != null)
            {
                // The event names ErrorMessage as the property whose errors changed, whichever
                // property a binding asked about.
                ErrorsChanged(this, new DataErrorsChangedEventArgs(ErrorMessagePropertyName));
            }
        }

        #endregion
    }
}
