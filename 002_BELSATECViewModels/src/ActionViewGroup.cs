/*
 * A menu-like group of action items that is itself an item, so groups can nest. NavigationCommand
 * handles two kinds of input. Arrow, Home and End keys move server focus between the items'
 * FocusSource objects. Typed text either clicks the only enabled item whose header starts with it
 * or cycles focus among several such items. EnsureAllContentClosed hides an open child group.
 * Items is created once in the constructor and has a private setter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Items")]
    public class ActionViewGroup : ActionViewItem
    {
        public const string ItemsPropertyName = "Items";
        public const string IsVisiblePropertyName = "IsVisible";
        public const string OrientationPropertyName = "Orientation";

        #region Constructursn

        public ActionViewGroup()
        {
            // Marks this item as a group, so code that inspects ItemType can tell it from a plain
            // action.
            ItemType = ActionViewItemType.Group;
            Items = new ActionViewItems(this);
            SetUpNavigationCommand();
        }

        #endregion

        #region DP Properties

        private ObservableCollection<ActionViewItem> _backingItems;
        public ObservableCollection<ActionViewItem> Items
        {
            get
            {
                return _backingItems;
            }
            private set
            {
                CheckForPropertyChange(ItemsPropertyName, ref _backingItems, value);
            }
        }

        private bool _backingIsVisible;
        [DefaultValue(false)]
        public bool IsVisible
        {
            get
            {
                return _backingIsVisible;
            }
            set
            {
                CheckForPropertyChange(IsVisiblePropertyName, ref _backingIsVisible, value);
            }
        }

        private Orientation _backingOrientation;
        [DefaultValue(Orientation.Vertical)]
        public Orientation Orientation
        {
            get
            {
                return _backingOrientation;
            }
            set
            {
                CheckForPropertyChange(OrientationPropertyName, ref _backingOrientation, value);
            }
        }

        #endregion

        #region Commands

        public ICommand NavigationCommand { get; private set; }
        private void SetUpNavigationCommand()
        {
            NavigationCommand = new ActionCommand<EventArgs>(args =>
                                {
                                    // Handle 'key navigation' support
                                    var targetKeyEventArgs = args as KeyEventArgs;
                                    if (targetKeyEventArgs != null)
                                    {
                                        var items = Items.ToList();
                                        // The current item is the first whose FocusSource has
                                        // server focus; the index is -1 when none does.
                                        var currentItem = Items.FirstOrDefault(i => (i.FocusSource != null) && i.FocusSource.HasServerFocus);
                                        var currentIndex = (currentItem != null) ? items.IndexOf(currentItem) : -1;

                                        // Home, End and the arrow keys are reported handled even
                                        // when focus does not move.
                                        var handled = true;
                                        switch (targetKeyEventArgs.Key)
                                        {
                                            case Key.Home:
                                                // Here -1 means no move, so Home on the first item
                                                // or on an empty list does nothing.
                                                currentIndex = (currentIndex != 0 && Items.Count > 0) ? 0 : -1;
                                                break;

                                            case Key.Left:
                                            case Key.Up:
                                                // Left and Up stop at the first item and do nothing
                                                // when no item has focus.
                                                currentIndex = (currentIndex > 0) ? (currentIndex - 1) : -1;
                                                break;

                                            case Key.Right:
                                            case Key.Down:
                                                // With no focused item, -1 + 1 gives 0, so Right or
                                                // Down focuses the first item. At the last item
                                                // nothing moves; for example, index 2 of 3 items
                                                // gives -1.
                                                currentIndex = (currentIndex < (Items.Count - 1)) ? (currentIndex + 1) : -1;
                                                break;

                                            case Key.End:
                                                // End jumps to the last item unless it already has
                                                // focus; for an empty list Count - 1 is -1, so
                                                // nothing moves.
                                                currentIndex = (currentIndex != (Items.Count - 1)) ? (Items.Count - 1) : -1;
                                                break;

                                            default:
                                                handled = false;
                                                break;
                                        }
                                        // A target without a FocusSource is skipped; no other item
                                        // is searched for.
                                        if ((currentIndex != -1) && (Items[currentIndex].FocusSource != null))
                                            Items[currentIndex].FocusSource.HasServerFocus = true;
                                        targetKeyEventArgs.Handled = handled;
                                        return;
                                    }

                                    // Find all the enabled options
                                    var targetText = args as TextCompositionEventArgs;
                                    if (targetText != null)
                                    {
                                        // Candidates are enabled items with non-empty header text
                                        // that starts with the typed text, ignoring case. The
                                        // deferred query is re-evaluated on each Count, First and
                                        // SkipWhile call.
                                        var matches = Items.Where(i => i.IsEnabled && i.Header != null &&
                                                                        !String.IsNullOrEmpty(i.Header.Text) &&
                                                                            i.Header.Text.StartsWith(targetText.Text, StringComparison.OrdinalIgnoreCase));
                                        if (matches.Count() == 1)
                                        {
                                            // A single match is clicked only if its command can
                                            // execute; otherwise the text stays unhandled.
                                            if ((matches.First().Header.ClickCommand != null) && matches.First().Header.ClickCommand.CanExecute(null))
                                            {
                                                matches.First().Header.ClickCommand.Execute(null);
                                                targetText.Handled = true;
                                                return;
                                            }
                                        }
                                        else if (matches.Count() > 1)
                                        {
                                            // The sequence starts at the focused match, so element
                                            // 1 is the next match after it. When no match has
                                            // focus or the focused one is last, selection wraps to
                                            // the first match. For example, with matches Save,
                                            // Select and Send, focus on Select gives Send and
                                            // focus on Send gives Save.
                                            var afterFocusedElements = matches.SkipWhile(m => (m.FocusSource == null) || !m.FocusSource.HasServerFocus);
                                            var selectElement = (afterFocusedElements.Count() == 0 || afterFocusedElements.Count() == 1) ? matches.First() : afterFocusedElements.ElementAt(1);
                                            if (selectElement.FocusSource != null)
                                            {
                                                selectElement.FocusSource.HasServerFocus = true;
                                                targetText.Handled = true;
                                            }
                                        }
                                    }
                                });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hides only the first visible child group; nested groups and any other visible child
        /// groups are left as they are.
        /// </summary>
        public void EnsureAllContentClosed()
        {
            var groupInView = Items.OfType<ActionViewGroup>().FirstOrDefault(i => i.IsVisible);
            if (groupInView != null)
                groupInView.IsVisible = false;
        }

        #endregion
    }
}
