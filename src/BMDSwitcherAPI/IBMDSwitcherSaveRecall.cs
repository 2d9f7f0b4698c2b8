/*
 * COM interface that asks the switcher to save state. Save takes the kind of state, and the
 * matching enum defines only the startup state.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("7C8B477A-6BE3-4E85-B8EE-BE58BEC28958")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherSaveRecall
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save([In] _BMDSwitcherSaveRecallType type);
    }
}
