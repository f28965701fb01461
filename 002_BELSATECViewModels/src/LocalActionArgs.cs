/*
 * Event data for a named action. Handlers set the flags and the optional callbacks, which are all
 * null by default, for the raising code to read.
 */
using System;

namespace BELSATEC.ViewModels
{
    public class LocalActionArgs : EventArgs   
    {
        private readonly string _actionName;

        public LocalActionArgs(string actionName)
        {
            _actionName = actionName;
            // ForwardToServer starts true, so a handler must clear it to keep an action local;
            // Handled starts false.
            ForwardToServer = true;
        }

        public string ActionName
        {
            get { return _actionName; }
        }

        public bool Handled { get; set; }
        public bool ForwardToServer { get; set; }
        public Action UndoAction { get; set; }
        public Action PreServerAction { get; set; }
        public Action PostServerAction { get; set; }
    }
}
