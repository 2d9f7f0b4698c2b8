using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("9B19FBF1-E1D2-4E6D-A144-FA5912072B1A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcher
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetProductName([MarshalAs(UnmanagedType.BStr)] out string productName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetVideoMode(out _BMDSwitcherVideoMode videoMode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetVideoMode([In] _BMDSwitcherVideoMode videoMode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateIterator([In] ref Guid iid, out IntPtr ppv);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddCallback([In] [MarshalAs(UnmanagedType.Interface)] IBMDSwitcherCallback callback);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveCallback([In] [MarshalAs(UnmanagedType.Interface)] IBMDSwitcherCallback callback);
    }
}
