using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("555FABF8-D1F9-4D12-9B42-C97767ADF0C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherAudioMixerCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Notify([In] _BMDSwitcherAudioMixerEventType eventType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProgramOutLevelNotification([In] double left, [In] double right, [In] double peakLeft, [In] double peakRight);
    }
}
