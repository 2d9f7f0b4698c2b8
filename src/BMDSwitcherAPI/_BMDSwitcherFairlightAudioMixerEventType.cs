using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherFairlightAudioMixerEventType")]
    public enum _BMDSwitcherFairlightAudioMixerEventType
    {
        bmdSwitcherFairlightAudioMixerEventTypeMasterOutFaderGainChanged = 1717856067,
        bmdSwitcherFairlightAudioMixerEventTypeMasterOutFollowFadeToBlackChanged = 1717985859,
        bmdSwitcherFairlightAudioMixerEventTypeAudioFollowVideoCrossfadeTransitionChanged = 1634104387,
    }
}
