/*
 * Exports an Outlook item as one self-contained HTML file. It has Outlook save a copy of the item
 * as export.html in the target's folder, strips conditional-comment blocks from that markup, and
 * swaps references to the companion files folder for inline base64 data URIs. The result is
 * written to the target path using the charset declared in the saved page. SaveAsWebPage routes
 * the work through the dispatcher, and SaveAsWebPageCore holds a static lock because every export
 * in a folder reuses the fixed export.html name and scans for the first subfolder. Errors inside
 * the export are logged rather than rethrown.
 */
namespace DALTETEC.GARSALIX.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Interop;

    using DALTETEC.GARSALIX.Infrastructure;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.Threading;


    public static class HtmlUtility
    {
        #region Fields

        /// <summary>
        /// Shared by every call, so only one export runs at a time across threads; two concurrent
        /// exports into one folder would overwrite each other's export.html and files folder.
        /// </summary>
        private static object syncLock = new object();

        #endregion


        #region Static Voids

        public static void SaveAsWebPage(OutlookItem outlookItem, string filePath)
        {
            DispatcherHelper.CurrentDispatcher.Invoke(new Action(() =>
            {
                // The item and path captured by the lambda are passed unchanged to the locked core
                // method.
                HtmlUtility.SaveAsWebPageCore(outlookItem, filePath);
            }));
        }

        public static void SaveAsWebPageCore(OutlookItem outlookItem, string filePath)
        {
            lock (HtmlUtility.syncLock)
            {
                string exportDirectoryPath = Path.GetDirectoryName(filePath);

                // The intermediate page always has the same name and sits beside filePath, so the
                // final file and the saved page share a folder.
                string exportFilePath = Path.Combine(exportDirectoryPath, "export.html");

                try
                {
                    // The item is reopened by entry id and only that copy is saved and disposed;
                    // the original outlookItem is used again only by EmbedImages.
                    using (OutlookItem outlookItemCopy = OutlookItem.FromEntryId(outlookItem.GetEntryId()))
                    {
                        outlookItemCopy.SaveAs(exportFilePath, true);
                    }

                    DirectoryInfo exportFilesDirectoryInfo = null;

                    // The first subfolder of the export folder is taken as the files folder. If
                    // the folder already holds other subfolders, whichever GetDirectories lists
                    // first is used, so the target folder should hold nothing but this export.
                    DirectoryInfo[] exportDirectoryInfos = new DirectoryInfo(exportDirectoryPath).GetDirectories();

                    if (exportDirectoryInfos.Length > 0)
                    {
                        exportFilesDirectoryInfo = exportDirectoryInfos[0];
                    }

                    // Without a files folder the export stops here; the outer catch logs it and
                    // filePath is not written.
                    if (exportFilesDirectoryInfo == null || !exportFilesDirectoryInfo.Exists)
                    {
                        throw new DirectoryNotFoundException("exportFilesDirectory");
                    }

                    // The same encoding is used to read the saved page and to write the final one,
                    // so its characters survive the round trip; it falls back to UTF-8 when no
                    // charset is found.
                    Encoding encoding = HtmlUtility.GetEncoding(exportFilePath);

                    string html = File.ReadAllText(exportFilePath, encoding);

                    // Fallback copy: if any step of the stripping below throws, the catch restores
                    // this untouched markup instead of keeping a half-edited string.
                    string comparisonHtml = html;

                    int removeBeginIndex = -1;

                    int offset = 0;

                    try
                    {
                        // Finds each "<!--[if" opener, ignoring case, from offset onward. Because
                        // the else branch removes each block it finds, the next search finds the
                        // next remaining opener.
                        while ((removeBeginIndex = html.IndexOf("<!--[if", offset, StringComparison.OrdinalIgnoreCase)) > -1)
                        {
                            if (html.IndexOf("<![if !vml]>", removeBeginIndex, StringComparison.InvariantCulture) == removeBeginIndex)
                            {
                                offset = html.IndexOf("<![endif]-->", removeBeginIndex, StringComparison.InvariantCulture);
                            }
                            else
                            {
                                // Removes from the opener through the end of the first
                                // "<![endif]-->" in the whole string. Example: in "a<!--[if gte
                                // mso 9]>x<![endif]-->b" the opener is at 1 and the terminator at
                                // 21, so count is 21 + 12 - 1 = 32 and "ab" remains.
                                html = html.Remove(removeBeginIndex, html.IndexOf("<![endif]-->", StringComparison.OrdinalIgnoreCase) + "<![endif]-->".Length - removeBeginIndex);
                            }
                        }

                        // Strips the leftover downlevel markers but keeps the markup between them.
                        html = html.Replace("<![if !vml]>", string.Empty);
                        html = html.Replace("<![endif]-->", string.Empty);
                        html = html.Replace("<![endif]>", string.Empty);
                    }
                    catch
                    {
                        html = comparisonHtml;
                    }

                    // Rewrites every reference into the files folder; html is passed by ref and
                    // reassigned with each replacement.
                    HtmlUtility.EmbedImages(outlookItem, exportFilesDirectoryInfo, ref html);

                    // export.html and the files folder are not deleted here and remain beside the
                    // output.
                    File.WriteAllText(filePath, html, encoding);
                }
                catch (Exception ex)
                {
                    // Failures in the Outlook save, the folder lookup, reading, stripping setup or
                    // writing all end here and are logged at high priority; filePath may then be
                    // absent or stale.
                    Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }
        }

        #endregion

        #region Static Functions

        /// <summary>
        /// Scans the saved page line by line for the first usable "charset=" value and returns that
        /// encoding, or UTF-8 when none is found or the file cannot be read.
        /// </summary>
        private static Encoding GetEncoding(string exportFilePath)
        {
            Encoding encoding = null;

            StreamReader streamReader = null;

            try
            {
                streamReader = new StreamReader(exportFilePath);

                string line = streamReader.ReadLine();

                while (line != null)
                {
                    int index = line.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);

                    if (index > -1)
                    {
                        try
                        {
                            string charset = string.Empty;

                            // A "charset=" at the very start of a line is skipped, and the scan
                            // moves on to the next line.
                            if (index > 0)
                            {
                                // Copies from "charset=" up to the next quote or space. For
                                // example, text=html; charset=windows-1252" yields
                                // "charset=windows-1252", which becomes "windows-1252" below. For
                                // charset="utf-8" the copy stops at the opening quote and leaves
                                // an empty name.
                                for (int i = index; i < line.Length; i++)
                                {
                                    char character = line[i];

                                    if (character == '"' || character == ' ')
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        charset += character;
                                    }
                                }

                                charset = charset.Replace("charset=", string.Empty);

                                if (charset.StartsWith("\""))
                                {
                                    charset = charset.Remove(0, 1);
                                }

                                // An unknown or empty name throws; the empty catch swallows it,
                                // encoding stays null and the next line is read. A valid name
                                // exits the whole scan through the break.
                                encoding = Encoding.GetEncoding(charset);
                                break;
                            }
                        }
                        catch { }
                    }

                    if (encoding == null)
                    {
                        line = streamReader.ReadLine();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }

            // Reached when no line gave a usable name or the read failed.
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            return encoding;
        }

        /// <summary>
        /// Each file in the files folder is matched under three spellings. For a folder C:\out\pics
        /// holding img1.png these are the full file URL from UrlFromPath, "/pics/img1.png" and
        /// "pics/img1.png". Each spelling found in html is replaced.
        /// </summary>
        private static void EmbedImages(OutlookItem outlookItem, DirectoryInfo exportFilesDirectoryInfo, ref string html)
        {
            string urlFromPath = HtmlUtility.NativeMethods.UrlFromPath(exportFilesDirectoryInfo.FullName);

            // Keeps only the last URL segment of the folder, for example "/pics".
            urlFromPath = urlFromPath.Remove(0, urlFromPath.LastIndexOf("/"));

            // Creates or empties editdata.mso before the listing, so that name is always among the
            // files and its references are stripped below.
            File.WriteAllText(exportFilesDirectoryInfo.FullName + "/editdata.mso", string.Empty);

            FileInfo[] fileInfos = exportFilesDirectoryInfo.GetFiles();

            foreach (FileInfo fileInfo in fileInfos)
            {
                try
                {
                    string filePath = fileInfo.FullName;

                    string shortFilePath = HtmlUtility.NativeMethods.UrlFromPath(filePath);

                    string productFilePath = urlFromPath + shortFilePath.Remove(0, shortFilePath.LastIndexOf("/"));

                    string urlWithRoot = productFilePath;

                    if (urlWithRoot.StartsWith("/"))
                    {
                        urlWithRoot = urlWithRoot.Remove(0, 1);
                    }

                    // For these four names the references are deleted rather than embedded. Longer
                    // spellings are replaced before shorter ones because each shorter spelling is
                    // a substring of the longer, and replacing it first would break the longer
                    // matches.
                    if (fileInfo.Name.Equals("colorschememapping.xml") ||
                        fileInfo.Name.Equals("filelist.xml") ||
                        fileInfo.Name.Equals("themedata.thmx") ||
                        fileInfo.Name.Equals("editdata.mso"))
                    {
                        if (html.Contains(shortFilePath))
                        {
                            html = html.Replace(shortFilePath, string.Empty);
                        }

                        if (html.Contains(productFilePath))
                        {
                            html = html.Replace(productFilePath, string.Empty);
                        }

                        if (html.Contains(urlWithRoot))
                        {
                            html = html.Replace(urlWithRoot, string.Empty);
                        }
                    }
                    else
                    {
                        if (html.Contains(shortFilePath))
                        {
                            // Every other file is inlined as a data URI, in the same longest-first
                            // order.
                            html = html.Replace(shortFilePath, HtmlUtility.MakeImageSrcData(filePath));
                        }

                        if (html.Contains(productFilePath))
                        {
                            html = html.Replace(productFilePath, HtmlUtility.MakeImageSrcData(filePath));
                        }

                        if (html.Contains(urlWithRoot))
                        {
                            html = html.Replace(urlWithRoot, HtmlUtility.MakeImageSrcData(filePath));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged at low priority and the loop continues with
                    // the next file.
                    Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
                }
            }
        }

        private static string MakeImageSrcData(string filePath)
        {
            // The MIME type is fixed to image/png for every file; the payload is the raw file
            // bytes in base64 with no line breaks.
            return "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(filePath), Base64FormattingOptions.None);
        }

        #endregion


        #region NativeMethod

        /// <summary>
        /// Wraps the shlwapi UrlCreateFromPath call that turns a local path into a file URL, so
        /// EmbedImages can match the spellings the saved page uses.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
            private static extern int UrlCreateFromPath([In] string path, [Out] StringBuilder url, [In, Out] ref uint urlLength, [In] uint reserved);

            internal static string UrlFromPath(string filepath)
            {
                // The buffer holds 2083 characters. The length is passed by ref so the API can
                // report what it wrote, but that value and the call's return code are not read
                // back.
                uint maxUrlLength = 2083u;

                var urlStringBuilder = new StringBuilder((int)maxUrlLength);

                HtmlUtility.NativeMethods.UrlCreateFromPath(filepath, urlStringBuilder, ref maxUrlLength, 0);

                return urlStringBuilder.ToString();
            }
        }
        #endregion
    }
}
