/*
 * Holds the shortcuts declared as content of the service and turns a pressed key into an action.
 * Construction registers the instance with AcceleratorServiceLocator, so a locator must already
 * exist; Detach unregisters it. AcceleratorCommand receives key events, and HandleAccelerator
 * reads the current keyboard modifiers and picks the matching Accelerator. It then either runs a
 * local action through FocusService, optionally forwarding it to the server, or defers a server
 * call; the call goes through ActionProvider's Value delegate with the accelerator's ActionIDID.
 * The static table maps the upper-case names used in Accelerator.KeyName to Key values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using BELSATEC.Core;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Accelerators")]
    public class AcceleratorService : ViewModel
    {
        #region Constructors

        /// <summary>
        /// RegisterService throws InvalidOperationException if no AcceleratorServiceLocator has
        /// been constructed yet.
        /// </summary>
        public AcceleratorService()
        {
            AcceleratorServiceLocator.RegisterService(this);
            SetUpAcceleratorCommand();
        }

        /// <summary>
        /// Unregistering makes the locator fall back to the most recently registered remaining
        /// service, or to null.
        /// </summary>
        public override void Detach()
        {
            AcceleratorServiceLocator.UnregisterService(this);

            base.Detach();
        }

        #endregion

        #region Lazy Loading Managed Properties

        private ObservableCollection<Accelerator> _backingAccelerators;
        public ObservableCollection<Accelerator> Accelerators
        {
            get
            {
                // Created on first read; markup fills it through the ContentProperty, which needs
                // only the getter.
                return _backingAccelerators ?? (_backingAccelerators = new ObservableCollection<Accelerator>());
            }
        }

        private readonly ValueProvider _backingActionProvider = new ValueProvider();
        public ValueProvider ActionProvider
        {
            get
            {
                return _backingActionProvider;
            }
        }
        #endregion

        public ActionCommand<KeyEventArgs> AcceleratorCommand { get; private set; }
        private void SetUpAcceleratorCommand()
        {
            // The event is marked handled only when a matching accelerator was found and
            // processed.
            AcceleratorCommand = new ActionCommand<KeyEventArgs>(args =>
            {
                args.Handled = HandleAccelerator(args.Key);
            });
        }

        #region Methods

        /// <summary>
        /// Answers, without running anything, whether any accelerator matches the key with the
        /// current modifiers. It uses the same Apple-to-Control mapping as HandleAccelerator, so
        /// both agree.
        /// </summary>
        public bool WantHandleAccelerator(Key key)
        {
            var modifiers = Keyboard.Modifiers;
            // Apple is swapped for Control so shortcuts named with Ctrl also fire with the Apple
            // key; for example, Apple|Shift becomes Control|Shift.
            if ((modifiers & ModifierKeys.Apple) == ModifierKeys.Apple)
            {
                modifiers ^= ModifierKeys.Apple;
                modifiers |= ModifierKeys.Control;
            }

            return Accelerators.Any(a => a.Match(key, modifiers));
        }

        private bool HandleAccelerator(Key key)
        {
            // While the server action queue is undoing, no shortcut runs and the key stays
            // unhandled.
            if (ServerActionQueue.Current.IsUndoing) return false;

            var modifiers = Keyboard.Modifiers;
            if ((modifiers & ModifierKeys.Apple) == ModifierKeys.Apple)
            {
                modifiers ^= ModifierKeys.Apple;
                modifiers |= ModifierKeys.Control;
            }

            // LastOrDefault lets a later entry in Accelerators override an earlier one bound to
            // the same keys and modifiers.
            var accelerator = Accelerators.LastOrDefault(a => a.Match(key, modifiers));

            if (accelerator != null)
            {
                if (accelerator.IsLocal)
                {
                    // The local action may set ForwardToServer, UndoAction and the pre and post
                    // callbacks on args, which the deferred call below then reads.
                    var args = new LocalActionArgs(accelerator.ActionName);
                    FocusService.ExecuteLocalAction(args);
                    if (args.ForwardToServer)
                    {
                        // The pending count is raised now and lowered at the end of the deferred
                        // call. This covers the time until the action has been passed to
                        // ActionProvider.
                        ServerActionQueue.Current.AddPendingAction();

                        Server.Current.DeferAction(() =>
                        {
                            if (args.PreServerAction != null)
                                args.PreServerAction();

                            ActionProvider.Value(accelerator.ActionIDID, args.UndoAction);

                            if (args.PostServerAction != null)
                                args.PostServerAction();

                            ServerActionQueue.Current.RemovePendingAction();
                        }, 2);
                    }
                }
                else
                {
                    // Non-local shortcuts flip focus first, then send the action with no undo
                    // action.
                    FocusService.FlipFocus();
                    Server.Current.DeferAction(() => ActionProvider.Value(accelerator.ActionIDID, null), 1);
                }
                // Returns true for any match, even when a local action chose not to forward, so
                // the key event is consumed.
                return true;
            }

            return false;
        }
        #endregion

        #region Static Setup
        // Mapping between human typable strings and Key instances
        //
        public readonly static Dictionary<string, Key[]> AcceleratorToKeys;

        /// <summary>
        /// Keys are upper case because Accelerator upper-cases the last name segment before lookup.
        /// Dictionary.Add throws on a duplicate name, which would fail type initialization.
        /// </summary>
        static AcceleratorService()
        {
            AcceleratorToKeys = new Dictionary<string, Key[]>();
            AcceleratorToKeys.Add("RETURN", new Key[] { Key.Enter });
            AcceleratorToKeys.Add("ENTER", new Key[] { Key.Enter });
            AcceleratorToKeys.Add("SPACE", new Key[] { Key.Space });
            AcceleratorToKeys.Add("ESCAPE", new Key[] { Key.Escape });
            AcceleratorToKeys.Add("TAB", new Key[] { Key.Tab });
            AcceleratorToKeys.Add("BACKSPACE", new Key[] { Key.Back });
            AcceleratorToKeys.Add("UP", new Key[] { Key.Up });
            AcceleratorToKeys.Add("DOWN", new Key[] { Key.Down });
            AcceleratorToKeys.Add("LEFT", new Key[] { Key.Left });
            AcceleratorToKeys.Add("RIGHT", new Key[] { Key.Right });
            AcceleratorToKeys.Add("INSERT", new Key[] { Key.Insert });
            AcceleratorToKeys.Add("DELETE", new Key[] { Key.Delete });
            AcceleratorToKeys.Add("HOME", new Key[] { Key.Home });
            AcceleratorToKeys.Add("END", new Key[] { Key.End });
            AcceleratorToKeys.Add("NEXT", new Key[] { Key.PageDown });
            AcceleratorToKeys.Add("PRIOR", new Key[] { Key.PageUp });
            AcceleratorToKeys.Add("F1", new Key[] { Key.F1 });
            AcceleratorToKeys.Add("F2", new Key[] { Key.F2 });
            AcceleratorToKeys.Add("F3", new Key[] { Key.F3 });
            AcceleratorToKeys.Add("F4", new Key[] { Key.F4 });
            AcceleratorToKeys.Add("F5", new Key[] { Key.F5 });
            AcceleratorToKeys.Add("F6", new Key[] { Key.F6 });
            AcceleratorToKeys.Add("F7", new Key[] { Key.F7 });
            AcceleratorToKeys.Add("F8", new Key[] { Key.F8 });
            AcceleratorToKeys.Add("F9", new Key[] { Key.F9 });
            AcceleratorToKeys.Add("F10", new Key[] { Key.F10 });
            AcceleratorToKeys.Add("F11", new Key[] { Key.F11 });
            AcceleratorToKeys.Add("F12", new Key[] { Key.F12 });
            AcceleratorToKeys.Add("A", new Key[] { Key.A });
            AcceleratorToKeys.Add("B", new Key[] { Key.B });
            AcceleratorToKeys.Add("C", new Key[] { Key.C });
            AcceleratorToKeys.Add("D", new Key[] { Key.D });
            AcceleratorToKeys.Add("E", new Key[] { Key.E });
            AcceleratorToKeys.Add("F", new Key[] { Key.F });
            AcceleratorToKeys.Add("G", new Key[] { Key.G });
            AcceleratorToKeys.Add("H", new Key[] { Key.H });
            AcceleratorToKeys.Add("I", new Key[] { Key.I });
            AcceleratorToKeys.Add("J", new Key[] { Key.J });
            AcceleratorToKeys.Add("K", new Key[] { Key.K });
            AcceleratorToKeys.Add("L", new Key[] { Key.L });
            AcceleratorToKeys.Add("M", new Key[] { Key.M });
            AcceleratorToKeys.Add("N", new Key[] { Key.N });
            AcceleratorToKeys.Add("O", new Key[] { Key.O });
            AcceleratorToKeys.Add("P", new Key[] { Key.P });
            AcceleratorToKeys.Add("Q", new Key[] { Key.Q });
            AcceleratorToKeys.Add("R", new Key[] { Key.R });
            AcceleratorToKeys.Add("S", new Key[] { Key.S });
            AcceleratorToKeys.Add("T", new Key[] { Key.T });
            AcceleratorToKeys.Add("U", new Key[] { Key.U });
            AcceleratorToKeys.Add("V", new Key[] { Key.V });
            AcceleratorToKeys.Add("W", new Key[] { Key.W });
            AcceleratorToKeys.Add("X", new Key[] { Key.X });
            AcceleratorToKeys.Add("Y", new Key[] { Key.Y });
            AcceleratorToKeys.Add("Z", new Key[] { Key.Z });
            // Digits map to both the top-row and numeric-keypad keys, so either press matches a
            // name such as "Ctrl-1".
            AcceleratorToKeys.Add("0", new Key[] { Key.D0, Key.NumPad0 });
            AcceleratorToKeys.Add("1", new Key[] { Key.D1, Key.NumPad1 });
            AcceleratorToKeys.Add("2", new Key[] { Key.D2, Key.NumPad2 });
            AcceleratorToKeys.Add("3", new Key[] { Key.D3, Key.NumPad3 });
            AcceleratorToKeys.Add("4", new Key[] { Key.D4, Key.NumPad4 });
            AcceleratorToKeys.Add("5", new Key[] { Key.D5, Key.NumPad5 });
            AcceleratorToKeys.Add("6", new Key[] { Key.D6, Key.NumPad6 });
            AcceleratorToKeys.Add("7", new Key[] { Key.D7, Key.NumPad7 });
            AcceleratorToKeys.Add("8", new Key[] { Key.D8, Key.NumPad8 });
            AcceleratorToKeys.Add("9", new Key[] { Key.D9, Key.NumPad9 });
            AcceleratorToKeys.Add("*", new Key[] { Key.Multiply });
            AcceleratorToKeys.Add("+", new Key[] { Key.Add });
            // Reached by names ending in "-", such as "Ctrl--", which Accelerator maps to this
            // entry.
            AcceleratorToKeys.Add("-", new Key[] { Key.Subtract });
            AcceleratorToKeys.Add("/", new Key[] { Key.Divide });
        }
        #endregion
    }
}
