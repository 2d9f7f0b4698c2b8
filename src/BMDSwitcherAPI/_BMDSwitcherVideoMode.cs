/*
 * Video formats: SD NTSC and PAL in standard and anamorphic, plus 720p, 1080i, 1080p, 4K HD and 8K
 * HD at several frame rates.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    /// <summary>
    /// No member is zero, so an unset field or default(_BMDSwitcherVideoMode) holds 0, which
    /// Enum.IsDefined reports as undefined.
    /// </summary>
    public enum _BMDSwitcherVideoMode
    {
        bmdSwitcherVideoMode525i5994NTSC = 1853125475,
        bmdSwitcherVideoMode625i50PAL = 1885432940,
        bmdSwitcherVideoMode525i5994Anamorphic = 1853125441,
        bmdSwitcherVideoMode625i50Anamorphic = 1885432897,
        bmdSwitcherVideoMode720p50 = 926052400,
        bmdSwitcherVideoMode720p5994 = 926052409,
        bmdSwitcherVideoMode1080i50 = 825256240,
        bmdSwitcherVideoMode1080i5994 = 825256249,
        bmdSwitcherVideoMode1080p2398 = 825258035,
        bmdSwitcherVideoMode1080p24 = 825258036,
        bmdSwitcherVideoMode1080p25 = 825258037,
        bmdSwitcherVideoMode1080p2997 = 825258039,
        /// <summary>
        /// Values don't follow frame rate: 1080p30 is 825258100, above 1080p60's 825258099, so
        /// modes must not be ranked by comparing their numbers.
        /// </summary>
        bmdSwitcherVideoMode1080p30 = 825258100,
        bmdSwitcherVideoMode1080p50 = 825258032,
        bmdSwitcherVideoMode1080p5994 = 825258041,
        bmdSwitcherVideoMode1080p60 = 825258099,
        bmdSwitcherVideoMode4KHDp2398 = 877146675,
        bmdSwitcherVideoMode4KHDp24 = 877146676,
        bmdSwitcherVideoMode4KHDp25 = 877146677,
        bmdSwitcherVideoMode4KHDp2997 = 877146681,
        bmdSwitcherVideoMode4KHDp50 = 877147440,
        bmdSwitcherVideoMode4KHDp5994 = 877147449,
        bmdSwitcherVideoMode8KHDp2398 = 944255539,
        bmdSwitcherVideoMode8KHDp24 = 944255540,
        bmdSwitcherVideoMode8KHDp25 = 944255541,
        bmdSwitcherVideoMode8KHDp2997 = 944255545,
        bmdSwitcherVideoMode8KHDp50 = 944256304,
        bmdSwitcherVideoMode8KHDp5994 = 944256313,
    }
}
