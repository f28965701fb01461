/*
 * Re-decodes an Image's current source as a GIF and shows its first frame. The address comes from
 * a BitmapImage's UriSource and is kept in _backingUri, so the last seen address is reused when
 * the source is no longer a BitmapImage. Absolute addresses are downloaded with a WebClient and
 * converted when the download completes. Relative ones are read from application resources, and a
 * missing address clears the image.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Jillzhang.GifUtility;
using Silverlight.GIFDecoder;

namespace BELSATEC.Components
{
    public class ImageConverter : TriggerAction<Image>
    {
        #region Fields
        private Uri _backingUri;
        #endregion
        #region Methods

        protected override void Invoke(object parameter)
        {
            var bitmapImage = AssociatedObject.Source as System.Windows.Media.Imaging.BitmapImage;
            if (bitmapImage != null)
            {
                _backingUri = bitmapImage.UriSource;
            }

            if (_backingUri != null)
            {
                if (_backingUri.IsAbsoluteUri)
                {
                    var wc = new WebClient();
                    wc.OpenReadCompleted += WebClient_OpenReadCompleted;
                    wc.OpenReadAsync(_backingUri);
                }
                else
                {
                    var streamResourceInfo = Application.GetResourceStream(_backingUri);
                    // A resource that is not found leaves the image unchanged.
                    if (streamResourceInfo != null)
                    {
                        ConvertImage(streamResourceInfo.Stream);
                    }
                }
            }
            else
            {
                AssociatedObject.Source = null;
            }
        }

        private void WebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            ((WebClient)sender).OpenReadCompleted -= WebClient_OpenReadCompleted;
            if (!e.Cancelled && e.Error == null)
            {
                ConvertImage(e.Result);
            }
        }

        private void ConvertImage(Stream stream)
        {
            GifImage gifImage;
            try
            {
                gifImage = GIFDecoder.Decode(stream);
            }
            catch
            {
                // A corrupt or non-GIF image closes the stream too.
                stream.Close();
                throw;
            }

            // When decoding returns nothing or no frames, the source stays as it was and the
            // stream is still closed.
            if (gifImage != null && gifImage.Frames.Count > 0)
            {
                AssociatedObject.Source = gifImage.Frames[0].Image;

                //we need to set the width and height ourselves to match the image
                if (Double.IsNaN(AssociatedObject.Width) || Double.IsNaN(AssociatedObject.Height))
                {
                    AssociatedObject.Width = gifImage.Width;
                    AssociatedObject.Height = gifImage.Height;
                }
            }

            stream.Close();
        }
        #endregion
    }
}
