using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherAudioMixerEventType")]
    public enum _BMDSwitcherAudioMixerEventType
    {
        bmdSwitcherAudioMixerEventTypeProgramOutGainChanged = 1885826627,
        bmdSwitcherAudioMixerEventTypeProgramOutBalanceChanged = 1650551875,
        bmdSwitcherAudioMixerEventTypeProgramOutFollowFadeToBlackChanged = 1717985859,
        bmdSwitcherAudioMixerEventTypeAudioFollowVideoCrossfadeTransitionChanged = 1634104387,
    }
}
