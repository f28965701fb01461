// What Silverlight's XAML build step generates for Application.xaml: its x:Name fields and InitializeComponent.
namespace BELSATEC
{
	public partial class Application : System.Windows.Application
	{
		private bool _contentLoaded;

		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/BELSATEC;component/Application.xaml", System.UriKind.Relative));
		}
	}
}
