using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("3BF81F5A-7152-4598-9D7B-5F4496C9652F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherInputColor
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetLuma([In] double luma);
    }
}
