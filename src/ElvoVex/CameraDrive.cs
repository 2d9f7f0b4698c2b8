/*
 * Byte codes for pan-tilt drive directions and for home or reset.
 */
namespace ElvoVex
{
    /// <summary>
    /// The high nibble is pan (1 left, 2 right, 3 none) and the low nibble is tilt (1 up, 2 down, 3
    /// none), so UPLEFT is 0x11 and STOP is 0x33.
    /// </summary>
    public enum PanTiltDriveType : byte
    {
        UP = 0x31,
        DOWN = 0x32,
        LEFT = 0x13,
        RIGHT = 0x23,
        UPLEFT = 0x11,
        UPRIGHT = 0x21,
        DOWNLEFT = 0x12,
        DOWNRIGHT = 0x22,
        STOP = 0x33,
    }

    public enum PanTiltHomeType : byte
    {
        HOME = 0x04,
        RESET = 0x05,
    }
}
