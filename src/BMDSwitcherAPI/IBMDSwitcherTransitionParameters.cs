/*
 * COM interface that picks which layers the next transition affects. The selection enum uses
 * distinct bits, so Background plus Key1 is 1 | 2 = 3.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("83755CE5-748B-4E49-A856-AC95B8CCD215")]
    [ComImport]
    public interface IBMDSwitcherTransitionParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetNextTransitionSelection([In] _BMDSwitcherTransitionSelection selection);
    }
}
