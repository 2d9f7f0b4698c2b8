using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherTransitionSelection")]
    public enum _BMDSwitcherTransitionSelection
    {
        bmdSwitcherTransitionSelectionBackground = 1,
        bmdSwitcherTransitionSelectionKey1 = 2,
        bmdSwitcherTransitionSelectionKey2 = 4,
        bmdSwitcherTransitionSelectionKey3 = 8,
        bmdSwitcherTransitionSelectionKey4 = 0x10,
    }
}
