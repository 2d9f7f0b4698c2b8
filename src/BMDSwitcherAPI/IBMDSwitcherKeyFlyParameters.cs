using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("F10AB7FC-BABB-4A41-A59C-7D8832F4A6FF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherKeyFlyParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetFly(out int enabled);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetFly([In] int enabled);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCanFly(out int canFly);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSizeX(out double multiplierX);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSizeX([In] double multiplierX);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSizeY(out double multiplierY);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSizeY([In] double multiplierY);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPositionX(out double offsetX);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPositionX([In] double offsetX);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPositionY(out double offsetY);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPositionY([In] double offsetY);
    }
}
