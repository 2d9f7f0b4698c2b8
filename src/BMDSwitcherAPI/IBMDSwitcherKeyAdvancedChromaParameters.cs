using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("102171D9-54FC-44C7-B027-857E414B8399")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherKeyAdvancedChromaParameters
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetForegroundLevel(out double level);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetForegroundLevel([In] double level);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetBackgroundLevel(out double level);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetBackgroundLevel([In] double level);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetKeyEdge(out double keyEdge);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetKeyEdge([In] double keyEdge);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSaturation([In] double saturation);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSamplingModeEnabled(out int enabled);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSamplingModeEnabled([In] int enabled);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCursorXPosition([In] double xPosition);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCursorYPosition([In] double yPosition);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCursorSize([In] double size);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSampledColor(out double y, out double cb, out double cr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSampledColor([In] double y, [In] double cb, [In] double cr);
    }
}
