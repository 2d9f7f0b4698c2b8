/*
 * Fairlight input layouts as single bits 1, 2 and 4, so mono and stereo together would be 1 | 2 =
 * 3.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherFairlightAudioInputConfiguration
    {
        bmdSwitcherFairlightAudioInputConfigurationMono = 1,
        bmdSwitcherFairlightAudioInputConfigurationStereo = 2,
        bmdSwitcherFairlightAudioInputConfigurationDualMono = 4,
    }
}
