using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("6943FCB5-03D9-44BD-8FCC-39331FC5A566")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherInput
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetShortName([MarshalAs(UnmanagedType.BStr)] out string name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetLongName([MarshalAs(UnmanagedType.BStr)] out string name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetInputAvailability(out _BMDSwitcherInputAvailability availability);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddCallback([In] [MarshalAs(UnmanagedType.Interface)] IBMDSwitcherInputCallback callback);
    }
}
