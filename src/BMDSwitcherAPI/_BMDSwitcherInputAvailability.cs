using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherInputAvailability")]
    public enum _BMDSwitcherInputAvailability
    {
        bmdSwitcherInputAvailabilityMixEffectBlock0 = 1,
        bmdSwitcherInputAvailabilityMixEffectBlock1 = 2,
        bmdSwitcherInputAvailabilityMixEffectBlock2 = 128,
        bmdSwitcherInputAvailabilityMixEffectBlock3 = 256,
        bmdSwitcherInputAvailabilityAuxOutputs = 4,
        bmdSwitcherInputAvailabilityMultiView = 8,
        bmdSwitcherInputAvailabilitySuperSourceArt = 16,
        bmdSwitcherInputAvailabilitySuperSourceBox = 32,
        bmdSwitcherInputAvailabilityInputCut = 64,
    }
}
