namespace BELSATEC.ViewModels.ServerActions
{
    /// <summary>
    /// An attachable object that can be invoked.
    /// </summary>
    public interface ITrigger : IAttachable
    {
        /// <summary>
        /// Returns a bool to the caller; what true means is left to each implementation.
        /// </summary>
        bool Invoke();
    }
}
