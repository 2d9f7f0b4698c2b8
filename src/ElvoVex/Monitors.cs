/*
 * Defines colour value types, a record for a media-pool still, and callback classes that the
 * switcher SDK calls back into. Each callback class implements one SDK interface and turns its
 * notifications into .NET events or into fields that callers poll. The two audio monitors keep the
 * latest program level and an audio-present flag. The switcher and input monitors forward only
 * disconnects and long-name changes. Every event is raised with null arguments, so handlers tell
 * sources apart by the sender.
 */
using System;
using BMDSwitcherAPI;

namespace ElvoVex
{
    public struct RGBColor
    {
        private byte _r;
        private byte _g;
        private byte _b;

        public RGBColor(byte r, byte g, byte b)
        {
            _r = r;
            _g = g;
            _b = b;
        }

        public byte R
        {
            get { return _r; }
            set { _r = value; }
        }

        public byte G
        {
            get { return _g; }
            set { _g = value; }
        }

        public byte B
        {
            get { return _b; }
            set { _b = value; }
        }

        /// <summary>
        /// Overloads rather than overrides Equals, so Equals(object) keeps the default struct
        /// behaviour; this one is true only when all three channels match.
        /// </summary>
        public Boolean Equals(RGBColor rgb)
        {
            return ((this.R == rgb.R) && (this.G == rgb.G) && (this.B == rgb.B));
        }
    }

    public struct YCbCrColor
    {
        private float _y;
        private float _cb;
        private float _cr;

        public YCbCrColor(float y, float cb, float cr)
        {
            _y = y;
            _cb = cb;
            _cr = cr;
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public float Cb
        {
            get { return _cb; }
            set { _cb = value; }
        }

        public float Cr
        {
            get { return _cr; }
            set { _cr = value; }
        }

        /// <summary>
        /// Exact float comparison: values that differ only by rounding, or any NaN component,
        /// compare unequal.
        /// </summary>
        public Boolean Equals(YCbCrColor ycbcr)
        {
            return ((this.Y == ycbcr.Y) && (this.Cb == ycbcr.Cb) && (this.Cr == ycbcr.Cr));
        }
    }

    public class MediaStill
    {
        // Public Members
        public string Name;
        public string Hash;
        public int Slot;
        public int MediaPlayer;

        // Constructors
        public MediaStill()
        {
        }
        /// <summary>
        /// Reads the still at a 0-based pool index; Slot is 1-based (index 0 becomes slot 1) and
        /// MediaPlayer stays 0.
        /// </summary>
        public MediaStill(IBMDSwitcherStills stills, uint index)
        {
            BMDSwitcherHash hashBytes;

            // Get Hash string
            stills.GetHash(index, out hashBytes);
            // BitConverter gives upper-case pairs joined by '-', e.g. {0x1A, 0x2B} gives "1A-2B";
            // splitting and rejoining yields "1A2B".
            Hash = String.Join("", BitConverter.ToString(hashBytes.data).Split('-'));

            // Get Name of the stored still and slot (index + 1)
            stills.GetName(index, out Name);
            Slot = (int)index + 1;
        }

        /// <summary>
        /// One CSV row of slot, quoted name, quoted hash and media player, e.g. 1,"Logo","1A2B",0.
        /// </summary>
        public string ToCSV()
        {
            return String.Join(",", new string[] { Slot.ToString(), "\"" + Name + "\"", "\"" + Hash + "\"", MediaPlayer.ToString() });
        }
    }

    internal class FairlightAudioMixerMonitor : IBMDSwitcherFairlightAudioMixerCallback
    {
        private Double volumeLevel;
        private Boolean isaudiodetected;

        private DateTime lastaudiodetected;

        public bool isAudioDetected()
        {
            return this.isaudiodetected;
        }

        public Double getVolumeLevel()
        {
            return this.volumeLevel;
        }

        public void Notify(_BMDSwitcherFairlightAudioMixerEventType eventType)
        {
            // Not used
        }

        /// <summary>
        /// levels is a reference to the first element of the SDK's level array, so only that value
        /// is read, whatever numLevels is.
        /// </summary>
        public void MasterOutLevelNotification(uint numLevels, ref double levels, uint numPeakLevels, ref double peakLevels)
        {
            volumeLevel = levels;
            isaudiodetected = false;

            // Single threshold, recomputed on each call: a level above -70 marks audio present and
            // stamps the time, and anything else clears the flag.
            if (volumeLevel > -70)
            {
                isaudiodetected = true;
                lastaudiodetected = DateTime.Now;
            }
        }
    }


    internal class AudioMixerMonitor : IBMDSwitcherAudioMixerCallback
    {
        private Double volumeLevel;
        private Boolean isaudiodetected;

        private DateTime lastaudiodetected;

        public event SwitcherEventHandler ProgramOutLevelNotificationChanged;
        public event SwitcherEventHandler ProgramOutBalanceChanged;
        public event SwitcherEventHandler ProgramOutGainChanged;

        public AudioMixerMonitor()
        {
        }

        public Double getVolumeLevel()
        {
            return this.volumeLevel;
        }

        public bool isAudioDetected()
        {
            return this.isaudiodetected;
        }


        /// <summary>
        /// Only balance and gain changes are forwarded; other event types are dropped.
        /// </summary>
        void IBMDSwitcherAudioMixerCallback.Notify(_BMDSwitcherAudioMixerEventType EventType)
        {
            switch (EventType)
            {
                case _BMDSwitcherAudioMixerEventType.bmdSwitcherAudioMixerEventTypeProgramOutBalanceChanged:
                    if (ProgramOutBalanceChanged != null)
                        ProgramOutBalanceChanged(this, null);
                    break;

                case _BMDSwitcherAudioMixerEventType.bmdSwitcherAudioMixerEventTypeProgramOutGainChanged:
                    if (ProgramOutGainChanged != null)
                        ProgramOutGainChanged(this, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps the louder channel, e.g. Left -40 and Right -55 give -40; the peak values are
        /// ignored.
        /// </summary>
        void IBMDSwitcherAudioMixerCallback.ProgramOutLevelNotification(double Left, double Right, double PeakLeft, double PeakRight)
        {
            if (Right > Left)
                volumeLevel = Right;
            else
                volumeLevel = Left;

            // Hysteresis: the flag turns on above -60, turns off below -70 and is unchanged in
            // between, so -65 after -50 stays true and -65 after -80 stays false.
            if (volumeLevel > -60)
            {
                isaudiodetected = true;
                lastaudiodetected = DateTime.Now;
            }

            if (volumeLevel < -70)
                isaudiodetected = false;

            // Raised on every level callback after the fields are updated, so handlers can read
            // the new values.
            if (ProgramOutLevelNotificationChanged != null)
                ProgramOutLevelNotificationChanged(this, null);
        }
    }
    internal class SwitcherMonitor : IBMDSwitcherCallback
    {
        public event SwitcherEventHandler SwitcherDisconnected;

        public SwitcherMonitor()
        {
        }

        /// <summary>
        /// Only the disconnected event is forwarded; the video mode argument is ignored.
        /// </summary>
        void IBMDSwitcherCallback.Notify(_BMDSwitcherEventType eventType, _BMDSwitcherVideoMode coreVideoMode)
        {
            if (eventType == _BMDSwitcherEventType.bmdSwitcherEventTypeDisconnected)
            {
                if (SwitcherDisconnected != null)
                    SwitcherDisconnected(this, null);
            }
        }
    }

    /// <summary>
    /// Keeps the SDK input alongside its callback so a LongNameChanged handler can reach it through
    /// the sender's Input property.
    /// </summary>
    internal class InputMonitor : IBMDSwitcherInputCallback
    {
        private IBMDSwitcherInput m_input = null;

        public event SwitcherEventHandler LongNameChanged;

        public IBMDSwitcherInput Input
        {
            get { return m_input; }
        }

        public InputMonitor(IBMDSwitcherInput input)
        {
            m_input = input;
        }

        void IBMDSwitcherInputCallback.Notify(_BMDSwitcherInputEventType eventType)
        {
            if (eventType == _BMDSwitcherInputEventType.bmdSwitcherInputEventTypeLongNameChanged)
            {
                if (LongNameChanged != null)
                    LongNameChanged(this, null);
            }
        }
    }
}
