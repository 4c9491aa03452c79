/*
 * Captures the whole virtual screen, across all monitors, to screenshot.png in the player service
 * log folder and keeps the previous capture as screenshot-prev.png. Execute grabs the bitmap and
 * rotates the old files through PushScreenshot. It then either saves at full size or scales the
 * image down to fit the requested size, keeping the aspect ratio. It reports success as a bool
 * instead of throwing.
 */
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.PlayerManagerLink;
using System.Drawing;
using System;
using System.Windows.Forms;
using static Logging;
using System.Drawing.Imaging;
using System.IO;
using ZalvaTro.Base;

namespace ZalvaTro.ContentPlayerShared
{
    internal class Screenshotter
    {
        public Screenshotter()
        {
        }

        public bool Execute(SizeI requestedSize)
        {
            bool result;
            try
            {
                var imgToResize = ScreenSnapshotUsingGdiPlus(SystemInformation.VirtualScreen);

                try
                {
                    // The old files are rotated before resizing and saving, so a failed save still
                    // leaves the previous capture moved to screenshot-prev.png.
                    PushScreenshot(out var screenshotPath);

                    // A zero or negative requested dimension means no limit on that side, and the
                    // image is never enlarged.
                    var makeSmaller = requestedSize.Width > 0 && requestedSize.Width < imgToResize.Width;
                    var makeShorter = requestedSize.Height > 0 && requestedSize.Height < imgToResize.Height;
                    if (!makeShorter && !makeSmaller)
                    {
                        imgToResize.Save(screenshotPath, ImageFormat.Png);
                    }
                    else
                    {
                        // Each intermediate side is the other side scaled by the same ratio: Width
                        // fits the requested height and Height fits the requested width.
                        var intermediate = new SizeI(
                            makeShorter ? (imgToResize.Width * requestedSize.Height) / imgToResize.Height : imgToResize.Width,
                            makeSmaller ? (imgToResize.Height * requestedSize.Width) / imgToResize.Width : imgToResize.Height);

                        SizeI target;
                        if (makeShorter && makeSmaller)
                        {
                            // If we had shrunk all the way to the height, will it fit in the desired width?
                            var shrinkWidth = requestedSize.Width < intermediate.Width;
                            // For a 3840x1080 screen and a 1280x720 request, intermediate is
                            // 2560x360; since 1280 < 2560, the target is 1280x360 and the width is
                            // the limit.
                            target = new SizeI(
                                shrinkWidth ? requestedSize.Width : intermediate.Width,
                                shrinkWidth ? intermediate.Height : requestedSize.Height);
                        }
                        else if (makeShorter)
                        {
                            // For example, 1920x1080 with only a height of 540 requested gives
                            // 960x540.
                            target = new SizeI(
                                intermediate.Width,
                                requestedSize.Height);
                        }
                        else
                        {
                            // makeSmaller
                            target = new SizeI(
                                requestedSize.Width,
                                intermediate.Height);
                        }

                        using var resized = new Bitmap(imgToResize, target.Width, target.Height);
                        resized.Save(screenshotPath, ImageFormat.Png);
                    }
                }
                finally
                {
                    // The capture is disposed even when rotating or saving throws; the outer catch
                    // then logs and returns false.
                    imgToResize.Dispose();
                }

                result = true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to capture screen shot.", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Copies the screen area rc, whose location can be negative on multi-monitor setups, into
        /// a new 32-bit bitmap that the caller must dispose.
        /// </summary>
        private static Bitmap ScreenSnapshotUsingGdiPlus(Rectangle rc)
        {
            //Create a new bitmap.
            var bmpScreenshot = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);

            // Create a graphics object from the bitmap.
            using (var gfxScreenshot = Graphics.FromImage(bmpScreenshot))
            {
                // Take the screenshot from the upper left corner to the right bottom corner.
                gfxScreenshot.CopyFromScreen(
                    rc.Location,
                    new Point(0, 0),
                    rc.Size,
                    CopyPixelOperation.SourceCopy);
            }

            return bmpScreenshot;
        }

        private void PushScreenshot(out string screenshotPath)
        {
            var outputDirectory = Paths.LocalContentPlayerServiceLogPath;
            screenshotPath = Path.Combine(outputDirectory, "screenshot.png");
            var screenshotPrevPath = Path.Combine(outputDirectory, "screenshot-prev.png");
            // File.Delete does not throw when the file is missing; the move can use clobber: false
            // because the previous file was just deleted.
            File.Delete(screenshotPrevPath);
            if (File.Exists(screenshotPath))
            {
                // Ignore file permissions, since this is in "user data" area, they belong to the current user
                IO.MoveFile(screenshotPath, screenshotPrevPath, clobber: false);
            }
        }
    }
}
