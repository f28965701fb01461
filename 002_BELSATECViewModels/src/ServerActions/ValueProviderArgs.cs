/*
 * Event data for an IValueProvider's ValueChanged: the new value as a string and an optional undo
 * callback, both fixed at construction. ComputedValue copies both into the ServerActionOrder it
 * sends.
 */
using System;

namespace BELSATEC.ViewModels.ServerActions
{
    public class ValueProviderArgs: EventArgs
    {
        string _value;
        System.Action _undoAction;

        public ValueProviderArgs(string value, System.Action undoAction = null)
        {
            _value = value;
            _undoAction = undoAction;
        }

        public string Value
        {
            get { return _value; }
        }

        public System.Action UndoAction
        {
            get { return _undoAction; }
        }
    }
}
