/*
 * One downloadable entry: a Uri, display name, size, progress and a DownloadState, plus commands
 * that bindings use to open or save it. State starts as User, and each change raises
 * DownloadStateChanged, which DownloadWindow listens to. NavigateButton opens the Uri in a new
 * browser target and marks the entry End. SaveButton asks for a destination, runs an HTTP GET and
 * streams the body to the chosen file in 1 MiB asynchronous reads, updating PercentageDownloaded
 * on the dispatcher. CancelButton is null until a save starts; it first aborts the request, is
 * replaced after a 200 response so it aborts the body transfer, and is cleared when that transfer
 * ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BELSATEC.Core;

namespace BELSATEC.Components.DownloadWindow
{
    public class File : DependencyObject
    {
        /// <summary>
        /// May hold a relative Uri; SaveButton resolves it against the host before requesting.
        /// </summary>
        public static readonly DependencyProperty UriProperty =
            DependencyProperty.Register("Uri", typeof(System.Uri), typeof(File), null);

        public const string UriPropertyName = "Uri";
        

        public static readonly DependencyProperty FileNameProperty =
                    DependencyProperty.Register("FileName", typeof(string), typeof(File), null);

        public const string FileNamePropertyName = "FileName";


        public static readonly DependencyProperty FileSizeProperty =
            DependencyProperty.Register("FileSize", typeof(double), typeof(File), null);

        public const string FileSizePropertyName = "FileSize";


        /// <summary>
        /// Defaults to User. OnStateChanged raises DownloadStateChanged only when the value
        /// actually changes, since dependency property callbacks run only then.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(DownloadState), typeof(File), new PropertyMetadata(DownloadState.User, OnStateChanged));

        public const string StatePropertyName = "State";

        
        public static readonly DependencyProperty NavigateButtonProperty =
            DependencyProperty.Register("NavigateButton", typeof(Command), typeof(File), null);

        public const string NavigateButtonPropertyName = "NavigateButton";


        public static readonly DependencyProperty SaveButtonProperty =
            DependencyProperty.Register("SaveButton", typeof(Command), typeof(File), null);

        public const string SaveButtonPropertyName = "SaveButton";


        public static readonly DependencyProperty CancelButtonProperty =
            DependencyProperty.Register("CancelButton", typeof(Command), typeof(File), null);

        public const string CancelButtonPropertyName = "CancelButton";


        /// <summary>
        /// Whole-number percentage written by the save loop. It stays 0 when the response reports
        /// no positive length.
        /// </summary>
        public static readonly DependencyProperty PercentageDownloadedProperty =
            DependencyProperty.Register("PercentageDownloaded", typeof(int), typeof(File), new PropertyMetadata(0));

        public const string PercentageDownloadedPropertyName = "PercentageDownloaded";

        /// <summary>
        /// Both commands pass this File as their sender token.
        /// </summary>
        public File()
        {
            NavigateButton = new Command(this);
            SaveButton = new Command(this);

            NavigateButton.ExecuteCalled += this.NavigateButton_ExecuteCalled;
            SaveButton.ExecuteCalled += this.SaveButton_ExecuteCalled;
        }

        #region PROPERTIES
        public Uri Uri
        {
            get
            {
                return (Uri)this.GetValue(File.UriProperty);
            }
            set
            {
                this.SetValue(File.UriProperty, value);
            }
        }

        public string FileName
        {
            get
            {
                return (string)this.GetValue(File.FileNameProperty);
            }
            set
            {
                this.SetValue(File.FileNameProperty, value);
            }
        }

        public double FileSize
        {
            get
            {
                return (double)this.GetValue(File.FileSizeProperty);
            }
            set
            {
                this.SetValue(File.FileSizeProperty, value);
            }
        }

        public DownloadState State
        {
            get
            {
                return (DownloadState)this.GetValue(File.StateProperty);
            }
            set
            {
                this.SetValue(File.StateProperty, value);
            }
        }
        #endregion
        #region PROPERTY_CHANGED

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var file = d as File;
            if (file.DownloadStateChanged != null)
                file.DownloadStateChanged(file, EventArgs.Empty);
        }
        #endregion
        #region DownloadStateChanged

        public event EventHandler DownloadStateChanged;
        #endregion

        /// <summary>
        /// Does nothing unless the application is an ApplicationHandler. Otherwise the state
        /// becomes End although no bytes were fetched here, which also counts toward
        /// DownloadWindow's close-on-complete check.
        /// </summary>
        public void Navigate()
        {
            var app = Application.Current as ApplicationHandler;
            if (app != null)
            {
                app.Navigate(this.Uri, "_blank");
                this.State = DownloadState.End;
            }
        }

        #region PROPERTIES
        public Command NavigateButton
        {
            get
            {
                return (Command)this.GetValue(File.NavigateButtonProperty);
            }
            private set
            {
                this.SetValue(File.NavigateButtonProperty, value);
            }
        }

        public Command SaveButton
        {
            get
            {
                return (Command)this.GetValue(File.SaveButtonProperty);
            }
            private set
            {
                this.SetValue(File.SaveButtonProperty, value);
            }
        }

        public Command CancelButton
        {
            get
            {
                return (Command)this.GetValue(File.CancelButtonProperty);
            }
            private set
            {
                this.SetValue(File.CancelButtonProperty, value);
            }
        }

        public int PercentageDownloaded
        {
            get
            {
                return (int)this.GetValue(File.PercentageDownloadedProperty);
            }
            set
            {
                this.SetValue(File.PercentageDownloadedProperty, value);
            }
        }
        #endregion
        #region NavigateButton_ExecuteCalled
        private void NavigateButton_ExecuteCalled(object sender, EventArgs e)
        {
            this.Navigate();
        }
        #endregion
        #region SaveButton_ExecuteCalled

        /// <summary>
        /// If the dialog is declined, nothing changes and no request is made.
        /// </summary>
        private void SaveButton_ExecuteCalled(object sender, EventArgs saveButtonEventArgs)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "All Files | *.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                // Download is set before the request starts; it is the state DownloadWindow's
                // closing check looks for.
                this.State = DownloadState.Download;

                var absoluteUri = Uri.IsAbsoluteUri ? Uri : Server.Current.AbsoluteURIToHost(Uri);

                var httpRequest = new HTTPRequest(absoluteUri);
                httpRequest.AllowReadStreamBuffering = false;

                // Responses flagged RequestCanceled are ignored, because the request-level cancel
                // handler below has already reset the state to User.
                httpRequest.HTTPResponse += (responseSender, response) =>
                    {
                        if (!response.RequestCanceled)
                        {
                            if (response.Status == 200)
                            {
                                // The chosen file is opened only after a 200 status, so a non-200
                                // response or a transport error writes nothing to it.
                                var fileStream = saveFileDialog.OpenFile();
                                var totalLength = response.ContentLength;
                                var bodyStream = response.BodyStream;
                                // Counter raised by the cancel command below and read by the read
                                // callback, which may run on another thread. A nonzero value means
                                // the user cancelled.
                                var cancelAsync = 0;
                                // First failure seen by the read loop or by the final close. It is
                                // shown once the transfer ends.
                                Exception error = null;

                                // One 1 MiB buffer is reused for every read. Each chunk is written
                                // out before the next BeginRead, so reads never overlap.
                                var buffer = new byte[1048576];
                                AsyncCallback callback = null;
                                // Each completion writes its chunk, posts a progress update and
                                // starts the next read. The chain continues until a zero-byte
                                // read, a cancel or an exception ends it.
                                callback = readResult =>
                                    {
                                        bool hasEnded = false;
                                        try
                                        {
                                            var bytesRead = bodyStream.EndRead(readResult);
                                            // A zero-byte read marks the end of the body. A cancel
                                            // seen here stops the loop before the chunk just read
                                            // is written.
                                            hasEnded = hasEnded || cancelAsync != 0 || bytesRead == 0;
                                            if (!hasEnded)
                                            {
                                                fileStream.Write(buffer, 0, bytesRead);
                                                this.Dispatcher.BeginInvoke(() =>
                                                    {
                                                        // Example: 3 MiB written of a 12 MiB total gives
                                                        // floor(25.0) = 25. An unknown length shows no progress.
                                                        if (totalLength > 0)
                                                            this.PercentageDownloaded = (int)Math.Floor(fileStream.Position * 100d / totalLength);
                                                    });
                                                bodyStream.BeginRead(buffer, 0, 1048576, callback, null);
                                            }
                                        }
                                        catch (ObjectDisposedException)
                                        {
                                            // A body stream disposed by the abort ends the loop
                                            // without being recorded as an error.
                                            hasEnded = true;
                                        }
                                        catch (Exception exception)
                                        {
                                            // On .NET the aborted response fails the read with an
                                            // I/O error instead; after a cancel that ends it too.
                                            // Any other failure of the read or of the file's write
                                            // ends it as an error.
                                            hasEnded = true;
                                            if (cancelAsync == 0)
                                                error = exception;
                                        }
                                        finally
                                        {
                                            if (hasEnded == true)
                                            {
                                                // Closing the file, clearing CancelButton, reporting
                                                // and setting the final state are posted to the
                                                // dispatcher, because they touch message boxes and
                                                // dependency properties.
                                                this.Dispatcher.BeginInvoke(() =>
                                                    {
                                                        try
                                                        {
                                                            fileStream.Close();
                                                        }
                                                        catch (Exception exception)
                                                        {
                                                            // Closing writes what the file still holds,
                                                            // which can fail as a write does.
                                                            if (error == null && cancelAsync == 0)
                                                                error = exception;
                                                        }
                                                        // Drops the cancel command once the transfer has
                                                        // ended.
                                                        this.CancelButton = null;
                                                        if (error != null)
                                                            MessageBox.Show(
                                                                string.Format("Following error occured while retrieving the '{0}' file:\n\n  {1}", this.FileName, error.Message),
                                                                "Download Window",
                                                                MessageBoxButton.OK);
                                                        // A cancelled or failed download returns to User;
                                                        // otherwise it ends as End.
                                                        this.State = cancelAsync == 0 && error == null ? DownloadState.End : DownloadState.User;
                                                    });
                                            }
                                        }
                                    };

                                // Replaces the request-level cancel command. From here on,
                                // cancelling aborts the response and leaves the read loop to end
                                // the transfer and set the state.
                                this.CancelButton = new Command(this);
                                this.CancelButton.ExecuteCalled += (s, e) =>
                                    {
                                        // Interlocked so the read callback sees the cancel. The
                                        // command is then disabled to block repeated clicks.
                                        System.Threading.Interlocked.Increment(ref cancelAsync);
                                        response.Abort();
                                        this.CancelButton.CanExecuteFlag = false;
                                    };

                                bodyStream.BeginRead(buffer, 0, 1048576, callback, null);
                            }
                            else
                            {
                                // A non-200 status shows the status code and text and returns the
                                // entry to User without opening the file.
                                MessageBox.Show(
                                    string.Format("The '{0}' file could not be retrieved due to following server error:\n\n  {1} - {2}", this.FileName, response.Status, response.StatusText),
                                    "Download Window",
                                    MessageBoxButton.OK);
                                this.State = DownloadState.User;
                            }
                        }
                    };

                // A transport failure reports its exception message and returns the entry to User.
                httpRequest.HTTPError += (s, e) =>
                    {
                        MessageBox.Show(
                            string.Format("Following error occured while retrieving the '{0}' file:\n\n  {1}", this.FileName, e.Exception.Message),
                            "Download Window",
                            MessageBoxButton.OK);
                        this.State = DownloadState.User;
                    };

                // During the request phase, cancelling aborts the HTTP request and resets the
                // state at once. The command is in place before Get, so DownloadWindow's closing
                // check can cancel an entry already in Download.
                this.CancelButton = new Command(this);
                this.CancelButton.ExecuteCalled += (s, e) =>
                    {
                        httpRequest.Abort();
                        this.State = DownloadState.User;
                    };

                httpRequest.Get();
            }
        }
        #endregion
    }
}
