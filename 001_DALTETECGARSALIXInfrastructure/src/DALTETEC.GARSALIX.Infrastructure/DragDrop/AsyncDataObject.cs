/*
 * Offers drag-and-drop data to OLE drop targets. Each entry pairs a FORMATETC with a producer
 * delegate: SetData adds a FileGroupDescriptorW entry plus one FileContents entry per file index,
 * and SetDataEx adds raw bytes under a named format. When a target calls GetData, FindEntry
 * matches the request and the producer runs only then, so file content is built on demand. The
 * result is handed out as an IStream (ManagedIStream) or copied into an HGLOBAL. DoDragDrop runs
 * the OLE drag loop with a DropSource that cancels on Escape and drops when the left button is
 * released. The async-capability members only record flags for the shell to query.
 */
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Native;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using ComIStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop
{
    /// <summary>
    /// An OLE data object that offers virtual files (FileGroupDescriptorW + FileContents) whose content is produced only
    /// when the drop target reads it, plus raw custom formats. It supports the shell's asynchronous extraction
    /// (IDataObjectAsyncCapability), so that Explorer pulls long downloads on a background thread.
    /// </summary>
    public sealed class AsyncDataObject : ComIDataObject, IDataObjectAsyncCapability
    {
        #region Native

        /// <summary>
        /// COM and OLE result codes returned from the IDataObject members and the drag loop.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);
        private const int OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);
        private const int DRAGDROP_S_DROP = 0x00040100;
        private const int DRAGDROP_S_CANCEL = 0x00040101;
        private const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;
        private const int MK_LBUTTON = 0x0001;

        /// <summary>
        /// FILEDESCRIPTOR flag bits that mark which fields are valid and ask the shell for progress
        /// UI.
        /// </summary>
        private const uint FD_ATTRIBUTES = 0x00000004;
        private const uint FD_FILESIZE = 0x00000040;
        private const uint FD_PROGRESSUI = 0x00004000;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Shell clipboard format names, turned into format ids through DataFormats.GetDataFormat.
        /// </summary>
        private const string FileGroupDescriptorFormat = "FileGroupDescriptorW";
        private const string FileContentsFormat = "FileContents";

        /// <summary>
        /// Declared with PreserveSig, so the DRAGDROP_S_* success codes reach OLE exactly as
        /// returned.
        /// </summary>
        [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDropSource
        {
            [PreserveSig]
            int QueryContinueDrag(int fEscapePressed, uint grfKeyState);

            [PreserveSig]
            int GiveFeedback(uint dwEffect);
        }

        private sealed class DropSource : IDropSource
        {
            /// <summary>
            /// Escape cancels and a released left button drops. Otherwise S_OK keeps the drag
            /// going.
            /// </summary>
            public int QueryContinueDrag(int fEscapePressed, uint grfKeyState)
            {
                if (fEscapePressed != 0)
                {
                    return DRAGDROP_S_CANCEL;
                }

                if ((grfKeyState & MK_LBUTTON) == 0)
                {
                    return DRAGDROP_S_DROP;
                }

                return S_OK;
            }

            /// <summary>
            /// Leaves cursor feedback to OLE.
            /// </summary>
            public int GiveFeedback(uint dwEffect)
            {
                return DRAGDROP_S_USEDEFAULTCURSORS;
            }
        }

        [DllImport("ole32.dll")]
        private static extern int DoDragDrop(ComIDataObject pDataObj, IDropSource pDropSource, int dwOKEffects, out int pdwEffect);

        [DllImport("shell32.dll")]
        private static extern int SHCreateStdEnumFmtEtc(uint cfmt, [MarshalAs(UnmanagedType.LPArray)] FORMATETC[] afmt, out IEnumFORMATETC ppenumFormatEtc);

        #endregion

        #region Fields

        /// <summary>
        /// One offered format. The producer is called lazily in GetData and returns a byte[] for
        /// HGLOBAL entries or an IStream object for ISTREAM entries.
        /// </summary>
        private sealed class DataEntry
        {
            public FORMATETC Format;
            public Func<object> Producer;
        }

        /// <summary>
        /// FindEntry takes the first match and EnumFormatEtc the first entry per format, so the
        /// order of this list matters.
        /// </summary>
        private readonly List<DataEntry> entries = new List<DataEntry>();
        /// <summary>
        /// Both values are only reported back to the shell through IDataObjectAsyncCapability;
        /// async mode starts on.
        /// </summary>
        private bool inOperation;
        private bool isAsync = true;

        #endregion

        #region Public methods

        /// <summary>
        /// Offers the given files as virtual files; each file's content comes from its StreamContents action.
        /// </summary>
        /// <param name="fileDescriptors">The files.</param>
        public void SetData(IEnumerable<FileDescriptor> fileDescriptors)
        {
            // The list is materialized once, so the descriptor and the indexed content entries
            // share one snapshot. A null argument throws from ToList.
            var files = fileDescriptors.ToList();

            // lindex -1 marks whole-object data. FileContents entry i belongs to the i-th
            // FILEDESCRIPTOR in the descriptor.
            this.AddEntry(FileGroupDescriptorFormat, -1, TYMED.TYMED_HGLOBAL, () => CreateFileGroupDescriptor(files));

            for (int index = 0; index < files.Count; index++)
            {
                var file = files[index];
                // Each GetData for this index builds a fresh MemoryStream filled by StreamContents
                // and rewinds it, so the reader starts at byte 0. A null StreamContents gives an
                // empty file.
                this.AddEntry(FileContentsFormat, index, TYMED.TYMED_ISTREAM, () =>
                {
                    var stream = new MemoryStream();
                    if (file.StreamContents != null)
                    {
                        file.StreamContents(stream);
                    }
                    stream.Position = 0;
                    return new ManagedIStream(stream);
                });
            }
        }

        /// <summary>
        /// Offers raw bytes under a named clipboard format.
        /// </summary>
        /// <param name="format">The clipboard format name.</param>
        /// <param name="data">The bytes.</param>
        public void SetDataEx(string format, byte[] data)
        {
            // Null data is offered as an empty byte array.
            this.AddEntry(format, -1, TYMED.TYMED_HGLOBAL, () => data ?? new byte[0]);
        }

        /// <summary>
        /// Starts an OLE drag and drop of the data object and waits until it ends.
        /// </summary>
        /// <param name="dragSource">The element the drag starts from (may be null).</param>
        /// <param name="dataObject">The data object.</param>
        /// <param name="allowedEffects">The allowed effects.</param>
        /// <returns>The effect the drop target performed.</returns>
        public static DragDropEffects DoDragDrop(DependencyObject dragSource, AsyncDataObject dataObject, DragDropEffects allowedEffects)
        {
            int finalEffect;
            // The native call blocks in OLE's own loop until the drop or the cancel. The casts
            // work because WPF DragDropEffects values match the DROPEFFECT bits.
            int result = DoDragDrop(dataObject, new DropSource(), (int)allowedEffects, out finalEffect);

            // Any result other than a drop, whether a cancel or a failing HRESULT, reports None.
            if (result != DRAGDROP_S_DROP)
            {
                return DragDropEffects.None;
            }

            return (DragDropEffects)finalEffect;
        }

        #endregion

        #region Helper methods

        private void AddEntry(string formatName, int index, TYMED tymed, Func<object> producer)
        {
            var format = new FORMATETC
            {
                cfFormat = (short)DataFormats.GetDataFormat(formatName).Id,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                ptd = IntPtr.Zero,
                tymed = tymed
            };

            // An entry with the same format and index is replaced, not added again.
            this.entries.RemoveAll(e => e.Format.cfFormat == format.cfFormat && e.Format.lindex == format.lindex);
            this.entries.Add(new DataEntry { Format = format, Producer = producer });
        }

        private DataEntry FindEntry(FORMATETC format)
        {
            // A match needs the same format, at least one shared TYMED bit, and either the same
            // lindex or a -1 entry with a request index of 0 or less. A FileContents request for
            // index 2 finds only the entry added for index 2, while FileGroupDescriptorW requests
            // with -1 or 0 find the -1 entry.
            return this.entries.FirstOrDefault(e =>
                e.Format.cfFormat == format.cfFormat &&
                (e.Format.tymed & format.tymed) != 0 &&
                (e.Format.lindex == format.lindex || e.Format.lindex == -1 && format.lindex <= 0));
        }

        private static byte[] CreateFileGroupDescriptor(IList<FileDescriptor> files)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                // FILEGROUPDESCRIPTORW layout: a UINT count, followed by that many FILEDESCRIPTOR
                // records.
                writer.Write((uint)files.Count);

                // One unmanaged buffer is reused to marshal each descriptor into its byte image.
                int size = Marshal.SizeOf(typeof(FILEDESCRIPTOR));
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    foreach (var file in files)
                    {
                        var descriptor = new FILEDESCRIPTOR
                        {
                            dwFlags = FD_ATTRIBUTES | FD_PROGRESSUI,
                            dwFileAttributes = FILE_ATTRIBUTE_NORMAL,
                            cFileName = file.Name
                        };

                        if (file.Length.HasValue)
                        {
                            descriptor.dwFlags |= FD_FILESIZE;
                            // The 64-bit length is split into 32-bit halves. 5,000,000,000
                            // (0x12A05F200) gives high 1 and low 0x2A05F200.
                            descriptor.nFileSizeHigh = (uint)(file.Length.Value >> 32);
                            descriptor.nFileSizeLow = (uint)(file.Length.Value & 0xFFFFFFFF);
                        }

                        Marshal.StructureToPtr(descriptor, buffer, false);
                        var bytes = new byte[size];
                        Marshal.Copy(buffer, bytes, 0, size);
                        writer.Write(bytes);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }

                // The flush moves the writer's buffered bytes into the stream before ToArray.
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static IntPtr CopyToHGlobal(byte[] data)
        {
            // Allocated memory goes to the receiver inside the medium. pUnkForRelease stays null,
            // so the receiver frees it when it releases the medium.
            IntPtr handle = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, handle, data.Length);
            return handle;
        }

        #endregion

        #region IDataObject Members

        void ComIDataObject.GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            // Initialized first, so the out parameter is set even when the method throws.
            medium = new STGMEDIUM();

            var entry = this.FindEntry(format);
            if (entry == null)
            {
                // The exception reaches the COM caller as the DV_E_FORMATETC HRESULT.
                Marshal.ThrowExceptionForHR(DV_E_FORMATETC);
            }

            // The producer runs on the calling thread at each request, which is when file content
            // is built.
            object data = entry.Producer();
            if (entry.Format.tymed == TYMED.TYMED_ISTREAM)
            {
                medium.tymed = TYMED.TYMED_ISTREAM;
                // GetComInterfaceForObject hands back a counted interface pointer, released with
                // the medium by the receiver.
                medium.unionmember = Marshal.GetComInterfaceForObject(data, typeof(ComIStream));
            }
            else
            {
                medium.tymed = TYMED.TYMED_HGLOBAL;
                // HGLOBAL entries come only from SetData's descriptor and SetDataEx, and both
                // producers return byte[].
                medium.unionmember = CopyToHGlobal((byte[])data);
            }
        }

        void ComIDataObject.GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            throw new NotImplementedException();
        }

        int ComIDataObject.QueryGetData(ref FORMATETC format)
        {
            // Uses the same matching rules as GetData.
            return this.FindEntry(format) != null ? S_OK : DV_E_FORMATETC;
        }

        int ComIDataObject.GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            // With E_NOTIMPL the caller keeps using formatIn. formatOut is still filled, without a
            // target device.
            formatOut = formatIn;
            formatOut.ptd = IntPtr.Zero;
            return E_NOTIMPL;
        }

        void ComIDataObject.SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            // Drop targets report back through SetData (e.g. "Performed DropEffect"); those values are not needed.
            if (release)
            {
                // A true release flag hands the medium to this object, so it is freed here.
                ReleaseStgMedium(ref medium);
            }
        }

        IEnumFORMATETC ComIDataObject.EnumFormatEtc(DATADIR direction)
        {
            // Only formats for getting data are enumerated.
            if (direction != DATADIR.DATADIR_GET)
            {
                throw new NotImplementedException();
            }

            // One FORMATETC per clipboard format, with lindex -1. For three files the four entries
            // enumerate as two formats: the descriptor and FileContents.
            var formats = this.entries.Select(e => e.Format)
                                      .GroupBy(f => f.cfFormat)
                                      .Select(g => { var f = g.First(); f.lindex = -1; return f; })
                                      .ToArray();
            IEnumFORMATETC enumerator;
            // A failing HRESULT from the shell is thrown.
            Marshal.ThrowExceptionForHR(SHCreateStdEnumFmtEtc((uint)formats.Length, formats, out enumerator));
            return enumerator;
        }

        /// <summary>
        /// Change notifications are not offered.
        /// </summary>
        int ComIDataObject.DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            connection = 0;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        void ComIDataObject.DUnadvise(int connection)
        {
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);
        }

        int ComIDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            enumAdvise = null;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        #endregion

        #region IDataObjectAsyncCapability Members

        /// <summary>
        /// Any nonzero value from the shell turns async mode on.
        /// </summary>
        void IDataObjectAsyncCapability.SetAsyncMode(int fDoOpAsync)
        {
            this.isAsync = fDoOpAsync != 0;
        }

        void IDataObjectAsyncCapability.GetAsyncMode(out int pfIsOpAsync)
        {
            // Reports -1 (nonzero, true) or 0.
            pfIsOpAsync = this.isAsync ? -1 : 0;
        }

        /// <summary>
        /// StartOperation and EndOperation bracket the shell's extraction, and InOperation reports
        /// whether one is under way.
        /// </summary>
        void IDataObjectAsyncCapability.StartOperation(IntPtr pbcReserved)
        {
            this.inOperation = true;
        }

        void IDataObjectAsyncCapability.InOperation(out int pfInAsyncOp)
        {
            pfInAsyncOp = this.inOperation ? -1 : 0;
        }

        void IDataObjectAsyncCapability.EndOperation(int hResult, IntPtr pbcReserved, uint dwEffects)
        {
            this.inOperation = false;
        }

        #endregion

        #region ManagedIStream

        /// <summary>
        /// A COM IStream over a managed stream (the FileContents medium).
        /// </summary>
        private sealed class ManagedIStream : ComIStream
        {
            /// <summary>
            /// The wrapped stream, whose position is shared by Read, Write, Seek and CopyTo.
            /// </summary>
            private readonly Stream stream;

            public ManagedIStream(Stream stream)
            {
                this.stream = stream;
            }

            /// <summary>
            /// Reads up to cb bytes and returns 0 at the end. The actual count is written only when
            /// a pointer is given.
            /// </summary>
            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int read = this.stream.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcbRead, read);
                }
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                this.stream.Write(pv, 0, cb);
                if (pcbWritten != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcbWritten, cb);
                }
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                // The COM seek origins 0, 1 and 2 (set, current, end) map directly onto SeekOrigin
                // Begin, Current and End.
                long position = this.stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero)
                {
                    Marshal.WriteInt64(plibNewPosition, position);
                }
            }

            public void SetSize(long libNewSize)
            {
                this.stream.SetLength(libNewSize);
            }

            public void CopyTo(ComIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
            {
                // cb is taken as unsigned. The buffer holds at most 81920 bytes, and copying stops
                // after cb bytes or at the end of the stream. For cb = 200000 it reads 81920,
                // 81920 and 36160 bytes.
                ulong requested = unchecked((ulong)cb);
                var buffer = new byte[(int)Math.Min(requested, 81920UL)];
                ulong total = 0;
                while (total < requested)
                {
                    int read = this.stream.Read(buffer, 0, (int)Math.Min(requested - total, (ulong)buffer.Length));
                    if (read <= 0)
                    {
                        break;
                    }
                    pstm.Write(buffer, read, IntPtr.Zero);
                    total += (ulong)read;
                }
                // Read and written counts both report the same total.
                if (pcbRead != IntPtr.Zero)
                {
                    Marshal.WriteInt64(pcbRead, unchecked((long)total));
                }
                if (pcbWritten != IntPtr.Zero)
                {
                    Marshal.WriteInt64(pcbWritten, unchecked((long)total));
                }
            }

            public void Commit(int grfCommitFlags)
            {
                this.stream.Flush();
            }

            public void Revert()
            {
                throw new NotImplementedException();
            }

            public void LockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotImplementedException();
            }

            public void UnlockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotImplementedException();
            }

            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
            {
                // Type 2 is STGTY_STREAM, and cbSize is the stream's current length.
                pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2, cbSize = this.stream.Length };
            }

            public void Clone(out ComIStream ppstm)
            {
                throw new NotImplementedException();
            }
        }

        #endregion
    }
}
