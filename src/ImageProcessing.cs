/*
 * Converts planar YV12 frames into 32-bit ARGB bitmaps for analysis and snapshots. The whole frame
 * is first copied out of unmanaged memory. Each pixel is then computed into a managed array, which
 * is written row by row into the locked bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageProcessing
{
    public static class YV12
    {
        /// <summary>
        /// Converts a YV12 frame of the bitmap's size (the Y plane, then V, then U, each chroma
        /// plane a quarter of Y) into the bitmap as RGB (BT.601), holding the bitmap's lock.
        /// </summary>
        public static void DecodeYV12ToRGB(IntPtr buffer, Bitmap image)
        {
            // Locking the bitmap keeps two decodes into the same bitmap from interleaving; other
            // code waits only if it also locks on it.
            lock (image)
            {
                int width = image.Width;
                int height = image.Height;
                int size = width * height;
                // Y takes width*height bytes and V and U a quarter of that each, so 320x240 needs
                // 76800 + 2*19200 = 115200 bytes.
                byte[] yv12 = new byte[size * 3 / 2];
                Marshal.Copy(buffer, yv12, 0, yv12.Length);

                int[] pixels = new int[size];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // One chroma sample serves a 2x2 block: pixel (5,3) at width 320 reads
                        // chroma 1*160 + 2 = 162.
                        int chroma = (y / 2) * (width / 2) + x / 2;
                        double luma = yv12[y * width + x];
                        double v = yv12[size + chroma] - 128;
                        double u = yv12[size + size / 4 + chroma] - 128;
                        pixels[y * width + x] = Color.FromArgb(Clamp(luma + 1.402 * v), Clamp(luma - 0.344136 * u - 0.714136 * v), Clamp(luma + 1.772 * u)).ToArgb();
                    }
                }

                BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                    Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
                image.UnlockBits(data);
            }
        }

        /// <summary>
        /// Rounds, then limits to 0 to 255: 260.4 gives 255 and -3.6 gives 0.
        /// </summary>
        private static int Clamp(double value)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
