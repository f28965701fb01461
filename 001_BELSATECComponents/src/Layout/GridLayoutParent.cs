namespace BELSATEC.Components.Layout
{
    using System.Windows;

    /// <summary>Declares how a parent instance should interoperate with
    /// (a first implementation was a derived Silverlight Canvas).</summary>
    public interface GridLayoutParent
    {
        /// <summary>
        /// Gets a value indicating whether the columns are
        /// frozen.
        /// </summary>
        /// <value><c>true</c> if [columns frozen]; otherwise, <c>false</c>.</value>
        bool AreColumnsFrozen { get; set; }

        /// <summary>
        /// Gets a value indicating whether the rows are frozen.
        /// </summary>
        /// <value><c>true</c> if [rows frozen]; otherwise, <c>false</c>.</value>
        bool AreRowsFrozen { get; set; }

        /// <summary>
        /// Invalidates the min size.
        /// </summary>
        /// <param name="child">The child.</param>
        void InvalidateMinSize(UIElement child);

        /// <summary>
        /// Registers a policy for inter-element layout (how/where children will be laid).
        /// </summary>
        /// <param name="child">The child.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="extent">The extent.</param>
        /// <remarks>
        /// <para>
        /// Inter-Element Policies govern how elements will be laid and attached (slotted).
        /// Designer determine the resize policies of child elements and parent division grid.
        /// </para>
        /// <para>
        /// Runtime grid resize access handled via ParentCanvas callbacks.
        /// Grid phase access, and minimum distribution phase setup.  Policy initialization
        /// from Xaml only, as with all coordinates.
        /// </para>
        /// </remarks>
        void RegisterElementSizePolicy(UIElement child, GridLayoutLength width, GridLayoutLength height, Size extent);

        /// <summary>
        /// Clears the process policy and removes it.
        /// </summary>
        /// <param name="child">The child.</param>
        void ClearElementPolicy(UIElement child);

        /// <summary>
        /// Deferreds the loading element.
        /// </summary>
        /// <param name="isDeferred">if set to <c>true</c> [is deferred].</param>
        void DeferredLoadingElement(bool isDeferred);

        /// <summary>
        /// Called when [deferred element loaded].
        /// </summary>
        void OnDeferredElementLoaded();
    }
}
