namespace BELSATEC.Components.DownloadWindow
{
    /// <summary>
    /// Download state.
    /// </summary>
    public enum DownloadState
    {
        /// <summary>
        /// User is selecting a link.
        /// </summary>
        User,

        /// <summary>
        /// User had selected a link, and the link is about to
        /// be clicked between 0 and n seconds.
        /// </summary>
        Download,

        /// <summary>
        /// System is waiting for the download window to be closed.
        /// </summary>
        End,
    }
}
