using DALTETEC.GARSALIX.Infrastructure.IO;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    public static class FileSystemIconHelper
    {
        /// <summary>
        /// Returns PNG bytes of the shell icon for key, or null on any failure. With
        /// SHGFI_USEFILEATTRIBUTES the file does not need to exist, so an extension is enough.
        /// </summary>
        public static byte[] GetByExtension(string key, IconSize iconSize)
        {
            byte[] retVal = null;

            try
            {
                // The uFlags to receive a shell-sized icon.
                uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

                if (IconSize.SmallIcon == iconSize)
                {
                    // ICON | USEFILEATTRIBUTES is 0x110 and has bit 0 clear, so adding 1 gives
                    // 0x111, which adds SHGFI_SMALLICON.
                    flags++;
                }
                // Create an instance of the SHFILEINFO structure.
                Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

                // Specify that Windows should check for an icon based on 
                // file type, and return the file's extension.
                // Request the icon's handle and add it to the SHFILEINFO structure.
                Shell32.SHGetFileInfo(key, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi,
                    Marshal.SizeOf(shfi), flags);

                // The icon handle is now in the shfi.hIcon structure member, and can
                // be extracted, drawn on-screen, or saved to file.

                System.Drawing.Image image = System.Drawing.Icon.FromHandle(new
                    IntPtr(shfi.hIcon)).ToBitmap();

                // Clean up.
                User32.DestroyIcon(new IntPtr(shfi.hIcon));

                // Runs only after the bitmap copy is made, so destroying the icon handle earlier
                // is fine.
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                    retVal = ms.ToArray();
                }

            }
            catch
            {

            }

            return retVal;
        }

        /// <summary>
        /// Same as GetByExtension, but with directory attributes, giving the folder icon.
        /// folderType is not read here.
        /// </summary>
        public static byte[] GetFolderIcon(IconSize iconSize, FolderType folderType, string folderPath = null)
        {
            byte[] retVal = null;

            try
            {
                // The uFlags to receive a shell-sized icon.
                uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

                if (IconSize.SmallIcon == iconSize)
                {
                    flags++;
                }
                // Create an instance of the SHFILEINFO structure.
                Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

                // Fall back to the temp root folder when no folder is given.
                if (string.IsNullOrWhiteSpace(folderPath) == true)
                {
                    folderPath = TempFolderHelper.GetTempRootFolderPath();
                }

                // FILE_ATTRIBUTE_DIRECTORY makes the shell return a folder icon for the path.
                Shell32.SHGetFileInfo(folderPath, Shell32.FILE_ATTRIBUTE_DIRECTORY, ref shfi,
                    Marshal.SizeOf(shfi), flags);

                // The icon handle is now in the shfi.hIcon structure member, and can
                // be extracted, drawn on-screen, or saved to file.

                System.Drawing.Image image = System.Drawing.Icon.FromHandle(new
                    IntPtr(shfi.hIcon)).ToBitmap();

                // Clean up.
                User32.DestroyIcon(new IntPtr(shfi.hIcon));

                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                    retVal = ms.ToArray();
                }

            }
            catch
            {

            }

            return retVal;
        }
    }
}
