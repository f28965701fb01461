/*
 * Abstract view model base that adds one change-notifying flag, LocalAccelerators, for allowing
 * local action accelerators.
 */
using System.ComponentModel;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public abstract class EditBased : ViewModel
    {
        #region LocalAccelerators property

        public const string LocalAcceleratorsPropertyName = "LocalAccelerators";
        /// <summary>
        /// Starts false, which matches the DefaultValue attribute below; serializers or designers
        /// that read that attribute expect the two to agree.
        /// </summary>
        bool _backingLocalAccelerators = false;

        ///<summary>Gets or sets a value indicating whether to allow local actions accelerators.</summary>
        [DefaultValue(false)]
        public bool LocalAccelerators
        {
            get { return _backingLocalAccelerators; }
            set
            {
                CheckForPropertyChange(LocalAcceleratorsPropertyName, ref _backingLocalAccelerators, value);
            }
        }

        #endregion
    }
}
