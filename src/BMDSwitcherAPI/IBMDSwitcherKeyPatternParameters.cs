/*
 * COM interop view of a switcher key's pattern settings. The pattern style can be read back and
 * set, while size, symmetry, softness and both offsets are only set here, each as a double.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    /// <summary>
    /// Methods map to native slots in declaration order, so their order must not change.
    /// PreserveSig is not set, so a failing HRESULT is raised as an exception.
    /// </summary>
    [ComImport]
    [Guid("267EDB96-5921-4BA5-88BA-C83123E153D2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherKeyPatternParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPattern(out _BMDSwitcherPatternStyle pattern);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPattern([In] _BMDSwitcherPatternStyle pattern);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSize([In] double size);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSymmetry([In] double symmetry);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSoftness([In] double softness);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetHorizontalOffset([In] double hOffset);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetVerticalOffset([In] double vOffset);
    }
}
