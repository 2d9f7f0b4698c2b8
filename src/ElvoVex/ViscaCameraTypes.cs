/*
 * Named enums hold the raw codes for camera controls such as power, zoom, focus, exposure,
 * backlight, memory and inquiries. Gain, ShutterSpeed and Iris are short-based and give every
 * member an EnumDescription label, so each stepped setting keeps its code and readable text
 * together. The plain command enums are byte-based, while InquiryType is ushort because each of
 * its values spans two bytes.
 */
namespace ElvoVex
{
    /// <summary>
    /// ON and OFF are 0x02 and 0x03, the same pair as BacklightMode and the first two AutoFocusMode
    /// members.
    /// </summary>
    public enum PowerMode : byte
    {
        ON = 0x02,
        OFF = 0x03,
    }

    /// <summary>
    /// STOP is 0x00 and the standard directions are 0x02 and 0x03. The variable directions are 0x20
    /// and 0x30, whose low four bits are zero.
    /// </summary>
    public enum ZoomType : byte
    {
        STOP = 0x00,
        TELE_STANDARD = 0x02,
        WIDE_STANDARD = 0x03,
        TELE_VARIABLE = 0x20,
        WIDE_VARIABLE = 0x30,
    }

    public enum FocusType : byte
    {
        STOP = 0x00,
        FAR = 0x02,
        NEAR = 0x03,
    }

    public enum AutoFocusMode : byte
    {
        AUTO = 0x02,
        MANUAL = 0x03,
        TOGGLE = 0x10,
    }

    public enum MemoryType : byte
    {
        RESET = 0x00,
        SET = 0x01,
        RECALL = 0x02,
    }

    public enum BacklightMode : byte
    {
        ON = 0x02,
        OFF = 0x03,
    }

    /// <summary>
    /// The codes skip values (0x00, 0x03, 0x0A, 0x0B, 0x0D), so adding one to a member's value can
    /// give a value with no named member.
    /// </summary>
    public enum AutoExposureMode : byte
    {
        Auto = 0x00,
        Manual = 0x03,
        ShutterPriority = 0x0A,
        IrisPriotiry = 0x0B,
        Bright = 0x0D,
    }

    /// <summary>
    /// The codes run 0x00 to 0x07, and each step adds 3dB, so the label equals (code - 1) × 3 dB.
    /// For example, G12 = 0x05 gives (5 - 1) × 3 = 12dB, and 0x00 gives -3dB.
    /// </summary>
    public enum Gain : short
    {
        [EnumDescription("-3dB")]
        GNegative3 = 0x00,

        [EnumDescription("0dB")]
        G0 = 0x01,

        [EnumDescription("3dB")]
        G3 = 0x02,

        [EnumDescription("6dB")]
        G6 = 0x03,

        [EnumDescription("9dB")]
        G9 = 0x04,

        [EnumDescription("12dB")]
        G12 = 0x05,

        [EnumDescription("15dB")]
        G15 = 0x06,

        [EnumDescription("18dB")]
        G18 = 0x07,
    }

    /// <summary>
    /// There are 28 codes, running contiguously from 0x00 to 0x1B. A higher code means a shorter
    /// exposure, for example 0x09 is 1/250 and 0x11 is 1/1000, while 0x00 is labelled only Minimum.
    /// </summary>
    public enum ShutterSpeed : short
    {
        [EnumDescription("Minimum")]
        Min = 0x00,

        [EnumDescription("1/60")]
        Oneover60 = 0x01,

        [EnumDescription("1/75")]
        Oneover75 = 0x02,

        [EnumDescription("1/90")]
        Oneover90 = 0x03,

        [EnumDescription("1/100")]
        Oneover100 = 0x04,

        [EnumDescription("1/125")]
        Oneover125 = 0x05,

        [EnumDescription("1/150")]
        Oneover150 = 0x06,

        [EnumDescription("1/180")]
        Oneover180 = 0x07,

        [EnumDescription("1/215")]
        Oneover215 = 0x08,

        [EnumDescription("1/250")]
        Oneover250 = 0x09,

        [EnumDescription("1/300")]
        Oneover300 = 0x0A,

        [EnumDescription("1/350")]
        Oneover350 = 0x0B,

        [EnumDescription("1/425")]
        Oneover425 = 0x0C,

        [EnumDescription("1/500")]
        Oneover500 = 0x0D,

        [EnumDescription("1/600")]
        Oneover600 = 0x0E,

        [EnumDescription("1/725")]
        Oneover725 = 0x0F,

        [EnumDescription("1/850")]
        Oneover850 = 0x10,

        [EnumDescription("1/1000")]
        Oneover1000 = 0x11,

        [EnumDescription("1/1250")]
        Oneover1250 = 0x12,

        [EnumDescription("1/1500")]
        Oneover1500 = 0x13,

        [EnumDescription("1/1750")]
        Oneover1750 = 0x14,

        [EnumDescription("1/2000")]
        Oneover2000 = 0x15,

        [EnumDescription("1/2500")]
        Oneover2500 = 0x16,

        [EnumDescription("1/3000")]
        Oneover3000 = 0x17,

        [EnumDescription("1/3500")]
        Oneover3500 = 0x18,

        [EnumDescription("1/4000")]
        Oneover4000 = 0x19,

        [EnumDescription("1/6000")]
        Oneover6000 = 0x1A,

        [EnumDescription("1/10000")]
        Oneover10000 = 0x1B,
    }

    /// <summary>
    /// There are 18 codes, running contiguously from 0x00 (Closed) to 0x11 (f/1.8). Each higher
    /// code is a wider aperture, so 0x08 is f/8 and 0x0E is f/2.8.
    /// </summary>
    public enum Iris : short
    {
        [EnumDescription("Closed")]
        CLOSED = 0x00,

        [EnumDescription("f/28")]
        F28 = 0x01,

        [EnumDescription("f/22")]
        F22 = 0x02,

        [EnumDescription("f/19")]
        F19 = 0x03,

        [EnumDescription("f/16")]
        F16 = 0x04,

        [EnumDescription("f/14")]
        F14 = 0x05,

        [EnumDescription("f/11")]
        F11 = 0x06,

        [EnumDescription("f/9.6")]
        F9_6 = 0x07,

        [EnumDescription("f/8")]
        F8 = 0x08,

        [EnumDescription("f/6.8")]
        F6_8 = 0x09,

        [EnumDescription("f/5.6")]
        F5_6 = 0x0A,

        [EnumDescription("f/4.8")]
        F4_8 = 0x0B,

        [EnumDescription("f/4")]
        F4 = 0x0C,

        [EnumDescription("f/3.4")]
        F3_4 = 0x0D,

        [EnumDescription("f/2.8")]
        F2_8 = 0x0E,

        [EnumDescription("f/2.4")]
        F2_4 = 0x0F,

        [EnumDescription("f/2")]
        F2 = 0x10,

        [EnumDescription("f/1.8")]
        F1_8 = 0x11,
    }

    /// <summary>
    /// ShutterType, IrisType, GainType and BrightType all share RESET 0x00, UP 0x02 and DOWN 0x03.
    /// </summary>
    public enum ShutterType : byte
    {
        RESET = 0x00,
        UP = 0x02,
        DOWN = 0x03,
    }

    public enum IrisType : byte
    {
        RESET = 0x00,
        UP = 0x02,
        DOWN = 0x03,
    }

    public enum GainType : byte
    {
        RESET = 0x00,
        UP = 0x02,
        DOWN = 0x03,
    }

    public enum BrightType : byte
    {
        RESET = 0x00,
        UP = 0x02,
        DOWN = 0x03,
    }

    /// <summary>
    /// Each value packs two bytes, high then low, so CAM_ZoomPosInq = 0x0447 splits into 0x04 and
    /// 0x47. The members are not in value order, but no two values are the same, so a lookup by
    /// value finds one member.
    /// </summary>
    public enum InquiryType : ushort
    {
        CAM_PowerInq = 0x0400,
        CAM_ZoomPosInq = 0x0447,
        CAM_FocusAFModeInq = 0x0438,
        CAM_FocusPosInq = 0x0448,
        CAM_WBModeInq = 0x0435,
        CAM_AEModeInq = 0x0439,
        CAM_ShutterPosInq = 0x044A,
        CAM_IrisPosInq = 0x044B,
        CAM_GainPosInq = 0x044C,
        CAM_BacklightModeInq = 0x0433,
        CAM_MemoryInq = 0x043F,
        CAM_KeyLockInq = 0x0417,
        CAM_IDInq = 0x0422,
        VideoSystemInq = 0x0623,
        Wide_conLensInq = 0x0726,
        PanTtiltModeInq = 0x0610,
        PanTtiltMaxSpeedInq = 0x0611,
        PanTtiltPosInq = 0x0612,
        DatascreenInq = 0x0606,
        ATMD_ModeInq = 0x0722,
        AT_ModeInq = 0x0723,
        AT_EntryInq = 0x0715,
        MD_ModeInq = 0x0724,
        AT_ObjectPosInq = 0x0720,
        MD_ObjectPosInq = 0x0721,
        MD_YLevelInq = 0x070B,
        MD_HueLevelInq = 0x070C,
        MD_SizeInq = 0x070D,
        MD_DispTimeInq = 0x070F,
        MD_RefModeInq = 0x0710,
        MD_RefTimeInq = 0x0711,
        /// <summary>
        /// These three break the pattern of the rest, whose high bytes are 0x04, 0x06 or 0x07.
        /// CAM_DeviceType has high byte 0x00, and the two information entries share 0x7E.
        /// </summary>
        CAM_DeviceType = 0x0002,
        CAM_LensInformation = 0x7E7E,
        CAM_CameraInformation = 0x7E7F,
    }
}
