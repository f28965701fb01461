using System;
using System.Windows;
using System.Windows.Controls;

namespace BELSATEC.Components
{
    /// <summary>
    /// Plays the "MediaElement" template part as an audible alert, and raises
    /// UnvalidatedServerActions, whenever the queue reports unvalidated server actions.
    /// </summary>
    [TemplatePart(Name = "MediaElement", Type = typeof(MediaElement))]
    public class InvalidServerActionControl : ContentControl
    {
        #region Fields
        private MediaElement _mediaElement;
        #endregion

        #region Events
        public event EventHandler UnvalidatedServerActions;
        #endregion
        #region Construction
        public InvalidServerActionControl()
        {
            this.DefaultStyleKey = typeof(InvalidServerActionControl);

            // Subscribes in the constructor to a queue that lives for the whole application.
            // Unloaded removes the subscription, and Loaded makes it again.
            ViewModels.ServerActions.ServerActionQueue.Current.UnvalidatedServerActions += new ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventHandler(Server_UnvalidatedServerActions);

            this.Loaded += new RoutedEventHandler(InvalidServerActionControl_Loaded);
            this.Unloaded += new RoutedEventHandler(InvalidServerActionControl_Unloaded);
        }

        void InvalidServerActionControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed first, so the first load does not add the constructor's handler twice.
            ViewModels.ServerActions.ServerActionQueue.Current.UnvalidatedServerActions -= new ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventHandler(Server_UnvalidatedServerActions);
            ViewModels.ServerActions.ServerActionQueue.Current.UnvalidatedServerActions += new ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventHandler(Server_UnvalidatedServerActions);
        }

        void InvalidServerActionControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor or on Loaded.
            ViewModels.ServerActions.ServerActionQueue.Current.UnvalidatedServerActions -= new ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventHandler(Server_UnvalidatedServerActions);
        }

        private void Server_UnvalidatedServerActions(object sender, ViewModels.ServerActions.ServerActionQueue.UnvalidatedServerActionsEventArgs e)
        {
            if (this.UnvalidatedServerActions != null)
            {
                this.UnvalidatedServerActions(this, System.EventArgs.Empty);
            }
            if (_mediaElement != null)
            {
                // Rewinds before playing so repeated rejections replay the sound from the start.
                _mediaElement.Position = TimeSpan.Zero;
                _mediaElement.Play();
            }
        }
        #endregion
        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _mediaElement = GetTemplateChild("MediaElement") as MediaElement;
        }
        #endregion
    }
}
