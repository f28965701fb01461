// What Silverlight's XAML build step generates for ApplicationError.xaml: its x:Name fields and InitializeComponent.
namespace BELSATEC
{
	public partial class ApplicationError : System.Windows.Controls.UserControl
	{
		internal System.Windows.Controls.TextBlock ErrorType;
		internal System.Windows.Controls.ItemsControl ErrorSubType;
		internal System.Windows.Controls.TextBlock XAMLMessage;
		internal System.Windows.Documents.Run MessageFirstPart;
		internal System.Windows.Documents.Run MessageErrorLocationPart;
		internal System.Windows.Documents.Run MessageLastPart;
		internal System.Windows.Controls.TextBlock StackTrace;
		internal System.Windows.Controls.Button Restart;
		internal System.Windows.Controls.Button Refresh;
		internal System.Windows.Controls.Button AUITree;
		internal System.Windows.Controls.Button LogFile;
		internal System.Windows.Controls.Button GWCXAMLTree;
		private bool _contentLoaded;

		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/BELSATEC;component/ApplicationError.xaml", System.UriKind.Relative));
			this.ErrorType = ((System.Windows.Controls.TextBlock)(this.FindName("ErrorType")));
			this.ErrorSubType = ((System.Windows.Controls.ItemsControl)(this.FindName("ErrorSubType")));
			this.XAMLMessage = ((System.Windows.Controls.TextBlock)(this.FindName("XAMLMessage")));
			this.MessageFirstPart = ((System.Windows.Documents.Run)(this.FindName("MessageFirstPart")));
			this.MessageErrorLocationPart = ((System.Windows.Documents.Run)(this.FindName("MessageErrorLocationPart")));
			this.MessageLastPart = ((System.Windows.Documents.Run)(this.FindName("MessageLastPart")));
			this.StackTrace = ((System.Windows.Controls.TextBlock)(this.FindName("StackTrace")));
			this.Restart = ((System.Windows.Controls.Button)(this.FindName("Restart")));
			this.Refresh = ((System.Windows.Controls.Button)(this.FindName("Refresh")));
			this.AUITree = ((System.Windows.Controls.Button)(this.FindName("AUITree")));
			this.LogFile = ((System.Windows.Controls.Button)(this.FindName("LogFile")));
			this.GWCXAMLTree = ((System.Windows.Controls.Button)(this.FindName("GWCXAMLTree")));
		}
	}
}
