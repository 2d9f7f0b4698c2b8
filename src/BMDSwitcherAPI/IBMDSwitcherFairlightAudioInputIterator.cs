using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("6484D8C9-FBD2-4264-9FB2-678559918C63")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherFairlightAudioInputIterator
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Next([MarshalAs(UnmanagedType.Interface)] out IBMDSwitcherFairlightAudioInput audioInput);
    }
}
