using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities
{
    /// <summary>
    /// SharePoint's rules for the names and URLs of uploaded files and folders: which names are valid, and how an
    /// invalid name is mended (characters removed) or a too long one shortened.
    /// </summary>
    public class UploadPathUtility : IUploadPathUtility
    {
        /// <summary>
        /// Longest file or folder name SharePoint accepts.
        /// </summary>
        public const int MaxNameLength = 128;

        /// <summary>
        /// Longest server-relative URL (folders and name) SharePoint accepts.
        /// </summary>
        public const int MaxPathLength = 256;

        /// <summary>
        /// Characters SharePoint does not allow in file and folder names.
        /// </summary>
        public static readonly char[] InvalidNameCharacters = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };

        #region IUploadPathUtility Members

        /// <summary>
        /// A name is valid when it is not empty, holds none of the invalid characters nor two periods in a row, and
        /// neither starts nor ends with a period or a space.
        /// </summary>
        public bool ValidateName(IUploadContext uploadContext, IUploadItem uploadItem)
        {
            string name = uploadItem.Name;

            if (String.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // Single periods are legal, so two in a row is checked apart from the character list.
            if (name.IndexOfAny(InvalidNameCharacters) >= 0 || name.Contains(".."))
            {
                return false;
            }

            // A name may hold spaces and periods inside but not at either end.
            if (name.StartsWith(".") || name.EndsWith(".") || name.StartsWith(" ") || name.EndsWith(" "))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A path is valid when the name stays within <see cref="MaxNameLength"/> and the server-relative URL within
        /// <see cref="MaxPathLength"/> characters.
        /// </summary>
        public bool ValidatePath(IUploadContext uploadContext, IUploadItem uploadItem)
        {
            return uploadItem.Name.Length <= MaxNameLength && uploadItem.FileRef.Length <= MaxPathLength;
        }

        /// <summary>
        /// Removes the invalid characters from the name body and the prefix and suffix, turns runs of periods into one,
        /// and trims periods and spaces at both ends of the name body.
        /// </summary>
        /// <returns>True when the name is valid afterwards.</returns>
        public bool FixName(IUploadContext uploadContext, IUploadItem uploadItem)
        {
            // Prefix and suffix keep their outer periods and spaces; only the name body is
            // trimmed, so a suffix like ".docx" keeps its period.
            uploadItem.Prefix = RemoveInvalidCharacters(uploadItem.Prefix, false);
            uploadItem.Suffix = RemoveInvalidCharacters(uploadItem.Suffix, false);
            uploadItem.NameBody = RemoveInvalidCharacters(uploadItem.NameBody, true);

            // The name is checked again, so a body left empty or still failing a rule yields
            // false.
            return this.ValidateName(uploadContext, uploadItem);
        }

        /// <summary>
        /// Shortens the name body so that the name and the URL fit their limits.
        /// </summary>
        /// <returns>True when the path is valid afterwards; false when even an empty name body would not fit.</returns>
        public bool FixPath(IUploadContext uploadContext, IUploadItem uploadItem)
        {
            string nameBody = uploadItem.NameBody ?? String.Empty;
            // The larger overshoot wins. A 140-character name in a 250-character URL gives max(12,
            // -6) = 12 characters to cut.
            int excess = Math.Max(uploadItem.Name.Length - MaxNameLength, uploadItem.FileRef.Length - MaxPathLength);

            if (excess <= 0)
            {
                return true;
            }

            // Cutting this much would leave no name body.
            if (excess >= nameBody.Length)
            {
                return false;
            }

            // The cut may end on a period or space, which ValidateName rejects, so those are
            // trimmed as well; this only ever makes the body shorter.
            uploadItem.NameBody = nameBody.Substring(0, nameBody.Length - excess).TrimEnd(' ', '.');

            if (String.IsNullOrWhiteSpace(uploadItem.NameBody))
            {
                return false;
            }

            // Checked again against both limits.
            return this.ValidatePath(uploadContext, uploadItem);
        }

        #endregion

        #region Helper methods

        private static string RemoveInvalidCharacters(string value, bool isNameBody)
        {
            // Null and empty are returned as given.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder(value.Length);
            foreach (char c in value.Where(c => !InvalidNameCharacters.Contains(c)))
            {
                builder.Append(c);
            }

            // Periods collapse only after the invalid characters are gone. For example, "a.~.b"
            // becomes "a..b" and then "a.b"; in the other order "a..b" would remain.
            string result = Regex.Replace(builder.ToString(), @"\.{2,}", ".");

            if (isNameBody)
            {
                // Trimming follows the collapse, so ". .x.." ends as "x".
                result = result.Trim(' ', '.');
            }

            return result;
        }

        #endregion
    }
}
