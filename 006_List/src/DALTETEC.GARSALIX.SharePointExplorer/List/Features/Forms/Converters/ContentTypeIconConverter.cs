/*
 * WPF value converter that picks an image for a content type shown in a form list. A folder
 * content type gets a large open-folder icon from the file system icon helper. Any other content
 * type gets a pack URI to an image embedded in the application assembly. Anything that is not a
 * content type gets null. Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.Infrastructure.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Converters
{
    public class ContentTypeIconConverter : IValueConverter
    {
        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var source = value as ISPContentType;

                if (source != null)
                {
                    if (source.IsFolderContentType)
                    {
                        return FileSystemIconHelper.GetFolderIcon(IconSize.Large, FolderType.Open, null);
                    }

                    if (source.IsDocumentContentType)
                    {
                        // The template URL is read here, but document content types still fall
                        // through to the same embedded image as every other non-folder type.
                        string documentTemplateUrl = source.DocumentTemplate;
                    }

                    // The two branches return different kinds of object, an icon object for
                    // folders and a Uri here, so the binding target must accept both.
                    return new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/Assets/Images/MenuNewItem.gif");
                }

                return null;
            }
            catch
            {
                // Any failure, such as the icon helper throwing, yields null, so the bound image
                // stays empty and nothing escapes into the binding engine.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
