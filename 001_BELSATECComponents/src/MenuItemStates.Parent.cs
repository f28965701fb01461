using System.Linq;
using System.Windows.Interactivity;
using BELSATEC.Core;

namespace BELSATEC.Components
{
    /// <summary>
    /// The link to the menu item holding this one: a sub-menu keeps its parent's content visible
    /// while it is used, and lets it go when it closes.
    /// </summary>
    public partial class MenuItemStates
    {
        /// <summary>
        /// The states of the nearest ancestor that has them (across popups); null for a top item.
        /// </summary>
        private MenuItemStates Parent
        {
            get
            {
                return AssociatedObject == null ? null : AssociatedObject.GetAncestors()
                    .SelectMany(a => Interaction.GetBehaviors(a).OfType<MenuItemStates>()).FirstOrDefault();
            }
        }

        private void KeepParentVisible()
        {
            var parent = Parent;
            if (parent != null)
                parent.Event = MenuItemEvent.DescendantEnter;
        }

        private void ReleaseParent()
        {
            var parent = Parent;
            if (parent != null)
                parent.Event = MenuItemEvent.DescendantLeave;
        }
    }
}
