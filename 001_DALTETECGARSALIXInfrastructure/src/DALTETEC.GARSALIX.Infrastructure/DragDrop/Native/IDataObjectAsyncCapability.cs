using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop.Native
{
    /// <summary>
    /// The shell's IDataObjectAsyncCapability (IAsyncOperation): lets a drop target extract a data object's content on a
    /// background thread.
    /// </summary>
    [ComImport, Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataObjectAsyncCapability
    {
        void SetAsyncMode([In] int fDoOpAsync);
        void GetAsyncMode([Out] out int pfIsOpAsync);
        void StartOperation([In] IntPtr pbcReserved);
        void InOperation([Out] out int pfInAsyncOp);
        void EndOperation([In] int hResult, [In] IntPtr pbcReserved, [In] uint dwEffects);
    }
}
