/*
 * Read-only COM view of the stills in a media pool. GetCount bounds the index loop, and each uint
 * index goes to GetName and GetHash.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("235C654C-7389-4D3E-AB46-D0078D065940")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherStills
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCount(out uint count);

        /// <summary>
        /// The marshaler turns the returned BSTR into a managed string and frees the native copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetName([In] uint index, [MarshalAs(UnmanagedType.BStr)] out string name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetHash([In] uint index, out BMDSwitcherHash hash);
    }
}
