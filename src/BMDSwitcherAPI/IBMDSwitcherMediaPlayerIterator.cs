/*
 * COM iterator over media players that hands out one player per Next call. Only failing HRESULTs
 * throw, so callers test the returned player for null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("E910816F-59CB-4224-A77F-06DE3D232275")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherMediaPlayerIterator
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Next([MarshalAs(UnmanagedType.Interface)] out IBMDSwitcherMediaPlayer mediaPlayer);
    }
}
