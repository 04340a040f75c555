using System;
using System.Drawing;
using System.Windows.Forms;

namespace DALTETEC.GARSALIX.Outlook.Ribbon
{
	/// <summary>
	/// The class derives from AxHost only to reach its protected static picture conversions. Its
	/// constructor is private and never called, so the empty CLSID is never used.
	/// </summary>
	internal class RibbonImageConverter : AxHost
	{
		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		private RibbonImageConverter()
			: base(string.Empty)
		{
		}

		#endregion

		#region " Methods "

		/// <summary>
		/// Convert an image to a picture disp object
		/// </summary>
		/// <param name="image">Image.</param>
		/// <returns>Picture disp object.</returns>
		public static stdole.IPictureDisp ImageToPictureDisp(Image image)
		{
			return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
		}

		/// <summary>
		/// Convert an icon to a picture disp object
		/// </summary>
		/// <param name="icon">Icon.</param>
		/// <returns>Picture disp object.</returns>
		public static stdole.IPictureDisp IconToPictureDisp(Icon icon)
		{
			// The icon is first drawn into a bitmap, because the conversion takes an Image.
			return ImageToPictureDisp(icon.ToBitmap());
		}

		/// <summary>
		/// Convert a picture disp object to an image object
		/// </summary>
		/// <param name="picture">Picture disp object.</param>
		/// <returns>Image.</returns>
		public static Image PictureDispToImage(stdole.IPictureDisp picture)
		{
			return AxHost.GetPictureFromIPicture(picture);
		}

		#endregion
	}
}
