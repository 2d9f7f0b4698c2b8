using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherMediaPlayerSourceType")]
    public enum _BMDSwitcherMediaPlayerSourceType
    {
        bmdSwitcherMediaPlayerSourceTypeStill = 1936552051,
        bmdSwitcherMediaPlayerSourceTypeClip = 1936552035,
    }
}
