namespace BELSATEC.Components
{
    using System.Linq;
    using System.Windows.Interactivity;
    using BELSATEC.Core;

    /// <summary>
    /// The bubbling of the view model's local actions through the tree.
    /// </summary>
    public partial class FocusService
    {
        /// <summary>
        /// Offers the action to the LocalActionTrigger triggers and LocalActionCommand behaviors of
        /// the control, then of each of its ancestors, until one of them marks it handled.
        /// </summary>
        private void BubbleLocalAction(ViewModels.LocalActionArgs args)
        {
            if (AssociatedObject == null)
                return;

            foreach (var element in AssociatedObject.GetAncestorsOrSelf())
            {
                foreach (var trigger in Interaction.GetTriggers(element).OfType<LocalActionTrigger>().ToList())
                    trigger.Invoke(args);
                foreach (var command in Interaction.GetBehaviors(element).OfType<LocalActionCommand>().ToList())
                    command.Invoke(args);
                if (args.Handled)
                    return;
            }
        }
    }
}
