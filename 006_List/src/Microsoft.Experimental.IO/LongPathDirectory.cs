/*
 * Lists the files or sub-folders of one folder through FindFirstFile and FindNextFile on a
 * \\?\-normalized search path, yielding full paths with the prefix removed, and tests whether a
 * path names an existing folder. Because EnumerateEntries is an iterator, the path is only
 * normalized and the search handle only opened when the caller starts iterating. The handle is
 * released when iteration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Microsoft.Experimental.IO.Interop;

namespace Microsoft.Experimental.IO
{
  /// <summary>
  /// Directory functions that accept paths longer than MAX_PATH.
  /// </summary>
  [SecurityCritical]
  public static class LongPathDirectory
  {
    /// <summary>
    /// False for files, missing paths and paths that cannot be normalized, rather than an
    /// exception.
    /// </summary>
    public static bool Exists(string path)
    {
      bool isDirectory;
      return LongPathCommon.Exists(path, out isDirectory) && isDirectory;
    }

    /// <summary>
    /// Enumerates the full paths of the sub-folders of a folder.
    /// </summary>
    [SecurityCritical]
    public static IEnumerable<string> EnumerateDirectories(string path)
    {
      return EnumerateEntries(path, "*", true, false);
    }

    /// <summary>
    /// Enumerates the full paths of the files of a folder.
    /// </summary>
    [SecurityCritical]
    public static IEnumerable<string> EnumerateFiles(string path)
    {
      return EnumerateEntries(path, "*", false, true);
    }

    /// <summary>
    /// Since this method yields, a null or empty path throws on the first MoveNext, not when
    /// EnumerateDirectories or EnumerateFiles is called.
    /// </summary>
    private static IEnumerable<string> EnumerateEntries(string path, string searchPattern, bool includeDirectories, bool includeFiles)
    {
      string normalizedPath = LongPathCommon.NormalizeLongPath(path);
      string normalizedSearch = Path.Combine(normalizedPath, searchPattern);

      NativeMethods.WIN32_FIND_DATA findData;
      using (SafeFindHandle handle = NativeMethods.FindFirstFile(normalizedSearch, out findData))
      {
        if (handle.IsInvalid)
        {
          int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
          // An empty match is not an error and yields nothing. Other codes, such as path not found
          // for a missing folder, are thrown.
          if (errorCode != NativeMethods.ERROR_FILE_NOT_FOUND && errorCode != NativeMethods.ERROR_NO_MORE_FILES)
            throw LongPathCommon.GetExceptionFromWin32Error(errorCode, "path");

          yield break;
        }

        do
        {
          bool isDirectory = (findData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
          // The "." and ".." entries that Windows returns for the folder itself and its parent are
          // skipped.
          if (isDirectory && (findData.cFileName == "." || findData.cFileName == ".."))
            continue;

          if ((isDirectory && includeDirectories) || (!isDirectory && includeFiles))
            yield return LongPathCommon.RemoveLongPathPrefix(Path.Combine(normalizedPath, findData.cFileName));
        }
        while (NativeMethods.FindNextFile(handle, out findData));

        // FindNextFile returning false is a normal end only with ERROR_NO_MORE_FILES; any other
        // code is a read failure and is thrown.
        int lastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        if (lastError != NativeMethods.ERROR_NO_MORE_FILES)
          throw LongPathCommon.GetExceptionFromWin32Error(lastError, "path");
      }
    }
  }
}
