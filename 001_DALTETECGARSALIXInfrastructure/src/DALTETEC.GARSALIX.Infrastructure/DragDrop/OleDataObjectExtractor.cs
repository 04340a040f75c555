/*
 * Reads shell "virtual files" from a WPF DataObject, using the FileGroupDescriptor format for
 * names and the FileContents format for data. The constructor uses reflection to reach WPF's
 * private inner OLE data object and its private GetDataFromHGLOBAL method, which GetFileContent
 * needs for HGLOBAL media. GetFileNames parses the descriptor block into an array, and an index
 * into that array selects the item to pass to GetFileContent. Dispose only drops references and
 * releases no COM objects.
 */
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Native;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop
{
    public class OleDataObjectExtractor : IDisposable
    {
        private System.Runtime.InteropServices.ComTypes.IDataObject comDataObject;
        private DataObject dataObject;
        private System.Windows.IDataObject underlyingDataObject;
        private System.Windows.IDataObject oleUnderlyingDataObject;
        private MethodInfo getDataFromHGLOBALMethod;

        public OleDataObjectExtractor(DataObject dataObject)
        {
            this.comDataObject = dataObject as System.Runtime.InteropServices.ComTypes.IDataObject;
            this.dataObject = dataObject;
            this.underlyingDataObject = dataObject as System.Windows.IDataObject;
            // This cast throws if the object does not implement the COM IDataObject interface.
            // GetFileContent calls GetData through this reference.
            this.comDataObject = (System.Runtime.InteropServices.ComTypes.IDataObject)this.underlyingDataObject;

            // This relies on WPF's private _innerData field. GetField returns null when no such
            // field exists, and the next line then throws.
            FieldInfo field = this.underlyingDataObject.GetType().GetField("_innerData", BindingFlags.NonPublic | BindingFlags.Instance);
            this.oleUnderlyingDataObject = (System.Windows.IDataObject)field.GetValue(this.underlyingDataObject);

            this.getDataFromHGLOBALMethod =
                this.oleUnderlyingDataObject.GetType().GetMethod("GetDataFromHGLOBAL", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public string[] GetFileNames()
        {
            string[] files = null;
            IntPtr fileGroupDescriptorPointer = IntPtr.Zero;

            try
            {
                MemoryStream fileGroupDescriptorStream = null;
                byte[] contents = null;

                try
                {
                    // Tries the Unicode descriptor format first and falls back to the ANSI name.
                    // Any exception while reading is swallowed, so the method then returns null,
                    // which is also the result when neither format is present.
                    fileGroupDescriptorStream = this.dataObject.GetData("FileGroupDescriptorW") as MemoryStream;
                    if (fileGroupDescriptorStream == null)
                    {
                        fileGroupDescriptorStream = this.underlyingDataObject.GetData("FileGroupDescriptor", false) as MemoryStream;
                    }

                    if (fileGroupDescriptorStream != null)
                    {
                        contents = new byte[fileGroupDescriptorStream.Length];
                        fileGroupDescriptorStream.Read(contents, 0, contents.Length);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (fileGroupDescriptorStream != null)
                    {
                        fileGroupDescriptorStream.Close();
                        fileGroupDescriptorStream.Dispose();
                    }
                }

                if (contents != null)
                {
                    // The bytes are copied into unmanaged memory so that Marshal.PtrToStructure
                    // can read the structures; the finally block frees this memory.
                    fileGroupDescriptorPointer = Marshal.AllocHGlobal(contents.Length);
                    Marshal.Copy(contents, 0, fileGroupDescriptorPointer, contents.Length);

                    Native.FILEGROUPDESCRIPTOR fileGroupDescriptor = (Native.FILEGROUPDESCRIPTOR)Marshal.PtrToStructure(fileGroupDescriptorPointer, typeof(Native.FILEGROUPDESCRIPTOR));

                    files = new string[fileGroupDescriptor.cItems];

                    // The descriptors start right after the cItems count field. With 2 items, a
                    // count field of 4 bytes and a descriptor size of S, the second descriptor
                    // sits at offset 4 + S.
                    IntPtr fileDescriptorPointer = fileGroupDescriptorPointer + Marshal.SizeOf(fileGroupDescriptor.cItems);

                    for (int index = 0; index < fileGroupDescriptor.cItems; index++)
                    {
                        Native.FILEDESCRIPTOR fileDescriptor = (Native.FILEDESCRIPTOR)Marshal.PtrToStructure(fileDescriptorPointer, typeof(Native.FILEDESCRIPTOR));

                        files[index] = fileDescriptor.cFileName;

                        // move the pointer to the next fileDescriptor
                        fileDescriptorPointer += Marshal.SizeOf(fileDescriptor);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fileGroupDescriptorPointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileGroupDescriptorPointer);
                }
            }

            return files;
        }

        public MemoryStream GetFileContent(int index)
        {
            string fileContentsFormat = "FileContents";

            FORMATETC format;
            // The lindex value selects which file's contents to fetch, and it matches the position
            // in the array returned by GetFileNames. Any of the three media types is accepted.
            format.cfFormat = (short)DataFormats.GetDataFormat(fileContentsFormat).Id;
            format.dwAspect = DVASPECT.DVASPECT_CONTENT;
            format.lindex = index;
            format.ptd = new IntPtr(0);

            format.tymed = TYMED.TYMED_HGLOBAL | TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE;

            STGMEDIUM medium = new STGMEDIUM();
            // If the data object cannot supply the requested format, the failure surfaces as an
            // exception here. The switch below then branches on the medium type the source
            // actually chose.
            this.comDataObject.GetData(ref format, out medium);

            switch (medium.tymed)
            {
                case TYMED.TYMED_ISTREAM:
                    {
                        IStream iStream = null;

                        try
                        {
                            // GetObjectForIUnknown gives the runtime wrapper its own reference, so
                            // releasing the medium's pointer leaves the wrapper holding the stream
                            // until ReleaseComObject runs in the finally block.
                            iStream = (IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                            Marshal.Release(medium.unionmember);

                            System.Runtime.InteropServices.ComTypes.STATSTG iStreamInfo = new System.Runtime.InteropServices.ComTypes.STATSTG();
                            iStream.Stat(out iStreamInfo, 0);

                            Int32 iSize = (Int32)iStreamInfo.cbSize;

                            byte[] byRead = new byte[iSize];
                            // Read writes the number of bytes it read into this 4-byte unmanaged
                            // buffer. The returned MemoryStream covers only that many bytes; for a
                            // 1000-byte stream that is read completely, that gives a length of
                            // 1000.
                            IntPtr lPtrBytes = Marshal.AllocHGlobal(4);

                            iStream.Read(byRead, byRead.Length, lPtrBytes);

                            Int32 iBytesRead = Marshal.ReadInt32(lPtrBytes);
                            Marshal.FreeHGlobal(lPtrBytes);

                            return new MemoryStream(byRead, 0, iBytesRead);
                        }
                        finally
                        {
                            if (Marshal.IsComObject(iStream))
                            {
                                Marshal.ReleaseComObject(iStream);
                            }
                        }
                    }

                case TYMED.TYMED_HGLOBAL:
                    // HGLOBAL media are handed to WPF's private conversion method, together with
                    // the format name and the raw handle.
                    return (MemoryStream)this.getDataFromHGLOBALMethod.Invoke(this.oleUnderlyingDataObject, new object[] { DataFormats.GetDataFormat(format.cfFormat).Name, medium.unionmember });

                case TYMED.TYMED_ISTORAGE:
                    {
                        NativeMethods.IStorage storageOrig = null;
                        NativeMethods.IStorage storageNew = null;
                        NativeMethods.ILockBytes iLock = null;

                        try
                        {
                            storageOrig = (NativeMethods.IStorage)Marshal.GetObjectForIUnknown(medium.unionmember);
                            Marshal.Release(medium.unionmember);

                            // The original storage is copied into a new compound file that is
                            // backed by an in-memory lock-bytes object. Its full byte image, read
                            // from offset 0 after Flush and Commit, becomes the returned stream.
                            iLock = NativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero, true);
                            storageNew = NativeMethods.StgCreateDocfileOnILockBytes(iLock, NativeMethods.STGM_DIRECT | NativeMethods.STGM_CREATE | NativeMethods.STGM_READWRITE | NativeMethods.STGM_SHARE_EXCLUSIVE, 0);

                            storageOrig.CopyTo(0, null, IntPtr.Zero, storageNew);
                            iLock.Flush();
                            storageNew.Commit(0);

                            System.Runtime.InteropServices.ComTypes.STATSTG myStatStg = new System.Runtime.InteropServices.ComTypes.STATSTG();
                            iLock.Stat(out myStatStg, 1);
                            int iLength = Convert.ToInt32(myStatStg.cbSize);

                            byte[] arByte = new byte[iLength];
                            iLock.ReadAt(0, arByte, arByte.Length, null);

                            return new MemoryStream(arByte);
                        }
                        finally
                        {
                            // COM wrappers are released in reverse order of creation, whether the
                            // copy succeeds or not.
                            if (storageNew != null) Marshal.ReleaseComObject(storageNew);
                            if (iLock != null) Marshal.ReleaseComObject(iLock);
                            if (storageOrig != null) Marshal.ReleaseComObject(storageOrig);
                        }
                    }

                default:
                    // Any other medium type yields null.
                    return null;
            }
        }

        public void Dispose()
        {
            // Only the references are cleared, and nothing is released. Any later call to another
            // member dereferences these null fields.
            this.comDataObject = null;
            this.dataObject = null;
            this.oleUnderlyingDataObject = null;
            this.underlyingDataObject = null;
        }
    }
}
