/*
 * Codes for per-input change events: short and long names, the default-names flag, program and
 * preview tally, and external port types.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    /// <summary>
    /// No member is zero, so an unset value of this type matches no event.
    /// </summary>
    public enum _BMDSwitcherInputEventType
    {
        bmdSwitcherInputEventTypeShortNameChanged = 1936223853,
        bmdSwitcherInputEventTypeLongNameChanged = 1818717805,
        bmdSwitcherInputEventTypeAreNamesDefaultChanged = 1634624611,
        bmdSwitcherInputEventTypeIsProgramTalliedChanged = 1768974196,
        bmdSwitcherInputEventTypeIsPreviewTalliedChanged = 1768977012,
        bmdSwitcherInputEventTypeAvailableExternalPortTypesChanged = 1634037876,
        bmdSwitcherInputEventTypeCurrentExternalPortTypeChanged = 1667592308,
    }
}
