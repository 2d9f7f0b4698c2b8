using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("A7B8120C-A0B1-47C8-8F8E-92CE2240B740")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherFairlightAudioMixerCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Notify([In] _BMDSwitcherFairlightAudioMixerEventType eventType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void MasterOutLevelNotification([In] uint numLevels, [In] ref double levels, [In] uint numPeakLevels, [In] ref double peakLevels);
    }
}
