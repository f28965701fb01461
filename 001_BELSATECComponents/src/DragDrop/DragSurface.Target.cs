namespace BELSATEC.Components.DragDrop
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using BELSATEC.Core;

    /// <summary>
    /// How a drag finds its surface and, under the pointer, its target.
    /// </summary>
    public partial class DragSurface
    {
        /// <summary>
        /// Runs the drag on the nearest enabled surface around the source that takes its
        /// DragType; without one nothing happens.
        /// </summary>
        internal static void BeginDrag(DragSource dragSource, Point mouseDownPosition, MouseEventArgs firstMoveArgs)
        {
            var surface = dragSource.Element.GetAncestors()
                .SelectMany(a => Interaction.GetBehaviors(a).OfType<DragSurface>())
                .FirstOrDefault(s => s.IsEnabled && s.DragType == dragSource.DragType);

            if (surface != null)
                surface.Drag(dragSource, mouseDownPosition, firstMoveArgs);
        }

        /// <summary>
        /// The first target of this surface's DragType on the element under the pointer or on one
        /// of its ancestors, up to the surface's own element; null when there is none.
        /// </summary>
        DragTarget DragTarget(MouseEventArgs e)
        {
            var source = OriginalSource(e);
            if (source == null)
                return null;

            foreach (var element in source.GetAncestorsOrSelf())
            {
                var target = Interaction.GetBehaviors(element).OfType<DragTarget>().FirstOrDefault(Filter);
                if (target != null || element == AssociatedObject)
                    return target;
            }

            return null;
        }
    }
}
