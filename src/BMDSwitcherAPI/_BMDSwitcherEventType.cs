/*
 * Codes for switcher-wide change events such as video mode, power status, time code, cascade and
 * disconnect. Each code is an explicit value.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    /// <summary>
    /// The values are not sequential, so an int cast to this type is a named member only on an
    /// exact match; Enum.IsDefined tests that.
    /// </summary>
    public enum _BMDSwitcherEventType
    {
        bmdSwitcherEventTypeVideoModeChanged = 1936029284,
        bmdSwitcherEventTypeMethodForDownConvertedSDChanged = 1936026980,
        bmdSwitcherEventTypeDownConvertedHDVideoModeChanged = 1936024662,
        bmdSwitcherEventTypeMultiViewVideoModeChanged = 1936026998,
        bmdSwitcherEventTypePowerStatusChanged = 1936027767,
        bmdSwitcherEventTypeDisconnected = 1936024681,
        bmdSwitcherEventType3GSDIOutputLevelChanged = 1936012135,
        bmdSwitcherEventTypeTimeCodeChanged = 1936028771,
        bmdSwitcherEventTypeTimeCodeLockedChanged = 1952672867,
        bmdSwitcherEventTypeTimeCodeModeChanged = 1952673123,
        bmdSwitcherEventTypeSuperSourceCascadeChanged = 1936941923,
        bmdSwitcherEventTypeAutoVideoModeChanged = 1634301549,
        bmdSwitcherEventTypeAutoVideoModeDetectedChanged = 1635151204,
    }
}
