// Stand-in for the Silverlight GIF decoder (Silverlight.GIFDecoder, Jillzhang.GifUtility), handing on to SixLabors.ImageSharp.
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Jillzhang.GifUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Jillzhang.GifUtility
{
    public class GifFrame
    {
        public WriteableBitmap Image { get; set; }
    }

    public class GifImage
    {
        public GifImage()
        {
            Frames = new List<GifFrame>();
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public List<GifFrame> Frames { get; private set; }
    }
}

namespace Silverlight.GIFDecoder
{
    public static class GIFDecoder
    {
        /// <summary>
        /// Decodes every frame into a bitmap of premultiplied ARGB pixels; null when the stream holds no GIF.
        /// </summary>
        public static GifImage Decode(Stream stream)
        {
            Image<Rgba32> image;
            SixLabors.ImageSharp.Formats.IImageFormat format;

            try
            {
                image = SixLabors.ImageSharp.Image.Load<Rgba32>(stream, out format);
            }
            catch (UnknownImageFormatException)
            {
                return null;
            }
            catch (InvalidImageContentException)
            {
                return null;
            }

            using (image)
            {
                if (format.Name != "GIF")
                {
                    return null;
                }

                GifImage gif = new GifImage { Width = image.Width, Height = image.Height };

                foreach (ImageFrame<Rgba32> frame in image.Frames)
                {
                    WriteableBitmap bitmap = new WriteableBitmap(frame.Width, frame.Height);

                    for (int y = 0; y < frame.Height; y++)
                    {
                        for (int x = 0; x < frame.Width; x++)
                        {
                            Rgba32 p = frame[x, y];
                            bitmap.Pixels[y * frame.Width + x] = p.A << 24 | p.R * p.A / 255 << 16 | p.G * p.A / 255 << 8 | p.B * p.A / 255;
                        }
                    }

                    gif.Frames.Add(new GifFrame { Image = bitmap });
                }

                return gif;
            }
        }
    }
}
