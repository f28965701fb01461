using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using BELSATEC.Core;
using System.Text;

namespace BELSATEC
{
	public partial class Page : UserControl
	{
        private DevelopmentBarData _developmentBarData;

        private DateTime? _profilingRecordingStart;

		public Page()
		{
			InitializeComponent();

            // setup server interface handlers
            Server.Current.DataSent += Server_DataSent;
            Server.Current.UIInteractive += Server_UIInteractive;
            Server.Current.ValidatedServerActions += Server_ValidatedServerActions;

            // do global setup
            AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(Page_KeyDown), true);
            AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Page_KeyUp), true);
            this.LostFocus += Page_LostFocus;
            this.GotFocus += Page_GotFocus;

            DevelopmentBar.MouseLeftButtonDown += FocusedElement_MouseLeftButtonDown;

            // The bar's bindings resolve against this instance, so every handler must update this
            // one object rather than replace it.
            _developmentBarData = new DevelopmentBarData();
            ((Grid)FindName("DevelopmentBar")).DataContext = _developmentBarData;

            // do profiling setup
            Server.Current.RequestSent += Profiling_RequestSent;
		}

        /// <summary>
        /// Called when the UI is interactive.
        /// </summary>
        private void Server_UIInteractive(object sender, EventArgs e)
        {
            // enables the development bar buttons, if they are not already enabled
            Restart.IsEnabled = true;
            // refresh/AUI tree/XAML tree only if there is a frame, and it's alive, and not processing anything
            Refresh.IsEnabled = Frame.IsInstanciated && Frame.Current.Data.IsAlive && !Frame.Current.Data.IsProcessing;
            AUITree.IsEnabled = Frame.IsInstanciated && Frame.Current.Data.IsAlive && !Frame.Current.Data.IsProcessing;
            LogFile.IsEnabled = true;
            GWCXAMLTree.IsEnabled = Frame.IsInstanciated && Frame.Current.Data.IsAlive && !Frame.Current.Data.IsProcessing;
            // development menu is visible in developmetn
            DevelopmentBar.Visibility = Frame.IsInstanciated && Frame.Current.Data.IsDevelopment ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Called when server is doing a transaction.
        /// Displays the data sent.
        /// </summary>
        private void Server_DataSent(object sender, Server.DataSentArgs e)
        {
            // Sent data is URL-decoded for reading and its line breaks are escaped, so a
            // multi-line payload stays on the single line of the bar.
            _developmentBarData.SentData = HttpUtility.UrlDecode(e.SentData)
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }

        private void Server_ValidatedServerActions(object sender, Server.ValidatedServerActionsArgs e)
        {
            _developmentBarData.ValidatedServerActions = e.Count;
        }

        private void Page_LostFocus(object sender, RoutedEventArgs e)
        {
            _developmentBarData.FocusHolder = "";
        }

        private void Page_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shows the element that first received focus, not this page, since GotFocus bubbles
            // up from children.
            _developmentBarData.FocusHolder = e.OriginalSource.ToString();
        }

        private void FocusedElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Get the element with keyboard focus if the parent window is active
            // this is the converse of the Object.OriginalSource property, which stores the original element that raised the event which might have 
            // been re-routed to a different element in the element tree.
            object focusedElement = FocusManager.GetFocusedElement();
            // Clicking the bar reports the element with keyboard focus at that moment, which may
            // differ from the last GotFocus source; "<null>" shows when nothing holds focus.
            _developmentBarData.FocusHolder =  focusedElement == null ? "<null>" : focusedElement.ToString();
        }

        /// <summary>
        /// Handles a click on a development bar button.
        /// </summary>
        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            Server.Current.RestartPage();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Server.Current.RefreshPage();
        }

        private void AUITree_Click(object sender, RoutedEventArgs e)
        {
            Server.Current.ShowAUITree();
        }

        private void LogFile_Click(object sender, RoutedEventArgs e)
        {
            Server.Current.ShowLogFile();
        }

        private void GWCXAMLTree_Click(object sender, RoutedEventArgs e)
        {
            Server.Current.ShowGWCXAMLTree();
        }

        /// <summary>
        /// Shows a released key of the page, with its modifiers, in the development bar.
        /// </summary>
        private void Page_KeyUp(object sender, KeyEventArgs e)
        {
            // prepare the modifier string
            StringBuilder modifiers = new StringBuilder();
            if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                modifiers.Append("Ctrl-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modifiers.Append("Shift-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                modifiers.Append("Alt-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Windows) == ModifierKeys.Windows)
            {
                modifiers.Append("Windows-");
            }

            // show key information
            string keyStr = Convert.ToString(e.Key);

            _developmentBarData.KeyboardInfo = String.Format("KeyUp: {0}{1}", modifiers, keyStr);
        }

        /// <summary>
        /// Same formatting as Page_KeyUp with a "KeyDown:" prefix; the last key event of either
        /// kind replaces the shown text.
        /// </summary>
        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            // prepare the modifier string
            StringBuilder modifiers = new StringBuilder();
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                modifiers.Append("Ctrl-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modifiers.Append("Shift-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                modifiers.Append("Alt-");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Windows) == ModifierKeys.Windows)
            {
                modifiers.Append("Windows-");
            }

            // show key information
            string keyStr = Convert.ToString(e.Key);

            _developmentBarData.KeyboardInfo = String.Format("KeyDown: {0}{1}", modifiers, keyStr);
        }

        /// <summary>
        /// Handles a request when sent.
        /// </summary>
        private void Profiling_RequestSent(object sender, EventArgs e)
        {
            // Only the first request since the last UI update starts a measurement and subscribes
            // once; without this check each request would add another UIUpdated handler.
            if (_profilingRecordingStart == null)
            {
                Server.Current.UIUpdated += Profiling_UIUpdated;
                _profilingRecordingStart = DateTime.Now;
            }
        }

        private void Profiling_UIUpdated(object sender, EventArgs e)
        {
            if (_profilingRecordingStart != null)
            {
                // Unsubscribed on the first UI update, so each measurement ends once and the
                // handler is not called for updates with no request pending.
                Server.Current.UIUpdated -= Profiling_UIUpdated;

                DateTime startTime = (DateTime)_profilingRecordingStart;
                Server.Current.DeferAction(() =>
                {
                    // Runs 20 after the UI update via DeferAction, so the elapsed time also covers
                    // whatever the deferral waits for; startTime is a local copy because the field
                    // is cleared below before this runs.
                    _developmentBarData.ProfilingInfo = String.Format(@"{0:h\:mm\:ss\.ff}", DateTime.Now - startTime);
                }, 20);

                // Clearing the start lets the next request begin a new measurement; until then,
                // further requests are ignored so the time runs from the first request of a burst.
                _profilingRecordingStart = null;
            }
        }
	}
}
