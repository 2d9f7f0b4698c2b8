/*
 * Transition layers as bits: Background is 1 and Key1 to Key4 are 2, 4, 8 and 0x10, so all five
 * together are 0x1F.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherTransitionSelection
    {
        bmdSwitcherTransitionSelectionBackground = 1,
        bmdSwitcherTransitionSelectionKey1 = 2,
        bmdSwitcherTransitionSelectionKey2 = 4,
        bmdSwitcherTransitionSelectionKey3 = 8,
        bmdSwitcherTransitionSelectionKey4 = 0x10,
    }
}
