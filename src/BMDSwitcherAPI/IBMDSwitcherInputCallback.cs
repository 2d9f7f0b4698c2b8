using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("7346171B-8F3B-4C44-8278-10CD077414C9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherInputCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Notify([In] _BMDSwitcherInputEventType eventType);
    }
}
