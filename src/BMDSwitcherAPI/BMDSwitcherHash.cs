using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BMDSwitcherHash
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] data;
    }
}
