using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace LogonChanger
{
    /// <summary>
    /// Helpers return new images; the caller owns and disposes them.
    /// </summary>
    public class ImageProcessor
    {
        public static Image resizeImage(Image imgToResize, Size size)
        {
            // The source is stretched to exactly this size, so a different aspect ratio distorts
            // it.
            Image b = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(imgToResize, 0, 0, size.Width, size.Height);
            }
            return b;
        }

        public static Image cropImage(Image img, System.Drawing.Rectangle cropArea)
        {
            Bitmap bmpImage = new Bitmap(img);
            Image result = bmpImage.Clone(cropArea, img.PixelFormat);
            bmpImage.Dispose();
            return result;
        }

        public static JpgImage compressToJpeg(System.Drawing.Image image, System.Drawing.Size targetDimension, long targetSizeBytes)
        {
            JpgImage startImage, bestSizedImage;
            startImage = new JpgImage();
            bestSizedImage = new JpgImage();
            int q, s;

            // Returns null when no JPEG encoder is installed.
            ImageCodecInfo jpgEncoder = getEncoderInfo("image/jpeg");
            if (jpgEncoder == null) return null;

            // Binary search on quality: q is the lowest quality seen that overshoots the limit (or
            // 100), s the highest that fits (or 0).
            q = 100; // start quality value
            s = 0; // lower bound

            using (var imageResized = ImageProcessor.resizeImage(image, targetDimension))
            {
                startImage.Quality = q;
                // Runs until two consecutive tries differ by at most one quality step, and while
                // both are too big once one has fitted, until s is encoded again. From 100 and 0
                // the tries go 50, then 75 if 50 fits or 25 if not, about seven encodes in all.
                while (Math.Abs(bestSizedImage.Quality - startImage.Quality) > 1 ||
                       (bestSizedImage.Size > targetSizeBytes && startImage.Size > targetSizeBytes && s > 0))
                {
                    // The first pass disposes the empty placeholder and keeps the unencoded
                    // quality-100 entry, whose Size is 0.
                    bestSizedImage.Dispose();
                    bestSizedImage = startImage;

                    startImage = new JpgImage
                    {
                        Quality = s + (q - s) / 2
                    };

                    EncoderParameters eParams = new EncoderParameters(2);
                    eParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)startImage.Quality);
                    // Forces 24-bit colour so the size depends only on quality.
                    eParams.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 24L);
                    imageResized.Save(startImage.Stream, jpgEncoder, eParams);
                    eParams.Dispose();

                    // is the file still to big?
                    if (startImage.Size > targetSizeBytes)
                    {
                        q = startImage.Quality;
                    }
                    else
                    {
                        s = startImage.Quality;
                    }
                }
            }
            // choose the file which is the closest to target sizes but not exceeds the target size
            if ((targetSizeBytes >= startImage.Size) && (startImage.Size > bestSizedImage.Size) || // both values fit the target size but startImage is bigger than best
                (bestSizedImage.Size > targetSizeBytes) && (targetSizeBytes >= startImage.Size))   // best is bigger than target but startImage fits
            {
                bestSizedImage.Dispose();
                return startImage;
            }
            else
            {
                startImage.Dispose();
                return bestSizedImage;
            }
        }

        private static ImageCodecInfo getEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
    }
}
