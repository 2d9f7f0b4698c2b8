/*
 * Where an input may be routed, with one bit per destination, so masks combine with | and are
 * tested with &.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherInputAvailability
    {
        bmdSwitcherInputAvailabilityMixEffectBlock0 = 1,
        bmdSwitcherInputAvailabilityMixEffectBlock1 = 2,
        /// <summary>
        /// The bits are not in name order: blocks 2 and 3 take 128 and 256, above InputCut's 64.
        /// </summary>
        bmdSwitcherInputAvailabilityMixEffectBlock2 = 128,
        bmdSwitcherInputAvailabilityMixEffectBlock3 = 256,
        bmdSwitcherInputAvailabilityAuxOutputs = 4,
        bmdSwitcherInputAvailabilityMultiView = 8,
        bmdSwitcherInputAvailabilitySuperSourceArt = 16,
        bmdSwitcherInputAvailabilitySuperSourceBox = 32,
        bmdSwitcherInputAvailabilityInputCut = 64,
    }
}
