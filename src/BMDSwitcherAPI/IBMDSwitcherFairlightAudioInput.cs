using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("D8FF3CA9-ADB7-43EA-B78A-01543362C11B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherFairlightAudioInput
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetConfiguration([In] _BMDSwitcherFairlightAudioInputConfiguration configuration);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateIterator([In] ref Guid iid, out IntPtr ppv);
    }
}
