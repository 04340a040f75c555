using System;
using System.Drawing;

using Size = System.Windows.Size;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Utilities
{
    /// <summary>
    /// Converts sizes between device pixels and logical (96 DPI) units using the screen's DPI.
    /// </summary>
    public static class DpiHelper
    {
        private const double LogicalDpi = 96.0;

        private static double? dpiX;
        private static double? dpiY;

        /// <summary>
        /// Converts a logical size (96 DPI units) into device pixels.
        /// </summary>
        public static Size LogicalSizeToDevice(Size logicalSize)
        {
            EnsureDpi();
            return new Size(logicalSize.Width * dpiX.Value / LogicalDpi, logicalSize.Height * dpiY.Value / LogicalDpi);
        }

        /// <summary>
        /// Converts a size in device pixels into logical (96 DPI) units.
        /// </summary>
        public static Size DeviceSizeToLogical(Size deviceSize)
        {
            EnsureDpi();
            return new Size(deviceSize.Width * LogicalDpi / dpiX.Value, deviceSize.Height * LogicalDpi / dpiY.Value);
        }

        private static void EnsureDpi()
        {
            if (dpiX == null || dpiY == null)
            {
                double x = LogicalDpi;
                double y = LogicalDpi;
                try
                {
                    // the screen DPI is read through GDI+ on Windows; elsewhere the logical DPI stands
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            x = graphics.DpiX;
                            y = graphics.DpiY;
                        }
                    }
                }
                catch
                {
                    // no screen: keep the logical DPI
                }

                dpiX = x > 0 ? x : LogicalDpi;
                dpiY = y > 0 ? y : LogicalDpi;
            }
        }
    }
}
