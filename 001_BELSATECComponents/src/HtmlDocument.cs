/*
 * Mirrors its Title into the hosting browser page's document title. The title is written when the
 * behavior is attached and again on each Title change, and only when the application runs in the
 * browser.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public class HtmlDocument : Behavior<UIElement>
    {
        #region Constants/Statics

        public const string TitlePropertyName = "Title";

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(TitlePropertyName, typeof(string), typeof(HtmlDocument),
                new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        #endregion

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            UpdateTitle();
        }

        #endregion

        #region Methods

        private void UpdateTitle()
        {
            // Before attachment AssociatedObject is null and nothing is written; OnAttached then
            // applies a Title that was set earlier. Out of the browser there is no HTML page to
            // update.
            if (AssociatedObject != null && !Application.Current.IsRunningOutOfBrowser)
            {
                HtmlPage.Document.SetProperty("title", Title);
            }
        }

        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        #endregion

        #region Callbacks

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HtmlDocument).UpdateTitle();
        }

        #endregion
    }
}
