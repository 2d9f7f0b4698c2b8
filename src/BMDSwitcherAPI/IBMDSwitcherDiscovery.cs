using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("2C06ED95-9F9F-498A-835C-4FF7FD4D72BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherDiscovery
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectTo([In] [MarshalAs(UnmanagedType.BStr)] string deviceAddress, [MarshalAs(UnmanagedType.Interface)] out IBMDSwitcher switcherDevice, out _BMDSwitcherConnectToFailure failReason);
    }
}
