/*
 * Fairlight mix modes off, on and audio-follow-video as bits 1, 2 and 4; zero names no mode.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherFairlightAudioMixOption
    {
        bmdSwitcherFairlightAudioMixOptionOff = 1,
        bmdSwitcherFairlightAudioMixOptionOn = 2,
        bmdSwitcherFairlightAudioMixOptionAudioFollowVideo = 4,
    }
}
