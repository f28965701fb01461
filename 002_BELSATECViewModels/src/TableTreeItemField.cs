using System.ComponentModel;
using System.Windows.Input;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    /// <summary>
    /// Tree cell field with an indent Depth, an expansion state and a Toggle event. Unlike
    /// TableColumn, its pending-action count is not passed on to any table.
    /// </summary>
    public class TableTreeItemField : ViewModel, IServerPending
    {
        public TableTreeItemField()
        {
            SetUpToggleCommand();
        }

        #region Detach
        public override void Detach()
        {
            if (Image != null)
            {
                Image.Detach();
            }

            base.Detach();
        }
        #endregion

        #region Image
        public const string ImagePropertyName = "Image";
        private Image _backingImage;

        public Image Image
        {
            get { return _backingImage; }
            set
            {
                // The previous image is detached before it is replaced, but not when the same
                // instance is assigned again.
                if (_backingImage != null && _backingImage != value)
                {
                    _backingImage.Detach();
                }

                CheckForPropertyChange(ImagePropertyName, ref _backingImage, value);
            }
        }

        #endregion

        #region Depth
        public const string DepthPropertyName = "Depth";
        /// <summary>
        /// Nesting level of the item, where 0 is the top level.
        /// </summary>
        private int _backingDepth = 0;

        public int Depth
        {
            get { return _backingDepth; }
            set
            {
                CheckForPropertyChange(DepthPropertyName, ref _backingDepth, value);
            }
        }

        #endregion

        #region IsExpanded
        public const string IsExpandedPropertyName = "IsExpanded";
        /// <summary>
        /// Null means the item has no expansion state, as opposed to being expanded or collapsed.
        /// </summary>
        private bool? _backingIsExpanded = null;

        public bool? IsExpanded
        {
            get { return _backingIsExpanded; }
            set
            {
                CheckForPropertyChange(IsExpandedPropertyName, ref _backingIsExpanded, value);
            }
        }

        #endregion

        public ICommand ToggleCommand { get; private set; }

        /// <summary>
        /// Raised by ToggleCommand; IsExpanded is not changed here, so subscribers must update it.
        /// </summary>
        public event System.EventHandler Toggle;

        private void SetUpToggleCommand()
        {
            ToggleCommand = new ActionCommand(() =>
                                                  {
                                                      if (Toggle != null)
                                                      {
                                                          Toggle(this, System.EventArgs.Empty);
                                                      }
                                                  });
        }

        #region ServerPendingActions
        #region ServerPendingActions property
        public const string ServerPendingActionsPropertyName = "ServerPendingActions";
        private int _backingServerPendingActions;
        [DefaultValue(0)]
        /// <summary>
        /// Gets or sets the ServerPendingActions property and raises a property change notification if the value changed.
        /// A server pending action is defined by a background call made to the server to ensure the state of the user interface and its objects are properly synchronized.
        /// This typically occurs when the user interacts with the widget but has not yet completed their change, for instance they might have opened the sub-menu of a menu button
        /// and are expected to make a selection. In this case the widget has a pending action contributing to <see cref="ServerPendingActions"/> equal to one.
        /// </summary>
        public int ServerPendingActions
        {
            get
            {
                return _backingServerPendingActions;
            }
            set
            {
                CheckForPropertyChange(ServerPendingActionsPropertyName, ref _backingServerPendingActions, value);
            }
        }
        #endregion
        #endregion
    }
}
