/*
 * Turns a Value call into a ValueChanged event that carries the value and the optional undo
 * action.
 */
using System;

namespace BELSATEC.ViewModels.ServerActions
{
    public class ValueProvider : IValueProvider
    {
        public void Value(string value, System.Action undoAction = null)
        {
            // Reading the event once means the handler that is checked is the one invoked; with no
            // subscribers nothing happens.
            EventHandler<ValueProviderArgs> handler = ValueChanged;
            if (handler != null)
                handler(this, new ValueProviderArgs(value, undoAction));
        }

        public event EventHandler<ValueProviderArgs> ValueChanged;
    }
}
