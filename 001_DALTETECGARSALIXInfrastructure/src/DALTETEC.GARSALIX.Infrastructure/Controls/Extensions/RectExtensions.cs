using System;
using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Extensions
{
    /// <summary>
    /// Converts rectangles between WPF logical units (1/96 inch) and device pixels at the system DPI.
    /// </summary>
    public static class RectExtensions
    {
        private static Matrix transformToDevice;
        private static Matrix transformFromDevice;
        private static bool isDpiKnown;

        /// <summary>
        /// Converts a rectangle in logical units to device pixels.
        /// </summary>
        public static Rect LogicalToDeviceUnits(this Rect logicalRect)
        {
            EnsureDpi();
            Rect result = logicalRect;
            result.Transform(transformToDevice);
            return result;
        }

        /// <summary>
        /// Converts a rectangle in device pixels to logical units.
        /// </summary>
        public static Rect DeviceToLogicalUnits(this Rect deviceRect)
        {
            EnsureDpi();
            Rect result = deviceRect;
            result.Transform(transformFromDevice);
            return result;
        }

        private static void EnsureDpi()
        {
            if (isDpiKnown)
            {
                return;
            }

            double dpiX, dpiY;
            using (System.Drawing.Graphics screen = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = screen.DpiX;
                dpiY = screen.DpiY;
            }

            transformToDevice = new Matrix(dpiX / 96.0, 0, 0, dpiY / 96.0, 0, 0);
            transformFromDevice = new Matrix(96.0 / dpiX, 0, 0, 96.0 / dpiY, 0, 0);
            isDpiKnown = true;
        }
    }
}
