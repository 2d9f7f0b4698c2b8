using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("C1478280-88B4-4B5A-A1A7-14BA25B60C76")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherKey
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetType([In] _BMDSwitcherKeyType type);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetInputFill([In] long inputId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetOnAir(out int onAir);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetOnAir([In] int onAir);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMasked([In] int masked);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMaskTop([In] double top);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMaskBottom([In] double bottom);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMaskLeft([In] double left);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetMaskRight([In] double right);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetMask();
    }
}
