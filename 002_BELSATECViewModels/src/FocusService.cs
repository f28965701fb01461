/*
 * Tracks which focus source holds server focus and moves that focus between sources. Sources
 * register through the static methods when their TabIndex leaves zero, and the service keeps them
 * in a list that it sorts lazily by TabIndex, then SubTabIndex. The "nextfield" and "prevfield"
 * local actions pick a neighbour in that order and give it focus at once. They then leave a
 * post-server action that checks the new ServerID through CheckFocusValueProvider, with a callback
 * that gives focus back to the old owner. Static members reach the single current instance through
 * FocusServiceLocator; the constructor registers it there and Detach unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;
using System.ComponentModel;
using System.Windows.Controls;

namespace BELSATEC.ViewModels
{
    public class FocusService : ViewModel
    {
        public const string InputWrapPropertyName = "InputWrap";

        /// <summary>
        /// Receives the new owner's ServerID when the user moves focus.
        /// </summary>
        private ValueProvider _backingFocusValueProvider = new ValueProvider();
        /// <summary>
        /// Used by field navigation to check the ServerID of the source that focus moved to.
        /// </summary>
        private ValueProvider _backingCheckFocusValueProvider = new ValueProvider();
        /// <summary>
        /// Registered sources; reordered only by EnsureSourcesSorted and only while
        /// _sourcesSortDirty is set.
        /// </summary>
        private List<FocusSource> _sources = new List<FocusSource>();
        private bool _backingInputWrap = false;
        /// <summary>
        /// Set on registration and on tab index changes. Removal leaves it alone because removing
        /// keeps the remaining order.
        /// </summary>
        private bool _sourcesSortDirty = false;

        public FocusService ()
        {
            // Sources that try to register while no service is current are not added, since
            // RegisterFocusSource skips a null service.
            FocusServiceLocator.RegisterCurrentService(this);
            SetUpFlipCommand();
        }

        public override void Detach ()
        {
            FocusServiceLocator.UnregisterCurrentService(this);
            base.Detach();
        }

        public event EventHandler FocusFlipped;

        /// <summary>
        /// Raises FocusFlipped on the current service; does nothing when there is no service or no
        /// handler.
        /// </summary>
        public static void FlipFocus ()
        {
            FocusService focusService = FocusServiceLocator.Current.Service;
            if (focusService != null)
            {
                if (focusService.FocusFlipped != null)
                {
                    focusService.FocusFlipped(focusService, EventArgs.Empty);
                }
            }
        }

        public ICommand FlipCommand { get; private set; }
        private void SetUpFlipCommand ()
        {
            FlipCommand = new ActionCommand(delegate()
                {
                    FlipFocus();
                });
        }

        [DefaultValue(false)]
        public bool InputWrap
        {
            get { return _backingInputWrap; }
            set { CheckForPropertyChange(InputWrapPropertyName, ref _backingInputWrap, value); }
        }

        public ValueProvider FocusValueProvider
        {
            get { return _backingFocusValueProvider; }
        }

        public ValueProvider CheckFocusValueProvider
        {
            get { return _backingCheckFocusValueProvider; }
        }

        /// <summary>
        /// Called by FocusSource after its HasServerFocus changes. A gain makes the source the
        /// owner and clears the previous owner. A loss only matters when the source was the owner.
        /// </summary>
        public static void MoveFocus (FocusSource focusSource, Boolean isFocusChangedByUser)
        {
            if (focusSource.HasServerFocus)
            {
                FocusSource focusSourceOld = FocusOwner;
                // Set before clearing the old source, so the re-entrant MoveFocus call from its
                // setter finds it no longer owns focus and changes nothing.
                FocusOwner = focusSource;

                if (focusSourceOld != null)
                {
                    // Only programmatic moves raise FocusFlipped here; user moves do not.
                    if (!isFocusChangedByUser) FlipFocus();
                    focusSourceOld.HasServerFocus = false;
                }

                // User moves report the new ServerID. The callback gives focus back to the
                // previous owner; it is null when there was none.
                if (isFocusChangedByUser && !String.IsNullOrEmpty(FocusOwner.ServerID))
                {
                    FocusServiceLocator.Current.Service.FocusValueProvider.Value(FocusOwner.ServerID,
                        focusSourceOld != null ? delegate () { focusSourceOld.HasServerFocus = true; } : (System.Action)null);
                }
            }
            else if (FocusOwner == focusSource)
            {
                // The owner losing focus leaves no owner at all, and FocusFlipped is raised.
                FocusOwner = null;
                FlipFocus();
            }
        }

        /// <summary>
        /// Static, so it is shared by every service instance.
        /// </summary>
        public static FocusSource FocusOwner { get; private set; }

        public static void RegisterFocusSource (FocusSource source)
        {
            FocusService focusService = FocusServiceLocator.Current.Service;
            if (focusService != null)
            {
                focusService._sources.Add(source);
                focusService._sourcesSortDirty = true;
            }
        }

        public static void UnregisterFocusSource (FocusSource source)
        {
            FocusService focusService = FocusServiceLocator.Current.Service;
            if (focusService != null)
            {
                focusService._sources.Remove(source);
            }
        }

        /// <summary>
        /// Marks the list for re-sorting on the next navigation.
        /// </summary>
        public static void InvalidateFocusSource (FocusSource focusSource)
        {
            FocusService focusService = FocusServiceLocator.Current.Service;
            focusService._sourcesSortDirty = true;
        }

        private void EnsureSourcesSorted ()
        {
            if (_sourcesSortDirty)
            {
                // OrderBy is stable, so equal keys keep their registration order; for example
                // (2,0),(1,1),(1,0) sorts to (1,0),(1,1),(2,0).
                _sources = FocusServiceLocator.Current.Service._sources
                    .OrderBy(x => x.TabIndex).ThenBy(y => y.SubTabIndex).ToList();
                _sourcesSortDirty = false;
            }
        }

        public static void ExecuteLocalAction (LocalActionArgs args)
        {
            FocusService focusService = FocusServiceLocator.Current.Service;
            switch (args.ActionName)
            {
                case "nextfield":
                    FocusServiceLocator.Current.Service.EnsureSourcesSorted();

                    FocusSource focusOwner = FocusOwner;
                    if (focusOwner != null)
                    {
                        // A StayInField owner yields -1, so focus does not move; an unregistered
                        // owner also yields -1 from IndexOf.
                        int focusOwnerIndex = focusOwner.StayInField ?
                            -1 : focusService._sources.IndexOf(focusOwner);
                        // Example with 3 sources: an owner at index 1 goes to 2. An owner at index
                        // 2 reaches Count, so it goes to 0 with InputWrap and otherwise stays.
                        int nextFocusOwnerIndex = focusOwnerIndex > -1 ?
                            focusOwnerIndex + 1 == focusService._sources.Count ?
                                focusService.InputWrap ? 0 : -1 : focusOwnerIndex + 1 : -1;

                        if (nextFocusOwnerIndex != -1)
                        {
                            FocusSource nextFocusOwner = focusService._sources[nextFocusOwnerIndex];
                            // Focus only moves to a source with a ServerID, and only when both
                            // sources have SubTabIndex 0 or share a TabIndex. For example, moving
                            // from (3,1) to (4,0) is refused.
                            if (!String.IsNullOrEmpty(nextFocusOwner.ServerID) &&
                                (focusOwner.SubTabIndex == 0 && nextFocusOwner.SubTabIndex == 0 ||
                                focusOwner.TabIndex == nextFocusOwner.TabIndex))
                            {
                                // This setter runs MoveFocus without the user flag, so the old
                                // owner is cleared and FocusFlipped is raised immediately.
                                nextFocusOwner.HasServerFocus = true;
                                // The server check is deferred to whoever runs PostServerAction
                                // rather than being done here.
                                args.PostServerAction = delegate ()
                                {
                                    focusService.CheckFocusValueProvider.Value(nextFocusOwner.ServerID,
                                        delegate () { focusOwner.HasServerFocus = true;} );
                                };
                            }
                        }
                    }

                    break;
                case "prevfield":
                    focusService.EnsureSourcesSorted();

                    focusOwner = FocusOwner;
                    if (focusOwner != null)
                    {
                        int focusOwnerIndex = focusOwner.StayInField ?
                            -1 : focusService._sources.IndexOf(focusOwner);
                        // Mirror of "nextfield": an owner at index 0 goes to Count - 1 with
                        // InputWrap, and otherwise stays.
                        int nextFocusOwnerIndex = focusOwnerIndex > -1 ?
                            focusOwnerIndex == 0 ?
                                focusService.InputWrap ? focusService._sources.Count - 1 : -1 : focusOwnerIndex - 1 : -1;

                        if (nextFocusOwnerIndex != -1)
                        {
                            FocusSource nextFocusOwner = focusService._sources[nextFocusOwnerIndex];
                            if (!String.IsNullOrEmpty(nextFocusOwner.ServerID) &&
                                (focusOwner.SubTabIndex == 0 && nextFocusOwner.SubTabIndex == 0 ||
                                focusOwner.TabIndex == nextFocusOwner.TabIndex))
                            {
                                nextFocusOwner.HasServerFocus = true;
                                args.PostServerAction = delegate ()
                                {
                                    focusService.CheckFocusValueProvider.Value(nextFocusOwner.ServerID,
                                        delegate () { focusOwner.HasServerFocus = true; } );
                                };
                            }
                        }
                    }

                    break;
                default:
                    // Any other action name is handed to LocalAction subscribers unchanged.
                    focusService.TriggerLocalAction(args);

                    break;
            }
        }

        public event EventHandler<LocalActionArgs> LocalAction;

        private void TriggerLocalAction(LocalActionArgs args)
        {
            if (LocalAction != null)
            {
                // The sender is the current service, not necessarily this instance.
                LocalAction(FocusServiceLocator.Current.Service, args);
            }
        }
    }
}
