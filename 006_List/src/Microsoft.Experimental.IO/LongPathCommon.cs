/*
 * Turns a relative or absolute path into a full path with the \\?\ prefix (or \\?\UNC\ for network
 * paths), which the Unicode Win32 file functions accept beyond MAX_PATH, and strips that prefix
 * again from paths handed back to callers. It also tests whether a path exists through
 * GetFileAttributes and maps Win32 error codes to the matching .NET exceptions. Failures in
 * NormalizeLongPath and in later native calls go through GetExceptionFromWin32Error, so callers
 * see FileNotFoundException, DirectoryNotFoundException and similar exceptions instead of raw
 * codes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Experimental.IO.Interop;

namespace Microsoft.Experimental.IO
{
  /// <summary>
  /// Path normalization and error mapping shared by <see cref="LongPathFile"/> and <see cref="LongPathDirectory"/>.
  /// </summary>
  internal static class LongPathCommon
  {
    internal const string LongPathPrefix = @"\\?\";
    internal const string UncLongPathPrefix = @"\\?\UNC\";

    /// <summary>
    /// Makes a full path with the "\\?\" prefix, so that the Unicode Win32 functions take it beyond MAX_PATH.
    /// </summary>
    internal static string NormalizeLongPath(string path)
    {
      return NormalizeLongPath(path, "path");
    }

    internal static string NormalizeLongPath(string path, string parameterName)
    {
      if (path == null)
        throw new ArgumentNullException(parameterName);

      if (path.Length == 0)
        throw new ArgumentException("The path is empty.", parameterName);

      // A path that already carries the prefix is returned unchanged, so no full-path resolution
      // is done on it.
      if (path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
        return path;

      // The first call tries a buffer the size of the input. When the buffer is too small,
      // GetFullPathName returns the size it needs, including the terminating null. For example,
      // "a.txt" in C:\work needs 13 characters plus the null, so 14 > 6, the capacity grows to 14
      // and the call is repeated.
      var buffer = new StringBuilder(path.Length + 1);
      uint length = NativeMethods.GetFullPathName(path, (uint)buffer.Capacity, buffer, IntPtr.Zero);
      if (length > buffer.Capacity)
      {
        buffer.Capacity = (int)length;
        length = NativeMethods.GetFullPathName(path, length, buffer, IntPtr.Zero);
      }

      // Zero means the second or only call failed, and the thread's last Win32 error becomes the
      // exception.
      if (length == 0)
        throw GetExceptionFromLastWin32Error(parameterName);

      string fullPath = buffer.ToString();
      // "\\server\share\x" becomes "\\?\UNC\server\share\x": the two leading backslashes are
      // dropped because the prefix already supplies them.
      if (fullPath.StartsWith(@"\\", StringComparison.Ordinal))
        return UncLongPathPrefix + fullPath.Substring(2);

      return LongPathPrefix + fullPath;
    }

    /// <summary>
    /// Takes the "\\?\" prefix off a normalized path.
    /// </summary>
    internal static string RemoveLongPathPrefix(string normalizedPath)
    {
      // The UNC prefix must be tested first, since it also starts with \\?\. In the other order,
      // "\\?\UNC\server\x" would come back as "UNC\server\x".
      if (normalizedPath.StartsWith(UncLongPathPrefix, StringComparison.Ordinal))
        return @"\\" + normalizedPath.Substring(UncLongPathPrefix.Length);

      if (normalizedPath.StartsWith(LongPathPrefix, StringComparison.Ordinal))
        return normalizedPath.Substring(LongPathPrefix.Length);

      return normalizedPath;
    }

    /// <summary>
    /// Gives false instead of throwing for a null, empty or over-long path and for a failed
    /// GetFileAttributes, including access denied. isDirectory stays false in every case that
    /// returns false.
    /// </summary>
    internal static bool Exists(string path, out bool isDirectory)
    {
      isDirectory = false;

      string normalizedPath;
      if (!TryNormalizeLongPath(path, out normalizedPath))
        return false;

      FileAttributes attributes;
      if (TryGetFileAttributes(normalizedPath, out attributes) != 0)
        return false;

      isDirectory = (attributes & FileAttributes.Directory) == FileAttributes.Directory;
      return true;
    }

    /// <summary>
    /// Returns 0 on success, otherwise the Win32 error code, with attributes set to zero.
    /// </summary>
    internal static int TryGetFileAttributes(string normalizedPath, out FileAttributes attributes)
    {
      int value = NativeMethods.GetFileAttributes(normalizedPath);
      if (value == NativeMethods.INVALID_FILE_ATTRIBUTES)
      {
        attributes = 0;
        return Marshal.GetLastWin32Error();
      }

      attributes = (FileAttributes)value;
      return 0;
    }

    internal static Exception GetExceptionFromLastWin32Error()
    {
      return GetExceptionFromLastWin32Error("path");
    }

    internal static Exception GetExceptionFromLastWin32Error(string parameterName)
    {
      return GetExceptionFromWin32Error(Marshal.GetLastWin32Error(), parameterName);
    }

    internal static Exception GetExceptionFromWin32Error(int errorCode, string parameterName)
    {
      // Win32Exception supplies the system's message text for the code.
      string message = new System.ComponentModel.Win32Exception(errorCode).Message;

      switch (errorCode)
      {
        case NativeMethods.ERROR_FILE_NOT_FOUND:
          return new FileNotFoundException(message);

        case NativeMethods.ERROR_PATH_NOT_FOUND:
          return new DirectoryNotFoundException(message);

        case NativeMethods.ERROR_ACCESS_DENIED:
          return new UnauthorizedAccessException(message);

        case NativeMethods.ERROR_FILENAME_EXCED_RANGE:
          return new PathTooLongException(message);

        case NativeMethods.ERROR_INVALID_DRIVE:
          return new DriveNotFoundException(message);

        case NativeMethods.ERROR_OPERATION_ABORTED:
          return new OperationCanceledException(message);

        // An invalid name is the only case that names the offending argument.
        case NativeMethods.ERROR_INVALID_NAME:
          return new ArgumentException(message, parameterName);

        default:
          // Codes not listed above become a plain IOException.
          return new IOException(message, Marshal.GetHRForLastWin32Error());
      }
    }

    /// <summary>
    /// Only ArgumentException, which also covers ArgumentNullException and the invalid-name
    /// mapping, and PathTooLongException are swallowed; other mapped exceptions still propagate to
    /// Exists.
    /// </summary>
    private static bool TryNormalizeLongPath(string path, out string result)
    {
      try
      {
        result = NormalizeLongPath(path);
        return true;
      }
      catch (ArgumentException)
      {
      }
      catch (PathTooLongException)
      {
      }

      result = null;
      return false;
    }
  }
}
