/*
 * Event data for FocusSource.GotServerFocus, carrying the initialCall flag given to
 * DispatchServerFocus.
 */
using System;

namespace BELSATEC.ViewModels
{
    public class GotServerFocusArgs : EventArgs
    {
        public GotServerFocusArgs (Boolean initialCall)
        {
            InitialCall = initialCall;
        }

        public Boolean InitialCall { get; private set; }
    }
}
