using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherFairlightAudioMixOption")]
    public enum _BMDSwitcherFairlightAudioMixOption
    {
        bmdSwitcherFairlightAudioMixOptionOff = 1,
        bmdSwitcherFairlightAudioMixOptionOn = 2,
        bmdSwitcherFairlightAudioMixOptionAudioFollowVideo = 4,
    }
}
