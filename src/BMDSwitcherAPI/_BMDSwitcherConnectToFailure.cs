using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherConnectToFailure")]
    public enum _BMDSwitcherConnectToFailure
    {
        bmdSwitcherConnectToFailureNoResponse = 1667657330,
        bmdSwitcherConnectToFailureIncompatibleFirmware = 1667656038,
        bmdSwitcherConnectToFailureCorruptData = 1667654500,
        bmdSwitcherConnectToFailureStateSync = 1667658611,
        bmdSwitcherConnectToFailureStateSyncTimedOut = 1667658612,
        bmdSwitcherConnectToFailureDeprecatedAfter_v7_3 = 1667654704,
    }
}
