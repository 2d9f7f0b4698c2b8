/*
 * Key kinds (luma, chroma, pattern and DVE), each with an explicit, non-sequential value.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherKeyType
    {
        bmdSwitcherKeyTypeLuma = 1819635041,
        bmdSwitcherKeyTypeChroma = 1667789421,
        bmdSwitcherKeyTypePattern = 1886679662,
        bmdSwitcherKeyTypeDVE = 1685480805,
    }
}
