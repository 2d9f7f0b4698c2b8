/*
 * Kinds of state that Save can store; the startup state is the only one defined.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherSaveRecallType
    {
        bmdSwitcherSaveRecallTypeStartupState = 1936880499,
    }
}
