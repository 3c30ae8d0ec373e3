/*
 * xUnit tests for ImageProcessor and JpgImage: resizing stretches to an exact size, cropping
 * returns the given rectangle, compression picks the highest JPEG quality within a byte limit,
 * decoding yields the target size, and writing creates missing folders and keeps a .bak of a file
 * it overwrites. Inputs are seeded random-noise bitmaps, so encoded sizes repeat from run to run.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace LogonChanger
{
    public class ImageHelperTests
    {
        /// <summary>
        /// A fixed seed of 1 gives the same pixels every run, and noise makes JPEG output large and
        /// sensitive to quality, so byte limits actually bind.
        /// </summary>
        private static Bitmap NoisyBitmap(int width, int height)
        {
            var random = new Random(1);
            var bitmap = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return bitmap;
        }

        [Fact]
        public void ResizeStretchesToExactlyTheSize()
        {
            using (var source = new Bitmap(4, 2))
            {
                using (var g = Graphics.FromImage(source)) g.Clear(Color.Red);
                using (var resized = (Bitmap)ImageProcessor.resizeImage(source, new Size(9, 3)))
                {
                    Assert.Equal(new Size(9, 3), resized.Size);
                    // Pixel (4,1) lies inside the 9x3 result, and with a solid red source the test
                    // expects it to stay pure red after resampling.
                    Assert.Equal(Color.Red.ToArgb(), resized.GetPixel(4, 1).ToArgb());
                }
            }
        }

        [Fact]
        public void CropReturnsTheRectangle()
        {
            using (var source = new Bitmap(4, 4))
            {
                source.SetPixel(2, 1, Color.Blue);
                using (var cropped = (Bitmap)ImageProcessor.cropImage(source, new Rectangle(1, 1, 2, 3)))
                {
                    Assert.Equal(new Size(2, 3), cropped.Size);
                    // Source pixel (2,1) minus the crop origin (1,1) maps to (1,0) in the result.
                    Assert.Equal(Color.Blue.ToArgb(), cropped.GetPixel(1, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void CompressPicksTheHighestQualityThatFits()
        {
            // The limit is the size at quality 96: the search tries 98 and 97 last, both too big.
            var size = new Size(32, 32);
            long limit;
            using (var source = NoisyBitmap(32, 32))
            using (var resized = ImageProcessor.resizeImage(source, size))
            using (var encoded = new MemoryStream())
            {
                // Encodes the resized image at quality 96 and 24-bit colour; its byte count
                // becomes the limit, so compressToJpeg must land on 96 with exactly that size.
                var eParams = new EncoderParameters(2);
                eParams.Param[0] = new EncoderParameter(Encoder.Quality, 96L);
                eParams.Param[1] = new EncoderParameter(Encoder.ColorDepth, 24L);
                resized.Save(encoded, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.MimeType == "image/jpeg"), eParams);
                limit = encoded.Length;

                using (var jpg = ImageProcessor.compressToJpeg(source, size, limit))
                {
                    Assert.Equal(96, jpg.Quality);
                    Assert.Equal(limit, jpg.Size);
                }
            }
        }

        [Fact]
        public void ImageDecodesTheJpegAtTheTargetSize()
        {
            using (var source = NoisyBitmap(40, 30))
            using (var jpg = ImageProcessor.compressToJpeg(source, new Size(20, 10), 100000))
            using (var decoded = jpg.Image)
            {
                // RawFormat confirms the bytes decode as JPEG, and the size shows the stretch to
                // 20x10 ignores the 40x30 aspect ratio.
                Assert.Equal(ImageFormat.Jpeg, decoded.RawFormat);
                Assert.Equal(new Size(20, 10), decoded.Size);
            }
        }

        [Fact]
        public void WriteToFileCreatesTheFolderAndBacksUpOnlyAnExistingFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string path = Path.Combine(folder, "sub", "out.jpg");
            try
            {
                using (var source = NoisyBitmap(8, 8))
                using (var first = ImageProcessor.compressToJpeg(source, new Size(8, 8), 100000))
                using (var second = ImageProcessor.compressToJpeg(source, new Size(4, 4), 100000))
                {
                    first.WriteToFile(path, true);
                    // The first write finds no existing file, so no backup appears.
                    Assert.False(File.Exists(path + ".bak"));
                    second.WriteToFile(path, true);
                    // The second write overwrites, so the previous bytes must move to out.jpg.bak
                    // unchanged.
                    Assert.Equal(first.Stream.ToArray(), File.ReadAllBytes(path + ".bak"));
                    Assert.Equal(second.Stream.ToArray(), File.ReadAllBytes(path));
                }
            }
            finally
            {
                // Deletes the whole random temp folder, including the created sub directory.
                Directory.Delete(folder, true);
            }
        }
    }
}
