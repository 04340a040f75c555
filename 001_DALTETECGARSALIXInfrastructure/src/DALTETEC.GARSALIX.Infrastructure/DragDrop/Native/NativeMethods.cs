/*
 * Declares the ole32 structured storage pieces that turn a dropped IStorage into bytes.
 * CreateILockBytesOnHGlobal makes a byte array object backed by global memory.
 * StgCreateDocfileOnILockBytes builds a compound file over it, using the STGM flags below. A
 * source storage can then CopyTo that file, and the byte array object's Stat and ReadAt read the
 * result back. Both imports use PreserveSig = false, so a failing HRESULT surfaces as an exception
 * and the returned interface is the native out value.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop.Native
{
    /// <summary>
    /// OLE structured storage interop (ole32) used to copy an IStorage drop medium into memory.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Access and creation mode bits that are OR-ed into a grfMode argument; for example
        /// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE is 0x1012.
        /// </summary>
        public const int STGM_READWRITE = 0x00000002;
        public const int STGM_SHARE_EXCLUSIVE = 0x00000010;
        public const int STGM_CREATE = 0x00001000;
        /// <summary>
        /// This is zero, so OR-ing it in changes no bits; it only names direct, non-transacted
        /// mode.
        /// </summary>
        public const int STGM_DIRECT = 0x00000000;

        /// <summary>
        /// Byte array object under a storage (ILockBytes).
        /// </summary>
        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ILockBytes
        {
            /// <summary>
            /// SizeParamIndex = 2 makes cb the number of bytes marshaled into pv, and pcbRead is a
            /// one-element array that receives the count actually read, which can be less than cb.
            /// </summary>
            void ReadAt([In, MarshalAs(UnmanagedType.U8)] long ulOffset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, [In, MarshalAs(UnmanagedType.U4)] int cb, [Out, MarshalAs(UnmanagedType.LPArray)] int[] pcbRead);
            /// <summary>
            /// Unlike ReadAt, the source is a raw pointer, so the caller must supply memory that
            /// holds at least cb bytes.
            /// </summary>
            void WriteAt([In, MarshalAs(UnmanagedType.U8)] long ulOffset, IntPtr pv, [In, MarshalAs(UnmanagedType.U4)] int cb, [Out, MarshalAs(UnmanagedType.LPArray)] int[] pcbWritten);
            void Flush();
            void SetSize([In, MarshalAs(UnmanagedType.U8)] long cb);
            void LockRegion([In, MarshalAs(UnmanagedType.U8)] long libOffset, [In, MarshalAs(UnmanagedType.U8)] long cb, [In, MarshalAs(UnmanagedType.U4)] int dwLockType);
            void UnlockRegion([In, MarshalAs(UnmanagedType.U8)] long libOffset, [In, MarshalAs(UnmanagedType.U8)] long cb, [In, MarshalAs(UnmanagedType.U4)] int dwLockType);
            /// <summary>
            /// Fills pstatstg; its cbSize field gives the total byte count, which can size the
            /// buffer for a following ReadAt.
            /// </summary>
            void Stat(out STATSTG pstatstg, [In, MarshalAs(UnmanagedType.U4)] int grfStatFlag);
        }

        /// <summary>
        /// Structured storage (IStorage); the vtable order of the methods matters.
        /// </summary>
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IStorage
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            IStream CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In, MarshalAs(UnmanagedType.U4)] int grfMode, [In, MarshalAs(UnmanagedType.U4)] int reserved1, [In, MarshalAs(UnmanagedType.U4)] int reserved2);

            [return: MarshalAs(UnmanagedType.Interface)]
            IStream OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, [In, MarshalAs(UnmanagedType.U4)] int grfMode, [In, MarshalAs(UnmanagedType.U4)] int reserved2);

            [return: MarshalAs(UnmanagedType.Interface)]
            IStorage CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In, MarshalAs(UnmanagedType.U4)] int grfMode, [In, MarshalAs(UnmanagedType.U4)] int reserved1, [In, MarshalAs(UnmanagedType.U4)] int reserved2);

            [return: MarshalAs(UnmanagedType.Interface)]
            IStorage OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, [In, MarshalAs(UnmanagedType.U4)] int grfMode, IntPtr snbExclude, [In, MarshalAs(UnmanagedType.U4)] int reserved);

            /// <summary>
            /// Copies the elements of this storage into stgDest, except those named by the
            /// exclusion arguments; ciidExclude counts the entries in pIIDExclude, so 0 and null
            /// exclude nothing.
            /// </summary>
            void CopyTo(int ciidExclude, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pIIDExclude, IntPtr snbExclude, [In, MarshalAs(UnmanagedType.Interface)] IStorage stgDest);

            void MoveElementTo([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In, MarshalAs(UnmanagedType.Interface)] IStorage stgDest, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, [In, MarshalAs(UnmanagedType.U4)] int grfFlags);

            void Commit(int grfCommitFlags);

            void Revert();

            /// <summary>
            /// The enumerator comes back as a plain object, and the caller must cast it to the
            /// enumerator interface it uses.
            /// </summary>
            void EnumElements([In, MarshalAs(UnmanagedType.U4)] int reserved1, IntPtr reserved2, [In, MarshalAs(UnmanagedType.U4)] int reserved3, [MarshalAs(UnmanagedType.Interface)] out object ppVal);

            void DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

            void RenameElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

            void SetElementTimes([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pctime, IntPtr patime, IntPtr pmtime);

            void SetClass([In] ref Guid clsid);

            void SetStateBits(int grfStateBits, int grfMask);

            void Stat(out STATSTG pStatStg, int grfStatFlag);
        }

        /// <summary>
        /// Creates a byte array object on a global memory handle (a new one when <paramref name="hGlobal"/> is zero).
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern ILockBytes CreateILockBytesOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease);

        /// <summary>
        /// Creates a compound file storage on a byte array object.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern IStorage StgCreateDocfileOnILockBytes(ILockBytes plkbyt, int grfMode, int reserved);
    }
}
