/*
 * COM interface that reports what a media player holds: GetSource returns the source kind (still
 * or clip) together with its index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("B5240E1F-CE0A-4C38-9FAB-D7FAC227205A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherMediaPlayer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSource(out _BMDSwitcherMediaPlayerSourceType type, out uint index);
    }
}
