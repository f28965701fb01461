/*
 * Event data carrying one state string, fixed at construction, for a resolver's StateChanged
 * event.
 */
using System;
using System.Windows;

namespace BELSATEC.Components
{
    public class DecorationStylesStateResolverArgs : EventArgs
    {
        public DecorationStylesStateResolverArgs(string state)
        {
            State = state;
        }

        public string State { get; private set; }
    }
}
