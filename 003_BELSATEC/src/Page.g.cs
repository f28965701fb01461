// What Silverlight's XAML build step generates for Page.xaml: its x:Name fields and InitializeComponent.
namespace BELSATEC
{
	public partial class Page : System.Windows.Controls.UserControl
	{
		internal System.Windows.Controls.Grid DevelopmentBar;
		internal System.Windows.Controls.Button Restart;
		internal System.Windows.Controls.Button Refresh;
		internal System.Windows.Controls.Button AUITree;
		internal System.Windows.Controls.Button LogFile;
		internal System.Windows.Controls.Button GWCXAMLTree;
		internal System.Windows.Controls.ContentControl FrameHolder;
		private bool _contentLoaded;

		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/BELSATEC;component/Page.xaml", System.UriKind.Relative));
			this.DevelopmentBar = ((System.Windows.Controls.Grid)(this.FindName("DevelopmentBar")));
			this.Restart = ((System.Windows.Controls.Button)(this.FindName("Restart")));
			this.Refresh = ((System.Windows.Controls.Button)(this.FindName("Refresh")));
			this.AUITree = ((System.Windows.Controls.Button)(this.FindName("AUITree")));
			this.LogFile = ((System.Windows.Controls.Button)(this.FindName("LogFile")));
			this.GWCXAMLTree = ((System.Windows.Controls.Button)(this.FindName("GWCXAMLTree")));
			this.FrameHolder = ((System.Windows.Controls.ContentControl)(this.FindName("FrameHolder")));
		}
	}
}
