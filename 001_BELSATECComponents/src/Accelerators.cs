/*
 * Keeps a set of keyboard shortcuts and answers in one array lookup whether a key with given
 * modifiers is one of them, once EndInit has built the table.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace BELSATEC.Components
{
    public class Accelerators : Collection<Accelerator>, ISupportInitialize
    {
        /// <summary>
        /// Rows are indexed by Key value and columns by a modifier bitmask, Shift 4, Control 2, Alt
        /// 1, the same bits ModifierKeys uses, so Ctrl+Shift is column 6.
        /// </summary>
        private bool[,] AcceleratorBindings = new bool[256, 16];

        public void BeginInit()
        {
            // Not used.
        }

        public void EndInit()
        {
            foreach (Accelerator accelerator in this)
            {
                // The table is filled only here, so accelerators added after EndInit are never
                // found by HasAccelerator.
                AcceleratorBindings[(int)accelerator.Key,
                    (accelerator.Shift ? 0x4 : 0x0) | (accelerator.Control ? 0x2 : 0x0) | (accelerator.Alt ? 0x1 : 0x0)] = true;
            }
        }

        public bool HasAccelerator(Key key, ModifierKeys modifiers)
        {
            // Substitute Cmd for Ctrl on Mac.
            if ((modifiers & ModifierKeys.Apple) == ModifierKeys.Apple)
            {
                // Clears the Apple bit and sets Control, so Cmd+S is looked up as Ctrl+S.
                modifiers ^= ModifierKeys.Apple;
                modifiers |= ModifierKeys.Control;
            }
            return AcceleratorBindings[(int)key, (int)modifiers];
        }
    }
}
