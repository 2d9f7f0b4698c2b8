/*
 * COM control of RTMP streaming: the service name, URL and key are set as strings, then streaming
 * is started or stopped.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [ComImport]
    [Guid("AF7170E6-CBEB-4682-8511-8D2C6B2A2241")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMDSwitcherStreamRTMP
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartStreaming();

        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopStreaming();

        /// <summary>
        /// Each string is marshaled as a BSTR that exists for the call and is freed after it
        /// returns. A null string is passed as a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetServiceName([In] [MarshalAs(UnmanagedType.BStr)] string serviceName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetUrl([In] [MarshalAs(UnmanagedType.BStr)] string url);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetKey([In] [MarshalAs(UnmanagedType.BStr)] string url);
    }
}
