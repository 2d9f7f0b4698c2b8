/*
 * COM iterator that yields one mix effect block per Next call. Success codes other than S_OK don't
 * throw, so the returned block is checked for null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("EA8D1E06-4A59-47EF-AF68-C7F074A35FE9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherMixEffectBlockIterator
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Next([MarshalAs(UnmanagedType.Interface)] out IBMDSwitcherMixEffectBlock mixEffectBlock);
    }
}
