/*
 * Declares the kernel32 file calls, Win32 error codes and find-data layout used for long-path file
 * work. Each import sets SetLastError, so after a call that fails, the caller reads the code with
 * Marshal.GetLastWin32Error and compares it with the constants here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.Experimental.IO.Interop
{
  /// <summary>
  /// kernel32 file functions in their Unicode form, which accept "\\?\" paths longer than MAX_PATH.
  /// </summary>
  internal static class NativeMethods
  {
    internal const int ERROR_FILE_NOT_FOUND = 0x2;
    internal const int ERROR_PATH_NOT_FOUND = 0x3;
    internal const int ERROR_ACCESS_DENIED = 0x5;
    internal const int ERROR_INVALID_DRIVE = 0xF;
    internal const int ERROR_NO_MORE_FILES = 0x12;
    internal const int ERROR_INVALID_NAME = 0x7B;
    internal const int ERROR_ALREADY_EXISTS = 0xB7;
    internal const int ERROR_FILENAME_EXCED_RANGE = 0xCE;
    internal const int ERROR_DIRECTORY = 0x10B;
    internal const int ERROR_OPERATION_ABORTED = 0x3E3;
    /// <summary>
    /// GetFileAttributes is declared to return int, so its failure value 0xFFFFFFFF arrives as -1.
    /// </summary>
    internal const int INVALID_FILE_ATTRIBUTES = -1;

    /// <summary>
    /// Both sizes are in characters and size the inline string buffers of WIN32_FIND_DATA: the long
    /// name and the short 8.3 name.
    /// </summary>
    internal const int MAX_PATH = 260;
    internal const int MAX_ALTERNATE = 14;

    /// <summary>
    /// The values combine as flags in dwDesiredAccess. The type is uint because GenericRead uses
    /// the top bit, which does not fit in int.
    /// </summary>
    [Flags]
    internal enum EFileAccess : uint
    {
      GenericRead = 0x80000000,
      GenericWrite = 0x40000000,
      GenericExecute = 0x20000000,
      GenericAll = 0x10000000,
    }

    /// <summary>
    /// Sequential layout with Unicode lets the ByValTStr fields marshal as inline UTF-16 arrays of
    /// the W structure, so the field order must stay as it is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WIN32_FIND_DATA
    {
      internal System.IO.FileAttributes dwFileAttributes;
      internal System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
      internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
      internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
      /// <summary>
      /// The size is split into two parts: high * 4294967296 + low. A low part of 2^31 or more
      /// reads negative here and must be taken as uint when the two are combined.
      /// </summary>
      internal int nFileSizeHigh;
      internal int nFileSizeLow;
      internal int dwReserved0;
      internal int dwReserved1;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
      internal string cFileName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
      internal string cAlternate;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

    /// <summary>
    /// With failIfExists false, an existing destination is overwritten.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CopyFile(string src, string dst, [MarshalAs(UnmanagedType.Bool)] bool failIfExists);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool MoveFile(string lpPathNameFrom, string lpPathNameTo);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool DeleteFile(string lpFileName);

    /// <summary>
    /// Further entries come from FindNextFile on the same handle. When it returns false with
    /// ERROR_NO_MORE_FILES, the listing is complete.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFindHandle FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FindNextFile(SafeFindHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool FindClose(IntPtr hFindFile);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int GetFileAttributes(string lpFileName);

    /// <summary>
    /// The call returns 0 on failure. If the buffer is too small, it returns the length needed,
    /// terminator included, and the caller must call again with at least that capacity.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern uint GetFullPathName(string lpFileName, uint nBufferLength, System.Text.StringBuilder lpBuffer, IntPtr mustBeNull);
  }
}
