/*
 * COM entry point to a switcher's media pool. GetStills yields the IBMDSwitcherStills object,
 * which reads still names and hashes by index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("33D14916-8E2C-46CC-A63B-2C9213A572C1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherMediaPool
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetStills([MarshalAs(UnmanagedType.Interface)] out IBMDSwitcherStills stills);
    }
}
