namespace BELSATEC.ViewModels
{
    /// <summary>
    /// Upload progress. Initialized is zero, so a new value starts there.
    /// </summary>
    public enum FileUploadState
    {
        /// <summary>
        /// Transfer has been initialized but not run.
        /// </summary>
        Initialized = 0, 
        
        /// <summary>
        /// Transfer is running.
        /// </summary>
        Running, 
        
        /// <summary>
        /// Transfer has been aborted.
        /// </summary>
        Aborted, 

        /// <summary>
        /// Transfer has been completed.
        /// </summary>
        Finished
    };
}
