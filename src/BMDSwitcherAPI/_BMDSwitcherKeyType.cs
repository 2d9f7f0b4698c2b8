using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherKeyType")]
    public enum _BMDSwitcherKeyType
    {
        bmdSwitcherKeyTypeLuma = 1819635041,
        bmdSwitcherKeyTypeChroma = 1667789421,
        bmdSwitcherKeyTypePattern = 1886679662,
        bmdSwitcherKeyTypeDVE = 1685480805,
    }
}
