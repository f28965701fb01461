/*
 * A child window listing Files, whose contents decide when it appears. Any change to the
 * collection schedules one deferred callback that shows the window, or navigates straight to a
 * lone file when BypassSingleFile is set. Closing, whether through CloseButton or otherwise, asks
 * before cancelling downloads still running. With CloseWindowOnComplete set, each file's
 * DownloadStateChanged is hooked, and the window closes once no file is in a state other than End.
 * The Window attached property pairs another element with a DownloadWindow through a private
 * WindowHelper, replaced whenever the value changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BELSATEC.Components.DownloadWindow
{
    public class DownloadWindow : ChildWindow
    {
        private const string WindowHelperPropertyName = "WindowHelper";
        /// <summary>
        /// Private attached slot holding the WindowHelper that OnWindowPropertyChanged creates for
        /// the element carrying Window.
        /// </summary>
        private static readonly DependencyProperty WindowHelperProperty = DependencyProperty.RegisterAttached(
            WindowHelperPropertyName,
            typeof(WindowHelper),
            typeof(DownloadWindow),
            null);

        public const string WindowPropertyName = "Window";

        public static readonly DependencyProperty WindowProperty = DependencyProperty.RegisterAttached(
            WindowPropertyName,
            typeof(DownloadWindow),
            typeof(DownloadWindow),
            new PropertyMetadata(OnWindowPropertyChanged));

        public const string FilesPropertyName = "Files";

        public static readonly DependencyProperty FilesProperty = DependencyProperty.Register(
            FilesPropertyName,
            typeof(Files),
            typeof(DownloadWindow),
            null);

        public const string CloseButtonPropertyName = "CloseButton";

        public static readonly DependencyProperty CloseButtonProperty = DependencyProperty.Register(
            CloseButtonPropertyName,
            typeof(Command),
            typeof(DownloadWindow),
            null);

        public const string CloseWindowOnCompletePropertyName = "CloseWindowOnComplete";

        public static readonly DependencyProperty CloseWindowOnCompleteProperty = DependencyProperty.Register(
            CloseWindowOnCompletePropertyName,
            typeof(bool),
            typeof(DownloadWindow),
            new PropertyMetadata(false, OnCloseWindowOnCompleteChanged));

        public const string BypassSingleFilePropertyName = "BypassSingleFile";

        public static readonly DependencyProperty BypassSingleFileProperty = DependencyProperty.Register(
            BypassSingleFilePropertyName,
            typeof(bool),
            typeof(DownloadWindow),
            new PropertyMetadata(false));

        /// <summary>
        /// Backing flag for FilesChanged. It is true while a deferred show is pending.
        /// </summary>
        private bool _filesChanged;

        public DownloadWindow()
        {
            this.DefaultStyleKey = typeof(DownloadWindow);

            // Files is created once here. The subscription below is what turns list changes into a
            // pending show.
            this.Files = new Files();
            this.Files.CollectionChanged += this.Files_CollectionChanged;

            this.CloseButton = new Command();
            // The close command only calls Close, so it goes through the same OnClosing check as
            // any other close.
            this.CloseButton.ExecuteCalled += new EventHandler((s, e) => this.Close());
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base handler runs first; the download check below can still set Cancel
            // afterwards.
            base.OnClosing(e);

            if (this.Files.Any(f => f.State == DownloadState.Download))
            {
                // On OK, the CancelButton of every file still in Download is executed and the
                // close continues. Any other answer cancels the close and leaves the downloads
                // running.
                if (MessageBox.Show("Some files are still downloading.\nClick OK to continue the download of the files or Cancel to abort it.",
                    "Download Window", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    foreach (var file in this.Files.Where(f => f.State == DownloadState.Download))
                        file.CancelButton.Execute(null);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Files_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.FilesChanged = true;

            // Files added after the close-on-complete flag was set are watched too.
            if (this.CloseWindowOnComplete && e.NewItems != null)
                foreach (File file in e.NewItems)
                    file.DownloadStateChanged += this.File_DownloadStateChanged;
        }

        private bool FilesChanged
        {
            get
            {
                return this._filesChanged;
            }
            set
            {
                // Only a change from false to true schedules the callback. A burst of changes
                // before it runs, such as adding three files in a row, therefore yields a single
                // show.
                if (value == true && this._filesChanged == false)
                {
                    Core.Server.Current.DeferAction(() =>
                        {
                            // With exactly one file and BypassSingleFile set, the file opens
                            // directly and the window is skipped. An empty list shows nothing, and
                            // the flag is cleared either way so later changes schedule again.
                            if (this._filesChanged && this.Files.Count > 0)
                            {
                                if (this.Files.Count == 1 && this.BypassSingleFile)
                                    this.Files[0].Navigate();
                                else
                                    this.Show();
                            }
                            this._filesChanged = false;
                        });
                }
                this._filesChanged = value;
            }
        }
        #region PROPERTIES

        public static DownloadWindow GetWindow(DependencyObject obj)
        {
            return (DownloadWindow)obj.GetValue(WindowProperty);
        }

        public static void SetWindow(DependencyObject obj, DownloadWindow value)
        {
            obj.SetValue(WindowProperty, value);
        }

        public Files Files
        {
            get
            {
                return (Files)this.GetValue(FilesProperty);
            }
            private set
            {
                this.SetValue(FilesProperty, value);
            }
        }

        public Command CloseButton
        {
            get
            {
                return (Command)this.GetValue(CloseButtonProperty);
            }
            private set
            {
                this.SetValue(CloseButtonProperty, value);
            }
        }

        public bool CloseWindowOnComplete
        {
            get
            {
                return (bool)this.GetValue(CloseWindowOnCompleteProperty);
            }
            private set
            {
                this.SetValue(CloseWindowOnCompleteProperty, value);
            }
        }

        public bool BypassSingleFile
        {
            get
            {
                return (bool)this.GetValue(BypassSingleFileProperty);
            }
            set
            {
                this.SetValue(BypassSingleFileProperty, value);
            }
        }
        #endregion
        #region PROPERTY_CHANGED

        /// <summary>
        /// Detaches and clears any helper made for the previous window before pairing d with the
        /// new one. A null new value leaves d with no helper.
        /// </summary>
        private static void OnWindowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This is called when the property is removed from control too.

            var helper = d.GetValue(WindowHelperProperty) as WindowHelper;
            if (helper != null)
            {
                helper.Detach();
                d.ClearValue(WindowHelperProperty);
            }

            if (e.NewValue != null)
            {
                d.SetValue(WindowHelperProperty, new WindowHelper(d, e.NewValue as DownloadWindow));
            }
        }

        /// <summary>
        /// Hooks the files present when the flag turns true; files added later are hooked as they
        /// come (Files_CollectionChanged), and nothing unhooks when it turns false.
        /// </summary>
        private static void OnCloseWindowOnCompleteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                var downloadWindow = d as DownloadWindow;
                foreach (var file in downloadWindow.Files)
                {
                    file.DownloadStateChanged += downloadWindow.File_DownloadStateChanged;
                }
            }
        }

        /// <summary>
        /// Any(State != End) is false when every file is End, which closes the window. An empty
        /// Files list passes the same test.
        /// </summary>
        private void File_DownloadStateChanged(object sender, EventArgs e)
        {
            if (!this.Files.Any(f => f.State != DownloadState.End))
            {
                this.Close();
            }
        }
        #endregion
        /// <summary>
        /// Records the element and the DownloadWindow it was paired with through the Window
        /// attached property.
        /// </summary>
        private class WindowHelper
        {
            private DependencyObject _element;
            private DownloadWindow _fileDownloader;

            public WindowHelper(DependencyObject element, DownloadWindow fileDownloader)
            {
                this._element = element;
                this._fileDownloader = fileDownloader;
            }

            public void Detach()
            {
            }
        }
    }
}
