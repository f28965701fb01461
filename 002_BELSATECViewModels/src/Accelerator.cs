/*
 * Describes one keyboard shortcut given as a text name such as "Ctrl-Shift-S". The modifier set is
 * inferred from substrings of the name, and the key comes from its last segment, looked up in
 * AcceleratorService.AcceleratorToKeys. Match compares a pressed key and modifier set against
 * both. Modifiers are cached on first read, so a later change to KeyName does not alter them.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace BELSATEC.ViewModels
{
    public class Accelerator
    {
        #region Properties

        private ModifierKeys? _backingModifierKeys;
        private ModifierKeys ModifierKeys
        {
            get
            {
                // These are case-sensitive substring tests. For example, "Ctrl-Shift-S" contains
                // "trl-" and "ft-", which gives Control|Shift.
                if (!_backingModifierKeys.HasValue)
                    _backingModifierKeys = ((KeyName.IndexOf("ft-") != -1 ? ModifierKeys.Shift   : ModifierKeys.None) |
                                            (KeyName.IndexOf("ol-") != -1 || KeyName.IndexOf("trl-") != -1 ? ModifierKeys.Control : ModifierKeys.None) |
                                            (KeyName.IndexOf("lt-") != -1 ? ModifierKeys.Alt     : ModifierKeys.None));
                return _backingModifierKeys.Value;
            }
        }

        private Key[] _backingKeys;
        private Key[] Keys
        {
            get
            {
                // An unknown key name leaves this null, so Match is always false; null is retried
                // on every read. A name ending in '-' is the minus key.
                if (_backingKeys == null)
                    AcceleratorService.AcceleratorToKeys.TryGetValue(KeyName.EndsWith("-") ? "-" : KeyName.Substring(KeyName.LastIndexOf('-') + 1).ToUpper(), out _backingKeys);
                return _backingKeys;
            }
        }

        public string KeyName { get; set; }
        public string ActionIDID { get; set; }
        public string ActionName { get; set; }
        public bool IsLocal { get; set; }
        #endregion

        public bool Match(Key key, ModifierKeys modifiers)
        {
            // Modifiers must be equal, not merely included: Ctrl+Shift+S does not match a name
            // "Ctrl-S".
            return (Keys != null) && (modifiers == ModifierKeys) && Keys.Any(k => k == key);
        }
    }
}
