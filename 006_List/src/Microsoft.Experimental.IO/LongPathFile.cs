/*
 * Performs file operations on paths that may exceed MAX_PATH by calling Win32 functions directly.
 * Each method first normalizes the path through LongPathCommon, then checks the native result and
 * turns a failure into an exception built from the last Win32 error. Open gets a raw handle from
 * CreateFile and wraps it in a FileStream. The shorter Open overloads default to no sharing, the
 * default buffer and no options.
 */
using System;
using System.Security;
using System.IO;
using Microsoft.Experimental.IO.Interop;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.Experimental.IO
{
  [SecurityCritical]
  public static class LongPathFile
  {
    public static bool Exists(string path)
    {
      bool isInvalid;
      // True only when LongPathCommon reports that the path exists and isInvalid comes back false.
      return LongPathCommon.Exists(path, out isInvalid) && !isInvalid;
    }

    /// <summary>
    /// Deletes specified file.
    /// </summary>
    /// <param name="path">File to be deleted, maybe > MAX_PATH.</param>
    [SecurityCritical]
    public static void Delete(string path)
    {
      var normalizedPath = LongPathCommon.NormalizeLongPath(path);
      if (!NativeMethods.DeleteFile(normalizedPath))
        throw LongPathCommon.GetExceptionFromLastWin32Error();
    }

    [SecurityCritical]
    public static void Move(string sourcePath, string destinationPath)
    {
      string src = LongPathCommon.NormalizeLongPath(sourcePath, "sourcePath");
      string dst = LongPathCommon.NormalizeLongPath(destinationPath, "destinationPath");

      if (!NativeMethods.MoveFile(src, dst))
        throw LongPathCommon.GetExceptionFromLastWin32Error();
    }

    [SecurityCritical]
    public static void Copy(string sourcePath, string destinationPath, bool overwrite)
    {
      string src = LongPathCommon.NormalizeLongPath(sourcePath, "sourcePath");
      string dst = LongPathCommon.NormalizeLongPath(destinationPath, "destinationPath");

      // CopyFile's last argument means fail if the destination exists, so it is the inverse of
      // overwrite.
      if (!NativeMethods.CopyFile(src, dst, !overwrite))
        throw LongPathCommon.GetExceptionFromLastWin32Error();
    }

    [SecurityCritical]
    public static FileStream Open(string path, FileMode mode, FileAccess access)
    {
      return Open(path, mode, access, FileShare.None, 0, FileOptions.None);
    }

    [SecurityCritical]
    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
    {
      return Open(path, mode, access, share, 0, FileOptions.None);
    }

    [SecurityCritical]
    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
    {
      // Zero, as passed by the shorter overloads, becomes a 1024-byte buffer.
      if (bufferSize == 0)
        bufferSize = 1024;

      var normalizedPath = LongPathCommon.NormalizeLongPath(path);

      var handle = GetFileHandle(normalizedPath, mode, access, share, options);
      // The asynchronous flag given to FileStream follows FileOptions.Asynchronous, which was also
      // passed to CreateFile, so stream and handle agree on overlapped I/O. For Append, the file
      // is opened or created and then the stream seeks to its end.
      var stream = new FileStream(handle, access, bufferSize, (options & FileOptions.Asynchronous) == FileOptions.Asynchronous);
      if (mode == FileMode.Append)
        stream.Seek(0, SeekOrigin.End);
      return stream;
    }

    [SecurityCritical]
    private static SafeFileHandle GetFileHandle(string normalizedPath, FileMode mode, FileAccess access, FileShare share, FileOptions options)
    {
      NativeMethods.EFileAccess underlyingAccess = GetUnderlyingAccess(access);
      // FileMode values match CreateFile's creation dispositions except Append, which has no Win32
      // counterpart and is sent as OpenOrCreate. Share and options are cast straight into the
      // Win32 flag arguments.
      SafeFileHandle handle = NativeMethods.CreateFile(
          normalizedPath, underlyingAccess, (uint) share,
          IntPtr.Zero, (uint) (mode == FileMode.Append ? FileMode.OpenOrCreate : mode), (uint) options, IntPtr.Zero);
      if (handle.IsInvalid)
        throw LongPathCommon.GetExceptionFromLastWin32Error();
      return handle;
    }

    /// <summary>
    /// Maps managed access to generic read and write rights; any value other than Read, Write or
    /// ReadWrite throws.
    /// </summary>
    private static NativeMethods.EFileAccess GetUnderlyingAccess(FileAccess access)
    {
      switch (access)
      {
        case FileAccess.Read:
          return NativeMethods.EFileAccess.GenericRead;

        case FileAccess.Write:
          return NativeMethods.EFileAccess.GenericWrite;

        case FileAccess.ReadWrite:
          return NativeMethods.EFileAccess.GenericRead | NativeMethods.EFileAccess.GenericWrite;

        default:
          throw new ArgumentOutOfRangeException("access");
      }
    }
  }
}
