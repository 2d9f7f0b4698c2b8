/*
 * COM interface for one mix effect block. It reads or sets the program input, sets the preview
 * input, runs an auto transition and creates iterators.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("6604B7AD-A814-46B2-8C69-C1C38815419A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherMixEffectBlock
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetProgramInput(out long value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetProgramInput([In] long value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPreviewInput([In] long value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void PerformAutoTransition();

        /// <summary>
        /// The IID picks the interface to create. ppv comes back as a raw COM pointer, so the
        /// caller wraps it (for example with Marshal.GetObjectForIUnknown) and releases it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateIterator([In] ref Guid iid, out IntPtr ppv);
    }
}
