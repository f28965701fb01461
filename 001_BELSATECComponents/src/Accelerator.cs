/*
 * Describes one keyboard shortcut: a key plus whether Control, Shift and Alt must be held;
 * Accelerators turns these into a lookup table.
 */
using System.Windows.Input;

namespace BELSATEC.Components
{
    public class Accelerator
    {
        public Key Key
        {
            get;
            set;
        }

        public bool Control
        {
            get;
            set;
        }

        public bool Shift
        {
            get;
            set;
        }

        public bool Alt
        {
            get;
            set;
        }
    }
}
