/*
 * Pattern shapes exchanged through GetPattern and SetPattern: bars, barn doors, a four-box corner,
 * irises, corner and centre boxes, and diagonals.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    /// <summary>
    /// These values cross COM as plain integers, so changing any number breaks the match with the
    /// native side. default(_BMDSwitcherPatternStyle) is 0, which names no style.
    /// </summary>
    public enum _BMDSwitcherPatternStyle
    {
        bmdSwitcherPatternStyleLeftToRightBar = 1819570786,
        bmdSwitcherPatternStyleTopToBottomBar = 1953784418,
        bmdSwitcherPatternStyleHorizontalBarnDoor = 1751281252,
        bmdSwitcherPatternStyleVerticalBarnDoor = 1986162276,
        bmdSwitcherPatternStyleCornersInFourBox = 1667851874,
        bmdSwitcherPatternStyleRectangleIris = 1919247209,
        bmdSwitcherPatternStyleDiamondIris = 1684627817,
        bmdSwitcherPatternStyleCircleIris = 1667854953,
        bmdSwitcherPatternStyleTopLeftBox = 1953260152,
        bmdSwitcherPatternStyleTopRightBox = 1953653368,
        bmdSwitcherPatternStyleBottomRightBox = 1651663480,
        bmdSwitcherPatternStyleBottomLeftBox = 1651270264,
        bmdSwitcherPatternStyleTopCentreBox = 1952670328,
        bmdSwitcherPatternStyleRightCentreBox = 1919115896,
        bmdSwitcherPatternStyleBottomCentreBox = 1650680440,
        bmdSwitcherPatternStyleLeftCentreBox = 1818452600,
        bmdSwitcherPatternStyleTopLeftDiagonal = 1953260647,
        bmdSwitcherPatternStyleTopRightDiagonal = 1953653863,
    }
}
