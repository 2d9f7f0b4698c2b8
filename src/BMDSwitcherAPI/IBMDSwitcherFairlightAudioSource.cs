using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("D420D813-2587-482D-B675-25A8B3938CF9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherFairlightAudioSource
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetInputGain(out double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetInputGain([In] double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetFaderGain(out double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetFaderGain([In] double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetMixOption(out _BMDSwitcherFairlightAudioMixOption mixOption);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMixOption([In] _BMDSwitcherFairlightAudioMixOption mixOption);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetDelayFrames([In] ushort delay);
    }
}
