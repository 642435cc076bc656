/*
 * Makes the small artwork image kept in the library: the picture scaled down (never up) to fit
 * the given size, as JPEG.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxleLia.Helpers
{
    public static class ImageExtensions
    {
        public static byte[] GetCompressedBytes(this byte[] imageBytes, int maxWidth, int maxHeight)
        {
            using (var input = new MemoryStream(imageBytes))
            {
                // OnLoad reads the whole image before the input stream is disposed at the end of
                // the using block. Only the first frame is used.
                var decoder = BitmapDecoder.Create(input, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                BitmapSource image = decoder.Frames[0];

                // The smaller ratio fits both limits and keeps the aspect ratio. For example,
                // 1000×500 into 300×300 gives min(0.3, 0.6) = 0.3, so the result is 300×150. The
                // cap at 1.0 leaves smaller images at their size.
                var scale = Math.Min(1.0, Math.Min((double)maxWidth / image.PixelWidth, (double)maxHeight / image.PixelHeight));
                if (scale < 1.0)
                {
                    image = new TransformedBitmap(image, new ScaleTransform(scale, scale));
                }

                // The image is re-encoded as JPEG even when it is not scaled.
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));

                using (var output = new MemoryStream())
                {
                    encoder.Save(output);
                    return output.ToArray();
                }
            }
        }
    }
}
