using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("C27743FB-D12F-410D-B859-1D92ACF2E19B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherKeyDVEParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetBorderWidthIn([In] double widthIn);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetBorderWidthOut([In] double widthOut);
    }
}
