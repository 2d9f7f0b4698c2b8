/*
 * Fairlight mixer event codes. The follow-fade-to-black and crossfade values repeat those in
 * _BMDSwitcherAudioMixerEventType.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherFairlightAudioMixerEventType
    {
        bmdSwitcherFairlightAudioMixerEventTypeMasterOutFaderGainChanged = 1717856067,
        bmdSwitcherFairlightAudioMixerEventTypeMasterOutFollowFadeToBlackChanged = 1717985859,
        bmdSwitcherFairlightAudioMixerEventTypeAudioFollowVideoCrossfadeTransitionChanged = 1634104387,
    }
}
