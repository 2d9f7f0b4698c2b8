/*
 * Event codes for audio mixer changes. Two values equal codes in
 * _BMDSwitcherFairlightAudioMixerEventType, so a raw number alone doesn't tell the two enums
 * apart.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherAudioMixerEventType
    {
        bmdSwitcherAudioMixerEventTypeProgramOutGainChanged = 1885826627,
        bmdSwitcherAudioMixerEventTypeProgramOutBalanceChanged = 1650551875,
        bmdSwitcherAudioMixerEventTypeProgramOutFollowFadeToBlackChanged = 1717985859,
        bmdSwitcherAudioMixerEventTypeAudioFollowVideoCrossfadeTransitionChanged = 1634104387,
    }
}
