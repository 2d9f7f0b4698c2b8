using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("10E9A186-351E-4A77-BE75-F10D4C20F6D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherFairlightAudioMixer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetMasterOutFaderGain(out double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMasterOutFaderGain([In] double gain);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetAllLevelNotificationsEnabled([In] int enabled);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateIterator([In] ref Guid iid, out IntPtr ppv);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddCallback([In] [MarshalAs(UnmanagedType.Interface)] IBMDSwitcherFairlightAudioMixerCallback callback);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveCallback([In] [MarshalAs(UnmanagedType.Interface)] IBMDSwitcherFairlightAudioMixerCallback callback);
    }
}
