using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef
{
    /// <summary>
    /// The RECT structure defines the coordinates of the upper-left and lower-right corners of a rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Gets or sets the x-coordinate of the upper-left corner.
        /// </summary>
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the upper-left corner.
        /// </summary>
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the lower-right corner.
        /// </summary>
        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the lower-right corner.
        /// </summary>
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// Gets or sets the width; setting it moves the right edge.
        /// </summary>
        public int Width
        {
            get { return right - left; }
            set { right = left + value; }
        }

        /// <summary>
        /// Gets or sets the height; setting it moves the bottom edge.
        /// </summary>
        public int Height
        {
            get { return bottom - top; }
            set { bottom = top + value; }
        }
    }
}
