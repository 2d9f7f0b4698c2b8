using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("EA6944A2-715C-4F11-8D76-A4F850C2BF17")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Notify([In] _BMDSwitcherEventType eventType, [In] _BMDSwitcherVideoMode coreVideoMode);
    }
}
