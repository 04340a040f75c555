using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// Finds the program Windows opens a file type with.
    /// </summary>
    public static class FileAssociationHelper
    {
        private const int ASSOCF_NONE = 0;
        private const int ASSOCSTR_EXECUTABLE = 2;
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref uint pcchOut);

        /// <summary>
        /// Gets the full path of the program associated with a file extension, when its path contains the given text
        /// (e.g. "Office" to accept only Microsoft Office programs).
        /// </summary>
        /// <param name="extension">The file extension, with its leading dot.</param>
        /// <param name="pathFilter">Text the program path must contain (case-insensitive); null or empty accepts any program.</param>
        /// <returns>The program path, or null when there is none or it does not match the filter.</returns>
        public static string GetAssociatedProgram(string extension, string pathFilter)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return null;
            }

            uint length = 0;
            if (AssocQueryString(ASSOCF_NONE, ASSOCSTR_EXECUTABLE, extension, null, null, ref length) != S_FALSE || length == 0)
            {
                return null;
            }

            var builder = new StringBuilder((int)length);
            if (AssocQueryString(ASSOCF_NONE, ASSOCSTR_EXECUTABLE, extension, null, builder, ref length) != S_OK)
            {
                return null;
            }

            string program = builder.ToString();
            if (!string.IsNullOrEmpty(pathFilter) && program.IndexOf(pathFilter, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }

            return program;
        }
    }
}
