/*
 * Loads an image, optionally crops it, compresses it to a JPEG of the given width and height under
 * a byte limit, writes the result and prints its decoded size, quality and byte count.
 */
using System;
using System.Drawing;

namespace LogonChanger
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 5 && args.Length != 9)
            {
                Console.WriteLine("usage: Example.exe <image> <out.jpg> <width> <height> <maxBytes> [<x> <y> <cropWidth> <cropHeight>]");
                return;
            }
            Image image = Image.FromFile(args[0]);
            if (args.Length == 9)
            {
                // The crop yields a separate image, so the source is disposed and replaced; the
                // using below then disposes the cropped one.
                Image cropped = ImageProcessor.cropImage(image, new Rectangle(int.Parse(args[5]), int.Parse(args[6]), int.Parse(args[7]), int.Parse(args[8])));
                image.Dispose();
                image = cropped;
            }
            using (image)
            using (JpgImage jpg = ImageProcessor.compressToJpeg(image, new Size(int.Parse(args[2]), int.Parse(args[3])), long.Parse(args[4])))
            using (Image readBack = jpg.Image)
            {
                jpg.WriteToFile(args[1], true);
                Console.WriteLine("{0} {1}x{2} quality {3} {4} bytes", args[1], readBack.Width, readBack.Height, jpg.Quality, jpg.Size);
            }
        }
    }
}
