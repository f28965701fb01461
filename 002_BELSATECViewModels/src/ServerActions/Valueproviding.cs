using System;
using System.Reactive;

namespace BELSATEC.ViewModels.ServerActions
{
    /// <summary>
    /// Values for ValueTriggerMode enumerated type are as follows:
    /// <br/>'Deferred': Value never generates server action, but server state will update when sent in response to other actions.
    /// <br/>'Once': Value generates server action on first change, but no subsequent actions until server state is refresheded.
    /// <br/>'Always': Value generates a server action for every change to the value.
    /// </summary>
    /// <since>2.50.25.0</since>
    public enum ValueTriggerMode
    {
        /// <summary>
        /// Default value, since it is the first member.
        /// </summary>
        Deferred,
        Once,
        Always
    }


    /// <summary>
    /// Interface for providing a watched value.
    /// </summary>
    public interface IValueProvider
    {
        event EventHandler<ValueProviderArgs> ValueChanged;
    }

    /// <summary>
    /// Number of server actions still outstanding for this object. It is settable, so callers
    /// adjust the count themselves.
    /// </summary>
    public interface IServerPending
    {
        int ServerPendingActions
        {
            get;
            set;
        }
    }
}
