/*
 * Represents one focusable entry that takes part in FocusService's tab order and tracks whether it
 * holds server focus. Moving TabIndex away from zero registers it with the service, setting it
 * back to zero unregisters it, and other tab index changes only mark the order for re-sorting.
 * Each change of HasServerFocus is passed to FocusService.MoveFocus. The GotFocus and CatchFocus
 * commands set a user flag around their change, so the service reports it to its value provider.
 * Gained focus is announced through a deferred dispatch that fires only if focus is still held by
 * then.
 */
using System;
using System.Windows;
using nRoute.Components;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using BELSATEC.Core;

namespace BELSATEC.ViewModels
{
    public class FocusSource : ViewModel
    {
        public const string HasServerFocusPropertyName = "HasServerFocus";
        public const string ServerIDPropertyName = "ServerID";
        public const string TabIndexPropertyName = "TabIndex";
        public const string SubTabIndexPropertyName = "SubTabIndex";
        public const string StayInFieldPropertyName = "StayInField";

        /// <summary>
        /// True only inside the GotFocus and CatchFocus command bodies; it tells MoveFocus that the
        /// change came from the user.
        /// </summary>
        private Boolean _isFocusChangedByUser = false;

        private Boolean _backingHasServerFocus;
        private String _backingServerID;
        private Int32 _backingTabIndex;
        private Int32 _backingSubTabIndex;
        private Boolean _backingStayInField;

        public FocusSource ()
        {
            SetUpCatchFocusCommand();
            SetUpGotFocusCommand();
        }

        public override void Detach ()
        {
            // Resetting TabIndex unregisters a registered source, and clearing focus releases
            // ownership in the service.
            TabIndex = 0;
            HasServerFocus = false;
            base.Detach();
        }

        [DefaultValue(false)]
        public Boolean HasServerFocus
        {
            get { return _backingHasServerFocus; }
            set
            {
                if (CheckForPropertyChange(HasServerFocusPropertyName, ref _backingHasServerFocus, value))
                {
                    // Runs only when the value actually changed.
                    FocusService.MoveFocus(this, _isFocusChangedByUser);
                    // A programmatic gain dispatches here; a user gain through GotFocus does not
                    // dispatch at all.
                    if (value && !_isFocusChangedByUser)
                        DispatchServerFocus(true);
                }
            }
        }

        public void DispatchServerFocus (Boolean initialCall)
        {
            // Handlers run later and are skipped if focus has been lost in the meantime.
            // FocusChanged is static, so it fires for any source.
            Server.Current.DeferAction(delegate()
            {
                if (HasServerFocus)
                {
                    if (GotServerFocus != null)
                        GotServerFocus(this, new GotServerFocusArgs(initialCall));

                    if (FocusChanged != null)
                        FocusChanged(this, EventArgs.Empty);
                }
            }, 1);
        }

        public event EventHandler<GotServerFocusArgs> GotServerFocus;
        public static event EventHandler FocusChanged;
        public ICommand GotFocus { get; private set; }
        private void SetUpGotFocusCommand ()
        {
            GotFocus = new ActionCommand(delegate()
            {
                _isFocusChangedByUser = true;
                // If focus is already held, the setter sees no change and nothing happens.
                HasServerFocus = true;
                _isFocusChangedByUser = false;
            });
        }

        public ICommand CatchFocus { get; private set; }
        private void SetUpCatchFocusCommand ()
        {
            CatchFocus = new ActionCommand(delegate()
            {
                // Unlike GotFocus, this command dispatches even for a user change, and it does
                // nothing if focus is already held.
                if (!HasServerFocus)
                {
                    _isFocusChangedByUser = true;
                    HasServerFocus = true;
                    DispatchServerFocus(true);
                    _isFocusChangedByUser = false;
                }
            });
        }

        public String ServerID
        {
            get { return _backingServerID; }
            set { CheckForPropertyChange(ServerIDPropertyName, ref _backingServerID, value); }
        }

        [DefaultValue(0)]
        public Int32 TabIndex
        {
            get { return _backingTabIndex; }
            set
            {
                Int32 oldIndex = _backingTabIndex;
                if (CheckForPropertyChange(TabIndexPropertyName, ref _backingTabIndex, value))
                {
                    // Examples: 0 to 5 registers, 5 to 0 unregisters, and 5 to 7 only marks the
                    // list for re-sorting.
                    if (oldIndex == 0)
                    {
                        FocusService.RegisterFocusSource(this);
                    }
                    else if (value == 0)
                    {
                        FocusService.UnregisterFocusSource(this);
                    }
                    else
                    {
                        FocusService.InvalidateFocusSource(this);
                    }
                }
            }
        }

        [DefaultValue(0)]
        public Int32 SubTabIndex
        {
            get { return _backingSubTabIndex; }
            set
            {
                if (CheckForPropertyChange(SubTabIndexPropertyName, ref _backingSubTabIndex, value))
                {
                    // A SubTabIndex change only affects ordering; it never registers the source.
                    FocusService.InvalidateFocusSource(this);
                }
            }
        }

        [DefaultValue(false)]
        public Boolean StayInField
        {
            get { return _backingStayInField; }
            set { CheckForPropertyChange(StayInFieldPropertyName, ref _backingStayInField, value); }
        }
    }
}
