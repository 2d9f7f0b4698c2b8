/*
 * Small enums for camera movement, on/off/toggle byte settings, white balance, and packet kind and
 * priority.
 */
namespace ElvoVex
{
    public enum TiltDirection
    {
        Stop,
        Up,
        Down,
    }

    public enum PanDirection
    {
        Stop,
        Left,
        Right,
    }

    /// <summary>
    /// Stop is last (8), so default(CameraDirection) is Up, unlike TiltDirection and PanDirection,
    /// where zero means Stop.
    /// </summary>
    public enum CameraDirection
    {
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        Stop,
    }

    public enum IRReceiveType : byte
    {
        ON = 0x02,
        OFF = 0x03,
        TOGGLE = 0x10,
    }

    public enum WhiteBalanceMode : byte
    {
        Auto = 0,
        Indoor = 1,
        Outdoor = 2,
        OnePush = 3,
    }

    public enum TimeType : byte
    {
        ON = 0x02,
        OFF = 0x03,
        TOGGLE = 0x10,
    }

    public enum DateType : byte
    {
        ON = 0x02,
        OFF = 0x03,
        TOGGLE = 0x10,
    }

    public enum PacketType
    {
        Ack,
        Response,
        Completion,
        Command,
        Inquiry,
    }

    /// <summary>
    /// Extreme is 0 and Low is 2, so an ascending sort puts the most urgent first; each description
    /// string matches its member name.
    /// </summary>
    public enum PacketPriority
    {
        [EnumDescription("Extreme")]
        Extreme,

        [EnumDescription("High")]
        High,

        [EnumDescription("Low")]
        Low,
    }
}
