namespace BELSATEC.Components.DragDrop
{
    /// <summary>
    /// Enumerates the different drag drop effects that may be associated with dragging (not really supported).
    /// </summary>
    public enum DragEffects
    {
        /// <summary>
        /// None allowed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Disallow drop operation. 
        /// </summary>
        /// <remarks>This cannot accompany other effects.</remarks>
        NotAllowed,

        /// <summary>
        /// Copy.
        /// </summary>
        Copy,

        /// <summary>
        /// Move.
        /// </summary>
        Move,

        /// <summary>
        /// Allow a link to be created.
        /// </summary>
        Link,

        /// <summary>
        /// Scrolling.
        /// </summary>
        Scroll
    }

    /// <summary>Handles the DragDrop Operation.</summary>
    /// <remarks>This class is the base class for starting a drag. Since none of the
    /// drag-drop platforms seem to support the Start messages in a consistent fashion,
    /// a DragHandler must be provided.</remarks>
    public interface DragHandler
    {
        /// <summary>Starts the drag.</summary>
        /// <param name="dragSource">The drag source.</param>
        void Start(DragSource dragSource);

        /// <summary>Ends the drag.</summary>
        void Finished();

        /// <summary>Notify the target that the data is being dragged.</summary>
        /// <param name="dragTarget">The target being dragged.</param>
        /// <remarks>This is often the first notification, though there is sometimes
        /// another operation (i.e. initialization) use to setup the drag.  In IE
        /// drag is both mousedown and mousemove event notifiers.</remarks>
        void Enter(DragTarget dragTarget);

		/// <summary>Updates the drag.</summary>
		/// <param name="args">The args.</param>
		/// <param name="isTimed">The is timed.</param>
		void Over(DragEventArgs args, bool isTimed = false);

        /// <summary>Drops this instance.</summary>
        void Drop();
    }
}
