using System;
using System.Windows;
using System.Windows.Controls;

#if SILVERLIGHT
using System.Windows.Automation;
#else
#endif

using BELSATEC.Core;

namespace BELSATEC.Components
{    
    /// <summary>
    /// Represents a Loading Spin Icon
    /// </summary>
    [TemplateVisualState(Name = "Disabled", GroupName = "DisplayStates")]
    [TemplateVisualState(Name = "Enabled", GroupName = "DisplayStates")]
    public class LoadingSpinIcon: Control
    {
        #region Constants and Fields

        /// <summary>
        /// The IsBusy dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(
                "IsBusy", typeof(bool), typeof(LoadingSpinIcon), new PropertyMetadata(false, OnIsBusyPropertyChanged));

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingSpinIcon"/> class.
        /// </summary>
        public LoadingSpinIcon()
        {
            
            this.DefaultStyleKey = typeof(LoadingSpinIcon);
            Loaded += LoadingSpinIcon_Loaded;
        }

        void LoadingSpinIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // Stays attached: each load subscribes again what the unload before it removed.
            VisualStateManager.GoToState(this, "Disabled", false);
            Server.Current.RequestSent += Server_RequestSent;
            Server.Current.UIInteractive += Server_UIInteractive;
            Unloaded += LoadingSpinIcon_Unloaded;
            
        }

        void LoadingSpinIcon_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= LoadingSpinIcon_Unloaded;
            Server.Current.UIInteractive -= Server_UIInteractive;
            Server.Current.RequestSent -= Server_RequestSent;
        }

        void Server_UIInteractive(object sender, EventArgs e)
        {
            IsBusy = false;
        }

        void Server_RequestSent(object sender, EventArgs e)
        {
            IsBusy = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the service proxy is currently processing a request.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        #endregion

        #region Methods

        private static void OnIsBusyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingSpinIcon control = d as LoadingSpinIcon;
            if ((bool)e.NewValue)
                VisualStateManager.GoToState(control, "Enabled", true);
            else
                VisualStateManager.GoToState(control, "Disabled", false);            
        }
        #endregion
    }       
}
