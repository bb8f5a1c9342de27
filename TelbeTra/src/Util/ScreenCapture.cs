/*
 * Captures a rectangle of the screen, scales it to a requested size, and saves it as an image
 * file. GetDesktopImage does the capture and scaling; SaveDesktopScreenShot replaces any existing
 * file with the result and wraps any failure in a ScreenCaptureException.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Base;
using TelbeTra.Exceptions;

namespace TelbeTra.Util
{
    class ScreenCapture
    {
        /// <summary>
        /// Copies srcRect from screen coordinates into a bitmap of the same size, then draws it
        /// stretched onto a new bitmap of destSize, which the caller must dispose. For example, a
        /// 1920x1080 source with a destSize of 960x540 is halved on both axes.
        /// </summary>
        public static Bitmap GetDesktopImage(Rectangle srcRect, Size destSize)
        {
            //  get the image data
            Bitmap imgData = new Bitmap(srcRect.Width, srcRect.Height);
            using (Graphics g = Graphics.FromImage(imgData))
            {
                g.CopyFromScreen(srcRect.Left, srcRect.Top, 0, 0, new Size(srcRect.Width, srcRect.Height));
            }

            //  scale the image data
            Bitmap imgDataScaled = new Bitmap(destSize.Width, destSize.Height);
            using (Graphics g = Graphics.FromImage(imgDataScaled))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(imgData, 0, 0, destSize.Width, destSize.Height);
            }

            imgData.Dispose();
            return imgDataScaled;
        }

        public static void SaveDesktopScreenShot(Rectangle srcRect, Size destSize, string filename, ImageFormat format)
        {
            try
            {
                //  get the scaled image
                Bitmap bmp = GetDesktopImage(srcRect, destSize);

                try
                {
                    //  delete existing file
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    //  save the image
                    bmp.Save(filename, format);                        
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    bmp.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed delete or save, reaches the caller as a
                // ScreenCaptureException with the original as its inner exception.
                throw new ScreenCaptureException("Capture screen image failed", ex);
            }

        }
    }
}
