/*
 * Whether a media player holds a still or a clip, as returned by GetSource.
 */
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public enum _BMDSwitcherMediaPlayerSourceType
    {
        bmdSwitcherMediaPlayerSourceTypeStill = 1936552051,
        bmdSwitcherMediaPlayerSourceTypeClip = 1936552035,
    }
}
