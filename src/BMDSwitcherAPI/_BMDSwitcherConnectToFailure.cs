/*
 * Reasons a connection attempt can fail. No member is zero, so
 * default(_BMDSwitcherConnectToFailure) is an unnamed value rather than a failure reason.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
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
