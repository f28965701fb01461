/*
 * Lets the user pick one local file and posts it to the server as a multipart/form-data body,
 * tracking progress in read-only properties. TransferCommand opens the dialog, records FileName
 * and FileLength, resets TransferredBytes and passes an open read stream to PostFile. PostFile
 * marks the transfer Running and wraps the stream between a MIME header and a closing boundary.
 * Progress events then update FileLength and TransferredBytes, and a response or an error disposes
 * the stream and sets TransferState to Finished. FieldName is written into the part header; a null
 * name is formatted as empty.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BELSATEC.Core;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class FileUpload : ViewModel
    {
        /// <summary>
        /// Builds TransferCommand in the constructor so it exists before anything reads the
        /// property.
        /// </summary>
        public FileUpload()
        {
            SetUpTransferCommand();
        }

        public const string FieldNamePropertyName = "FieldName";
        string _backingFieldName;
        public string FieldName
        {
            get { return _backingFieldName; }
            set { CheckForPropertyChange(FieldNamePropertyName, ref _backingFieldName, value); }
        }

        public const string FileNamePropertyName = "FileName";
        string _backingFileName;
        public string FileName
        {
            get { return _backingFileName; }
            set { CheckForPropertyChange(FileNamePropertyName, ref _backingFileName, value); }
        }

        public const string TransferStatePropertyName = "TransferState";
        FileUploadState _backingTransferState;
        [DefaultValue(FileUploadState.Initialized)]
        public FileUploadState TransferState
        {
            get { return _backingTransferState; }
            // Private setters: only the transfer code below changes state and progress.
            private set { CheckForPropertyChange(TransferStatePropertyName, ref _backingTransferState, value); }
        }

        public const string TransferredBytesPropertyName = "TransferredBytes";
        long _backingTransferredBytes;
        [DefaultValue(0L)]
        public long TransferredBytes
        {
            get { return _backingTransferredBytes; }
            private set { CheckForPropertyChange(TransferredBytesPropertyName, ref _backingTransferredBytes, value); }
        }

        public const string FileLengthPropertyName = "FileLength";
        long _backingFileLength;
        [DefaultValue(0L)]
        public long FileLength
        {
            get { return _backingFileLength; }
            private set { CheckForPropertyChange(FileLengthPropertyName, ref _backingFileLength, value); }
        }

        public ICommand TransferCommand { get; private set; }
        private void SetUpTransferCommand()
        {
            TransferCommand = new ActionCommand(() =>
            {
                var openFile = new OpenFileDialog();
                // One all-files filter and no multiselect, so the dialog returns exactly one file
                // or none.
                openFile.Filter = "All Files (*.*)|*.*";
                openFile.FilterIndex = 1;
                openFile.Multiselect = false;
                try
                {
                    // ShowDialog returns a nullable bool. A null result is treated as cancel, and
                    // cancel leaves every property untouched.
                    if (openFile.ShowDialog() ?? false)
                    {
                        // Set before PostFile because the multipart header built there reads
                        // FileName.
                        FileName = openFile.File.Name;
                        TransferredBytes = 0;
                        FileLength = openFile.File.Length;
                        // PostFile takes over the stream and disposes it in its response or error
                        // handler. An IOException from OpenRead is caught below, and then nothing
                        // is posted.
                        PostFile(openFile.File.OpenRead());
                    }
                }
                catch (SecurityException)
                {
                    MessageBox.Show("The file browser window could not be open,\nplease try again.", "File Browser is Unavailable", MessageBoxButton.OK);
                }
                catch (IOException)
                {
                    MessageBox.Show("The file you are trying to upload is opened by another program,\nplease close the program and try again.", "File is Open", MessageBoxButton.OK);
                }
            });
        }
        void PostFile(Stream fileStream)
        {
            TransferState = FileUploadState.Running;

            // A GUID in "N" format is 32 hex digits. Padding it to 40 puts eight dashes in front,
            // giving a fresh boundary for each upload.
            var mimeBoundary = Guid.NewGuid().ToString("N").PadLeft(40, '-');
            var mimeType = string.Format("multipart/form-data; boundary={0}", mimeBoundary);
            // Header of the single part: "--" plus the boundary, then the disposition carrying
            // FieldName and FileName, then an octet-stream content type and the blank line that
            // ends the part headers.
            var mimeHeader = System.Text.Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", mimeBoundary, FieldName, FileName));
            // Closing delimiter: CRLF, then "--", the boundary and "--", then CRLF, which ends the
            // multipart body.
            var mimeEnding = System.Text.Encoding.UTF8.GetBytes(string.Format("\r\n--{0}--\r\n", mimeBoundary));

            // The upload URL comes from the current frame's data and is made absolute through
            // Server.Current.
            var request = new HTTPRequest(Server.Current.AbsoluteURIToHost(Frame.Current.Data.FileUploadURL));
            request.Headers["Content-Type"] = mimeType;
            request.Method = "POST";
            request.HTTPProgression += (s, args) =>
            {
                // Replaces the length taken from the dialog with the request's own total, so both
                // progress numbers come from the same event arguments.
                FileLength = args.TotalBytes;
                TransferredBytes = args.BytesSent;
            };
            request.HTTPResponse += (s, args) =>
            {
                // Each completion handler disposes the stream, because PostFile closes it nowhere
                // else.
                fileStream.Dispose();
                TransferState = FileUploadState.Finished;
            };
            request.HTTPError += (s, args) =>
            {
                fileStream.Dispose();
                MessageBox.Show(string.Format("The following error occurred while uploading a file:\n\n{0}", !string.IsNullOrEmpty(args.Exception.Message) ? args.Exception.Message : args.Exception.GetType().ToString()), "Error", MessageBoxButton.OK);
                TransferState = FileUploadState.Finished;
            };
            // Header, file stream and ending are passed separately, so this method never reads the
            // file itself.
            request.Post(mimeHeader, fileStream, mimeEnding);
        }
    }
}
