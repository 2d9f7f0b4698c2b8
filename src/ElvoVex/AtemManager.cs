/*
 * Wraps one video switcher connection made through the BMDSwitcherAPI COM interop. It connects by
 * IP address and keeps the first mix-effect block and its first keyer. Through them it drives
 * program and preview inputs, chroma, DVE and pattern keying, flying-key geometry, the audio
 * mixer, the video format and RTMP streaming. initAsync or ConnectAsync run connect on a worker
 * thread and leave the switcher in chroma-key mode; most other methods then act through cached COM
 * interfaces and log failures instead of throwing. ExecuteAppServicesMessage turns a CMD key in a
 * ValueSet into calls on these methods, and disconnect must come last because it releases the COM
 * objects and nulls the discovery object.
 */
using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using BMDSwitcherAPI;
using Newtonsoft.Json;
using NAudio.CoreAudioApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;


namespace ElvoVex
{
    /// <summary>
    /// Implements IDisposable so that a using block or an explicit Dispose runs disconnect, which
    /// saves the switcher's startup state and releases the COM wrappers held in the fields below.
    /// </summary>
    public class AtemManager : IDisposable
    {
        /// <summary>
        /// Created in the constructor and used by connect to reach the switcher; disconnect
        /// releases and nulls it, so an instance that has been disconnected cannot connect again
        /// and a new AtemManager is needed.
        /// </summary>
        private IBMDSwitcherDiscovery m_switcherDiscovery;
        /// <summary>
        /// Set by ConnectTo in connect and cleared only by disconnect or disconnectOld; isConnected
        /// tests just this reference, and the audio mixer, media pool, save/recall and stream
        /// interfaces are all obtained by casting this same object.
        /// </summary>
        private IBMDSwitcher m_switcher;
        /// <summary>
        /// First block returned by the mix-effect iterator in connect; every program, preview,
        /// transition and keyer call in the class goes through it, so methods that use it without a
        /// null check fail into their log handler before a connect.
        /// </summary>
        private IBMDSwitcherMixEffectBlock m_mixEffectBlock1;
        /// <summary>
        /// First keyer of block 1, found in initSwitcherKey; the advanced chroma, fly, pattern and
        /// DVE fields below are casts of this one object, so they all describe and change the same
        /// keyer.
        /// </summary>
        private IBMDSwitcherKey m_switcherKey;
        private IBMDSwitcherKeyChromaParameters m_switcherKeyChromaParameters;
        private IBMDSwitcherSaveRecall m_switcherSaveRecall;
        private IBMDSwitcherKeyAdvancedChromaParameters m_switcherKeyAdvancedChromaParameters;
        private IBMDSwitcherKeyFlyParameters m_switcherKeyFlyParameters;
        private IBMDSwitcherKeyPatternParameters m_switcherKeyPatternParameters;

        private IBMDSwitcherKeyDVEParameters m_switcherKeyDVEParameters;
        private IBMDSwitcherTransitionParameters m_switcherTransitionParameters;
        private IBMDSwitcherMediaPool m_switcherMediaPool;
        /// <summary>
        /// One callback monitor per switcher input, registered in connect; the list keeps the
        /// monitors referenced while the connection lives and is cleared in disconnect.
        /// </summary>
        private List<InputMonitor> m_inputMonitors = new List<InputMonitor>();
        private AudioMixerMonitor m_audioMixerMonitor;
        private SwitcherMonitor m_switcherMonitor;
        private IBMDSwitcherAudioMixer m_audiomixer;
        private IBMDSwitcherFairlightAudioMixer m_switcherFairlightAudioMixer;
        /// <summary>
        /// Created in initSwitcherAudio and nulled in disconnect; getVolumeLevel and
        /// isVolumeDetected read it without a null check, so they need an instance between a
        /// successful connect and disconnect.
        /// </summary>
        private FairlightAudioMixerMonitor m_switcherFairlightAudioMixerMonitor;
        /// <summary>
        /// Assigned in connect only when the product name contains both 'mini' and 'pro'; on other
        /// switchers it stays null and stopLiveStreaming's call throws into its log handler.
        /// </summary>
        private IBMDSwitcherStreamRTMP m_SwitcherStreamRTMP;
        private bool hasdefaultimage = false;
        private bool avatarmode = false;
        /// <summary>
        /// Input numbers last chosen for the background (program) and the foreground (key fill);
        /// setProgramMode overwrites them for each mode, while setForegroundSrc and
        /// setBackgroundSrc keep and re-apply the previous value when given an unknown name.
        /// </summary>
        private int currentbackgroundsource = 2;
        private int previousbackgroundsource = 2;
        private int currentpreviewsource = 1;
        private int currentforegroundsource = 1;
        private string ipaddress = "";
        /// <summary>
        /// Text form of the switcher's video format, such as '1080p50', filled by GetVideoHeight
        /// and read by getAltVideoMode and refreshVideoMode.
        /// </summary>
        private string videomode = "";
        /// <summary>
        /// Last view stored through setCurrentView; isCameraView and the isChromaKeyMode,
        /// isUniqueSourceMode and isRichMediaMode helpers classify it.
        /// </summary>
        private string currentview = "incrust";
        private int currentspeakerpreset = 0;
        /// <summary>
        /// cropmode and cropwidth persist between setChromaKeyMaskFromMode calls, so a call with an
        /// empty mode or an out-of-range width reuses the earlier values.
        /// </summary>
        private string cropmode = "none";
        private int cropwidth = 16;
        private string switcherName = "";
        /// <summary>
        /// Shape last given to setOverlayPattern; setProgramMode reads it in the richmedia and pip
        /// modes to choose between DVE and pattern keying.
        /// </summary>
        private string overlaypattern = "";
        /// <summary>
        /// Last mode string passed to setProgramMode, kept so SetLaptopInput can re-apply it after
        /// remapping inputs; it is a view name, not a video format like videomode.
        /// </summary>
        private string currentVideoMode = "";
        /// <summary>
        /// One-shot snapshot of chroma levels and sampled colour, taken before augmented reality
        /// overrides them; the flag below says a snapshot is pending, and restore runs only when it
        /// is set, after saveGreenScreenParams has overwritten all six values it restores.
        /// </summary>
        private ChromaKeyParams savedchromakeyparams;
        private bool isChromakeyParamsSaved = false;

        /// <summary>
        /// True while setCameraBlackAndWhiteMode has zeroed the key saturation; disconnect checks
        /// it so full saturation is back before the startup state is saved.
        /// </summary>
        public bool CameraBlackAndWhiteMode { get; private set; }

        private static long RCA_AUDIO_INPUT = 1201;
        private static long XLR_AUDIO_INPUT = 1201;
        public static string atempath = @"C:\Program Files (x86)\Blackmagic Design";

        /// <summary>
        /// Switcher input numbers for the physical connectors; the CAMERA and LAPTOP names below
        /// are aliases of these.
        /// </summary>
        private static int HDMI1INPUT = 1;
        private static int HDMI2INPUT = 2;
        private static int HDMI3INPUT = 3;
        private static int HDMI4INPUT = 4;
        private static int SDI1INPUT = 5;
        private static int IMG1 = 3010;
        private static int IMG2 = 3020;
        private static int COLOR = 2001;
        private static int BARS = 1000;
        /// <summary>
        /// LAPTOP_INPUT and CAMERA2_INPUT are reassigned by SetLaptopInput, and because they are
        /// static the change is seen by every AtemManager in the process.
        /// </summary>
        private static int LAPTOP_INPUT = HDMI4INPUT;
        private static int CAMERA1_INPUT = HDMI2INPUT;
        private static int CAMERA2_INPUT = HDMI1INPUT;
        private static int CAMERA3_INPUT = HDMI3INPUT;
        private static int CAMERA4_INPUT = SDI1INPUT;
        private static int CAMERA5_INPUT = 6;
        private static int CAMERA6_INPUT = 7;
        private static int CAMERA7_INPUT = 8;
        /// <summary>
        /// Used as 1-based positions in the audio input iteration order of GetAudioInput, not as
        /// video input numbers.
        /// </summary>
        private static int ANALOG_MIC_1 = 5;
        private static int ANALOG_MIC_2 = 6;
        
        /// <summary>
        /// Creates only the switcher callback monitor and the discovery object, plus the empty
        /// chroma snapshot; nothing contacts the network until initAsync or ConnectAsync runs.
        /// </summary>
        public AtemManager()
        {
            m_switcherMonitor = new SwitcherMonitor();
            m_switcherDiscovery = new CBMDSwitcherDiscovery();

            savedchromakeyparams = new ChromaKeyParams(-1, -1, -1, 0, 0, 0);
        }

        /// <summary>
        /// Stores the address and the default-image flag that connect reads, then awaits the same
        /// result as ConnectAsync: the lower-case product name on success, otherwise a failure
        /// reason or exception message.
        /// </summary>
        public async Task<string> initAsync(string _ipaddress, bool _hascameraonsdi = false, bool _hasdefaultimage = false)
        {
            ipaddress = _ipaddress;
            hasdefaultimage = _hasdefaultimage;
            return await ConnectAsync(ipaddress);
        }



        /// <summary>
        /// Drops the runtime callable wrapper's reference for COM objects and skips null or non-COM
        /// values; any exception is swallowed, so disconnect can call it on whatever state remains.
        /// </summary>
        private void ReleaseCom(object o)
        {
            try
            {
                if (o != null && Marshal.IsComObject(o))
                {
                    Marshal.ReleaseComObject(o);
                }
            }
            catch
            {
                // ignore
            }
        }



        /// <summary>
        /// Lower-cased so that isAtemMiniPro and isAtemExtremeIsoSdi can match lower-case
        /// substrings; it is empty before a successful connect.
        /// </summary>
        public string getSwitcherName()
        {
            return switcherName.ToLower();
        }

        /// <summary>
        /// Runs the blocking connect on a thread-pool thread so the caller's thread is not held
        /// during the network handshake, and returns its result string unchanged.
        /// </summary>
        public async Task<string> ConnectAsync(string ip)
        {
            return await Task.Run(() => connect(ip));
        }

        /// <summary>
        /// Connects, then puts the switcher into a known state: every input monitored, the keyer
        /// set up for chroma, audio monitored with mic delays, chroma-key mode on air and the mask
        /// cleared. A failed ConnectTo returns the failReason text, a later failure returns the
        /// exception message, and success returns the lower-case product name.
        /// </summary>
        private string connect(string ipaddress)
        {
            _BMDSwitcherConnectToFailure failReason = 0;

            try
            {
                // ConnectTo throws a COMException on failure and sets failReason, which the catch
                // turns into log text; any reason other than the two named cases is logged as
                // 'unknown'.
                m_switcherDiscovery.ConnectTo(ipaddress, out m_switcher, out failReason);
            }
            catch (COMException)
            {
                // An exception will be thrown if ConnectTo fails. For more information, see failReason.
                string str = "unknown";
                switch (failReason)
                {
                    case _BMDSwitcherConnectToFailure.bmdSwitcherConnectToFailureIncompatibleFirmware:
                        str = "bmdSwitcherConnectToFailureIncompatibleFirmware";
                        break;
                    case _BMDSwitcherConnectToFailure.bmdSwitcherConnectToFailureNoResponse:
                        str = "bmdSwitcherConnectToFailureNoResponse";
                        break;
                }
                AddErrorToLogFile("ATEM_connect failed ", str);
                // Returns the enum member name, for example
                // 'bmdSwitcherConnectToFailureNoResponse', in place of a product name.
                return failReason.ToString();
            }
            try
            {

                //get current infos
                m_switcher.GetProductName(out switcherName);
                // Registers the switcher-level monitor; disconnect removes this same instance
                // before nulling the field.
                m_switcher.AddCallback(m_switcherMonitor);


                //init input
                IBMDSwitcherInputIterator inputIterator = null;

                IntPtr inputIteratorPtr;
                Guid inputIteratorIID = typeof(IBMDSwitcherInputIterator).GUID;

                // CreateIterator hands back a raw IUnknown pointer for the requested interface ID,
                // which GetObjectForIUnknown wraps as the typed iterator.
                m_switcher.CreateIterator(ref inputIteratorIID, out inputIteratorPtr);
                inputIterator = (IBMDSwitcherInputIterator)Marshal.GetObjectForIUnknown(inputIteratorPtr);

                if (inputIterator != null)
                {
                    IBMDSwitcherInput input;
                    inputIterator.Next(out input);

                    // Next yields null once the inputs are exhausted, which ends the loop; each
                    // input gets its own monitor, held in m_inputMonitors.
                    while (input != null)
                    {
                        InputMonitor inputMonitor = new InputMonitor(input);
                        input.AddCallback(inputMonitor);

                        string longName;
                        input.GetLongName(out longName);

                        string shortName;
                        input.GetShortName(out shortName);

                        _BMDSwitcherInputAvailability availability;
                        input.GetInputAvailability(out availability);

                        // The input whose long name is 'Color 1' is set to full luma; the cast
                        // needs that input to expose IBMDSwitcherInputColor, and an invalid cast
                        // would be caught by the outer handler and end connect early.
                        if (longName.Equals("Color 1"))
                            ((IBMDSwitcherInputColor)input).SetLuma(100.0);

                        m_inputMonitors.Add(inputMonitor);

                        inputIterator.Next(out input);
                    }
                }


                m_mixEffectBlock1 = null;
                IBMDSwitcherMixEffectBlockIterator mixEffectIterator = null;

                IntPtr mixEffectIteratorPtr;
                Guid mixEffectIteratorIID = typeof(IBMDSwitcherMixEffectBlockIterator).GUID;

                m_switcher.CreateIterator(ref mixEffectIteratorIID, out mixEffectIteratorPtr);
                mixEffectIterator = (IBMDSwitcherMixEffectBlockIterator)Marshal.GetObjectForIUnknown(mixEffectIteratorPtr);

                // A null iterator or an empty iterator both end connect with a message; m_switcher
                // stays assigned in that case, so isConnected still reports true.
                if (mixEffectIterator == null)
                {
                    return "Unexpected: Could not get first mix effect iterator";
                }

                if (mixEffectIterator != null)
                {
                    mixEffectIterator.Next(out m_mixEffectBlock1);
                }

                if (m_mixEffectBlock1 == null)
                {
                    return "Unexpected: Could not get first mix effect block";
                }

                // Program and preview sit on input 4 while the keyer and audio are configured,
                // then move to input 1, before setProgramMode picks the final inputs.
                m_mixEffectBlock1.SetProgramInput(4);
                m_mixEffectBlock1.SetPreviewInput(4);

                // Must follow the mix-effect lookup because the keyer is taken from
                // m_mixEffectBlock1.
                initSwitcherKey(); // set default key parameters

                initSwitcherAudio();

                m_mixEffectBlock1.SetProgramInput(1);
                m_mixEffectBlock1.SetPreviewInput(1);

                // Both branches end in chroma-key mode; 'img1' and 'pc2' both resolve to
                // LAPTOP_INPUT in setBackgroundSrc, and setProgramMode then puts LAPTOP_INPUT on
                // program again.
                if (hasdefaultimage)
                {
                    setBackgroundSrc("img1");
                    setProgramMode("chromakey");
                }
                else
                {
                    setBackgroundSrc("pc2");
                    setProgramMode("chromakey");
                }

                //open rtmp connection for mini pro
                if (switcherName.ToLower().Contains("mini") && switcherName.ToLower().Contains("pro"))
                {
                    // Casts the same switcher object to its streaming interface, only for names
                    // containing 'mini' and 'pro', the same condition isAtemMiniPro checks later.
                    m_SwitcherStreamRTMP = (IBMDSwitcherStreamRTMP)m_switcher;
                }

                // setProgramMode never touches the mask, so the keyer mask is reset here and the
                // session starts unmasked.
                clearChromaKeyMask();

                return switcherName.ToLower(); // all is ok
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_connect error ", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// True from a successful ConnectTo until disconnect or disconnectOld clears the reference;
        /// nothing here checks the link itself.
        /// </summary>
        public bool isConnected()
        {
            if (m_switcher != null)
                return true;

            return false;
        }

        //initialize basic parameters
        private void initSwitcherKey()
        {
            // Takes the first keyer of block 1, takes it off air before changing its type to
            // chroma, then caches its parameter interfaces. A cast to an interface the keyer does
            // not implement throws InvalidCastException, which is logged and leaves the later
            // fields null; methods that test those fields then do nothing.
            try
            {
                m_switcherKey = null;

                IBMDSwitcherKeyIterator keyIterator = null;

                IntPtr keyIteratorPtr;
                Guid keyIteratorIID = typeof(IBMDSwitcherKeyIterator).GUID;

                m_mixEffectBlock1.CreateIterator(ref keyIteratorIID, out keyIteratorPtr);
                keyIterator = (IBMDSwitcherKeyIterator)Marshal.GetObjectForIUnknown(keyIteratorPtr);



                if (keyIterator != null)
                {
                    keyIterator.Next(out m_switcherKey);

                    if (m_switcherKey != null)
                    {
                        setKeyOnAir(0);
                        m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma);
                        m_switcherKeyAdvancedChromaParameters = (IBMDSwitcherKeyAdvancedChromaParameters)m_switcherKey;
                        m_switcherKeyFlyParameters = (IBMDSwitcherKeyFlyParameters)m_switcherKey;
                        m_switcherKeyPatternParameters = (IBMDSwitcherKeyPatternParameters)m_switcherKey;
                        m_switcherKeyDVEParameters = (IBMDSwitcherKeyDVEParameters)m_switcherKey;

                        if (m_switcherKeyFlyParameters != null)
                        {
                            m_switcherKeyFlyParameters.SetFly(0);
                        }
                            

                        // The fill defaults to CAMERA1_INPUT and currentforegroundsource is kept
                        // in step with it.
                        m_switcherKey.SetInputFill(CAMERA1_INPUT);
                        currentforegroundsource = CAMERA1_INPUT;

                        // 'normal' turns flying off and sets the key centred at size 1.
                        setSwitcherKeyFlyFromTemplate("normal");
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_initSwitcherKey ", ex.Message);
            }
        }

        /// <summary>
        /// Writes the on-air flag, 1 on and 0 off, and does nothing before initSwitcherKey has
        /// found a keyer.
        /// </summary>
        public void setKeyOnAir(int value)
        {
            try
            {
                if (m_switcherKey != null)
                {
                    m_switcherKey.SetOnAir(value);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setKeyOnAir ", ex.Message);
            }
        }

        /// <summary>
        /// Returns the keyer's on-air flag, or 0 when there is no keyer or the read fails, so 'off'
        /// and 'unknown' look the same to the caller.
        /// </summary>
        public int isKeyOnAir()
        {
            int retvalue = 0;
            try
            {
                if (m_switcherKey != null)
                {
                    m_switcherKey.GetOnAir(out retvalue);
                } 
                return retvalue;
            }
            catch
            {
                return 0;
            }
            
        }

        //SAUVEGARDE DES REGLAGES
        public void SaveSettings()
        {
            // Saves the live switcher state as its startup state; the cast from m_switcher is
            // repeated on every call, and nothing happens when not connected.
            try
            {
                if (m_switcher != null)
                {
                    m_switcherSaveRecall = (IBMDSwitcherSaveRecall)m_switcher;
                    m_switcherSaveRecall.Save(_BMDSwitcherSaveRecallType.bmdSwitcherSaveRecallTypeStartupState);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_SaveSettings ", ex.Message);
            }
        }

        /// <summary>
        /// Undoes the temporary black-and-white and augmented-reality chroma changes before
        /// SaveSettings, so the stored startup state holds the values in force before those modes.
        /// It then removes callbacks and releases the COM wrappers, and since the discovery object
        /// is released and nulled, this instance cannot connect again.
        /// </summary>
        public void disconnect()
        {
            try
            {
                if (CameraBlackAndWhiteMode)
                    setCameraBlackAndWhiteMode(false);
                restoreGreenScreenParams();

                SaveSettings();

                // A failure to remove the callback is swallowed so the release still goes ahead.
                if (m_switcherFairlightAudioMixer != null)
                {
                    try { m_switcherFairlightAudioMixer.RemoveCallback(m_switcherFairlightAudioMixerMonitor); } catch { }
                    ReleaseCom(m_switcherFairlightAudioMixer);
                    m_switcherFairlightAudioMixerMonitor = null;
                }

                try { m_switcher?.RemoveCallback(m_switcherMonitor); } catch { }
                m_switcherMonitor = null;

                if (m_inputMonitors != null)
                {
                    // Clearing the list drops the managed references to the input monitors.
                    m_inputMonitors.Clear();
                }

                // Release COM

                ReleaseCom(m_mixEffectBlock1);
                // Released in child-to-parent order: the mix-effect block, then the switcher, then
                // the discovery object.
                ReleaseCom(m_switcher);
                ReleaseCom(m_switcherDiscovery);

                m_mixEffectBlock1 = null;
                m_switcher = null;
                m_switcherDiscovery = null;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_Disconnect ", ex.Message);
            }
        }

        /// <summary>
        /// Does the same state restoration and save as disconnect, but only drops the block and
        /// switcher references and the switcher callback; the audio mixer callback, the COM
        /// wrappers and the discovery object stay alive.
        /// </summary>
        public void disconnectOld()
        {
            try
            {
                if (CameraBlackAndWhiteMode)
                    setCameraBlackAndWhiteMode(false);

                restoreGreenScreenParams();
                SaveSettings();

                if (m_mixEffectBlock1 != null)
                    m_mixEffectBlock1 = null;
                if (m_switcher != null)
                {
                    m_switcher.RemoveCallback(m_switcherMonitor);
                    m_switcher = null;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_disconnect ", ex.Message);
            }
        }

        //Dispose method for cleaning
        public void Dispose()
        {
            // All cleanup lives in disconnect; running it again after an earlier disconnect meets
            // null fields or swallowed exceptions at each step.
            disconnect();
            GC.SuppressFinalize(this);
        }


               
        /*
        @Section(keying general)
        */
        //chroma auto config stuff

        //return  boolean
        public bool hasChromaKeyAutoConfig()
        {
            // Reports whether colour sampling is currently enabled on the advanced chroma keyer;
            // false when the interface is missing or the read throws.
            try
            {
                int hasautoconfig = 0;

                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    m_switcherKeyAdvancedChromaParameters.GetSamplingModeEnabled(out hasautoconfig);
                }

                return (hasautoconfig != 0);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_hasChromaKeyAutoConfig ", ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Turns colour sampling on and places the sampling cursor at a fixed position and size;
        /// the START_CHROMAKEY_AUTO_CONFIG command takes the key off air before calling this.
        /// </summary>
        public void startChromaKeyAutoConfig()
        {
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    m_switcherKeyAdvancedChromaParameters.SetSamplingModeEnabled(1);
                    m_switcherKeyAdvancedChromaParameters.SetCursorXPosition(2);
                    m_switcherKeyAdvancedChromaParameters.SetCursorYPosition(0);
                    m_switcherKeyAdvancedChromaParameters.SetCursorSize(0.6);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_startChromaKeyAutoConfig ", ex.Message);
            }
        }

        /// <summary>
        /// Only disables sampling; the STOP_CHROMAKEY_AUTO_CONFIG command then puts the key back on
        /// air and reads the sampled colour.
        /// </summary>
        public void stopChromaKeyAutoConfig()
        {
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    m_switcherKeyAdvancedChromaParameters.SetSamplingModeEnabled(0);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_stopChromaKeyAutoConfig ", ex.Message);
            }
        }

        /// <summary>
        /// No null check: before the keyer is set up the call throws and is logged. The float
        /// components widen to doubles for the COM call.
        /// </summary>
        public void setSwitcherKeySampledColor(float Y, float Cb, float Cr)
        {
            try
            {
                m_switcherKeyAdvancedChromaParameters.SetSampledColor(Y, Cb, Cr);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeySampledColor ", ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw sampled components without range conversion; unlike its neighbours it
        /// has no try block, so a missing keyer raises to the caller, which saveGreenScreenParams
        /// catches.
        /// </summary>
        public YCbCrColor getSwitcherKeySampledColorYCbCr()
        {
            double Y, Cb, Cr;
            m_switcherKeyAdvancedChromaParameters.GetSampledColor(out Y, out Cb, out Cr);
            return new YCbCrColor((float)Y, (float)Cb, (float)Cr);
        }

        /// <summary>
        /// Converts the sampled colour to 8-bit RGB by treating each component as a 0..1 fraction
        /// scaled to 0..255, with Cb and Cr centred on 128, then clamping. For Y=Cb=Cr=0.5:
        /// r=127.5+1.402*(-0.5)=126.8 gives 126, g=127.5+0.17+0.36≈128.0 gives 128,
        /// b=127.5+1.772*(-0.5)=126.6 gives 126. There is no try block, so errors reach the caller.
        /// </summary>
        public RGBColor getSwitcherKeySampledColor()
        {
            double Y, Cb, Cr;

            m_switcherKeyAdvancedChromaParameters.GetSampledColor(out Y, out Cb, out Cr);

            RGBColor rgbc = YCbCrToRGB((float)Y, (float)Cb, (float)Cr);

            // The int cast truncates before the clamp at the return, so 255.9 becomes 255 and -0.5
            // becomes 0.
            int r = (int)(Y * 255 + 1.402 * (Cr * 255 - 128));
            int g = (int)(Y * 255 - 0.34414 * (Cb * 255 - 128) - 0.71414 * (Cr * 255 - 128));
            int b = (int)(Y * 255 + 1.772 * (Cb * 255 - 128));

            Console.WriteLine(r.ToString() + " : " + g.ToString() + " :" + b.ToString());

            return new RGBColor((byte)Math.Max(0, Math.Min(255, r)), (byte)Math.Max(0, Math.Min(255, g)), (byte)Math.Max(0, Math.Min(255, b)));
        }

        /// <summary>
        /// Converts through YCbCrToRGB, which treats Cb and Cr as signed offsets around zero;
        /// returns black after logging when the read fails.
        /// </summary>
        public RGBColor getSwitcherKeySampledColorOld()
        {
            try
            {
                double Y, Cb, Cr;

                m_switcherKeyAdvancedChromaParameters.GetSampledColor(out Y, out Cb, out Cr);

                return YCbCrToRGB((float)Y, (float)Cb, (float)Cr);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getSwitcherKeySampledColor ", ex.Message);
                return new RGBColor(0, 0, 0);
            }
            
        }


        /*
        Section (flying key methods) 
            */
        public void setSwitcherKeyFlySizePercent(double percent)
        {
            // A percent below 100 turns flying on and 100 or more turns it off. The size is
            // written only for percent of 10 or more, as percent/100 on both axes: 50 gives fly on
            // and size 0.5, 5 gives fly on with the size unchanged, 150 gives fly off with size
            // 1.5 stored.
            try
            {
                //disable or enable fly mode according to resize activity
                if (percent < 100)
                    m_switcherKeyFlyParameters.SetFly(1);
                else
                    m_switcherKeyFlyParameters.SetFly(0);


                if (percent >= 10)
                {
                    m_switcherKeyFlyParameters.SetSizeX(percent/100);
                    m_switcherKeyFlyParameters.SetSizeY(percent/100);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlySizePercent ", ex.Message);
            }
        }

        /// <summary>
        /// Reports only the horizontal size, as a percent rounded by Convert.ToInt32 (half to even,
        /// so 0.125 gives 12); when the read fails w stays 1 and 100 is returned.
        /// </summary>
        public int getSwitcherKeyFlySizePercent()
        {
            double w = 1;
            try
            {
                m_switcherKeyFlyParameters.GetSizeX(out w);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getSwitcherKeyFlySizePercent ", ex.Message);
            }

            return Convert.ToInt32(w * 100);
        }

        //return the debug string of actual position
        public string setSwitcherKeyFlyPositionPercent(double pospercentx, double pospercenty)
        {
            // Maps fractions of the frame (0..1, y counted downward) into the key's coordinate
            // space of -16..16 across and 9..-9 down: x 0.5 gives 16-0.5*32=0, y 0.25 gives
            // 9-0.25*18=4.5.
            try
            {
                double finalposx = 16.0 - (1.0 - pospercentx) * 32.0;
                double finalposy = 9.0 - (pospercenty * 18);

                m_switcherKeyFlyParameters.SetPositionX(finalposx);
                m_switcherKeyFlyParameters.SetPositionY(finalposy);

                return "[" + pospercentx.ToString() + ":" + pospercenty.ToString() + "]" + "---" + "[" + finalposx + ":" + finalposy + "]";
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlyPositionPercent ", ex.Message);
                return "error";
            }

        }


        /// <summary>
        /// Takes pixel coordinates on a 1920x1080 frame and scales them by 1.666667 (3200/1920,
        /// also 1800/1080) into the ±16/±9 space, then turns flying on. x=0 gives
        /// (1600-3200)/100=-16 and x=1920 gives 16; y=0 gives 9 and y=1080 gives -9.
        /// </summary>
        public string setSwitcherKeyFlyPosition(double x, double y)
        {
            try
            {
                double finalposx = (1600.0 - (3200.0 - x * 1.666667)) / 100;
                double finalposy = (900.0 - (y * 1.666667)) / 100;

                m_switcherKeyFlyParameters.SetPositionX(finalposx);
                m_switcherKeyFlyParameters.SetPositionY(finalposy);
                m_switcherKeyFlyParameters.SetFly(1);
                
                return "";
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlyPosition ", ex.Message);
                return "error";
            }

        }

        /// <summary>
        /// Takes a rectangle in 1920x1080 pixels, scales the key evenly to width/1920 and places it
        /// so its top-left corner lands at (x, y). For width 960 at (0,0): size 0.5, horizontal
        /// border (3200-1600)/2=800, vertical border (1800-900)/2=450, giving position (-8, 4.5),
        /// the centre of the top-left quarter.
        /// </summary>
        public string setSwitcherKeyFlyPositionAndSize(double x, double y, double width, double height)
        {
            try
            {
                //keyframer horizontale = 3200 => widht * 500/3200;
                double sizepercent = width * 1.666667 / 3200;
                // The borders are the half-gaps, in hundredths of the coordinate space, around a
                // centred key of this size; offsetting the centre by them puts the key's left and
                // top edges on the frame edge before x and y are added.
                double bordervalueh = ((3200 - (3200 * sizepercent)) / 2);
                double bordervaluev = ((1800 - (1800 * sizepercent)) / 2);

                m_switcherKeyFlyParameters.SetSizeX(sizepercent);
                m_switcherKeyFlyParameters.SetSizeY(sizepercent);

                //so, basicaly, in this mode, the center of the nex image is theorically the center of the original image.
                //applying a transformation consisting in making a 0 centered size gap
                double positionxpercent = (-bordervalueh + (x * 1.666667)) / 100;
                double positionypercent = (bordervaluev - (y * 1.666667)) / 100;

                m_switcherKeyFlyParameters.SetPositionX(positionxpercent);
                m_switcherKeyFlyParameters.SetPositionY(positionypercent);
                m_switcherKeyFlyParameters.SetFly(1);

                return "";
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlyPositionAndSize ", ex.Message);
                return "error";
            }

        }



        /// <summary>
        /// Writes raw position and size in the key's own units without touching the fly flag; the
        /// templates call this after setting the flag themselves.
        /// </summary>
        public void setSwitcherKeyFlySize(double px, double py, double sx, double sy)
        {
            try
            {
                m_switcherKeyFlyParameters.SetPositionX(px);
                m_switcherKeyFlyParameters.SetPositionY(py);
                m_switcherKeyFlyParameters.SetSizeX(sx);
                m_switcherKeyFlyParameters.SetSizeY(sy);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlySize ", ex.Message);
            }
        }

        /// <summary>
        /// Steps both axes by 0.01. It grows only while both are at most 0.99, so it tops out near
        /// 1.0, and for any action other than 'increase' it shrinks only while both are above 0.01;
        /// 0.5 becomes 0.51 or 0.49.
        /// </summary>
        public void resizeSwitcherKeyFly(string action)
        {
            try
            {
                double sizex, sizey;

                m_switcherKeyFlyParameters.GetSizeX(out sizex);
                m_switcherKeyFlyParameters.GetSizeY(out sizey);

                if (action.Equals("increase"))
                {
                    if (sizex <= 0.99 && sizey <= 0.99)
                    {
                        sizex = sizex + 0.01;
                        sizey = sizey + 0.01;

                        m_switcherKeyFlyParameters.SetSizeX(sizex);
                        m_switcherKeyFlyParameters.SetSizeY(sizey);
                    }
                }
                else
                {
                    if (sizex > 0.01 && sizey > 0.01)
                    {
                        sizex = sizex - 0.01;
                        sizey = sizey - 0.01;

                        m_switcherKeyFlyParameters.SetSizeX(sizex);
                        m_switcherKeyFlyParameters.SetSizeY(sizey);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_resizeSwitcherKeyFly ", ex.Message);
            }
        }

        //deplacement d'un certain montant dans les directions gauche/droite/haut/bas

        public void moveSwitcherKeyFly(string direction)
        {
            // Moves by 0.1 in the chosen direction while the position is inside ±16 across or ±9
            // up and down; 'top' raises y because positive y is up in this space, and an unknown
            // direction changes nothing.
            try
            {
                double positiony, positionx;

                m_switcherKeyFlyParameters.GetPositionX(out positionx);
                m_switcherKeyFlyParameters.GetPositionY(out positiony);

                switch (direction)
                {
                    case "left":
                        if (positionx > -16)
                        {
                            positionx -= 0.1;
                            m_switcherKeyFlyParameters.SetPositionX(positionx);
                        }
                        break;
                    case "right":
                        if (positionx < 16)
                        {
                            positionx += 0.1;
                            m_switcherKeyFlyParameters.SetPositionX(positionx);
                        }
                        break;
                    case "top":
                        if (positiony < 9)
                        {
                            positiony += 0.1;
                            m_switcherKeyFlyParameters.SetPositionY(positiony);
                        }
                        break;
                    case "bottom":
                        if (positiony > -9)
                        {
                            positiony -= 0.1;
                            m_switcherKeyFlyParameters.SetPositionY(positiony);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_moveSwitcherKeyFly ", ex.Message);
            }
        }


        /// <summary>
        /// Centres the key at full size but leaves the fly flag as it was.
        /// </summary>
        public void resetSwitcherKeyFlySize()
        {
            try
            {
                m_switcherKeyFlyParameters.SetPositionX(0);
                m_switcherKeyFlyParameters.SetPositionY(0);
                m_switcherKeyFlyParameters.SetSizeX(1);
                m_switcherKeyFlyParameters.SetSizeY(1);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_resetSwitcherKeyFlySize ", ex.Message);
            }
        }

        /// <summary>
        /// Writes the current position and size to presetN.txt, resolved against the process's
        /// working directory, as four key=value lines, replacing any earlier file. Numbers use the
        /// current culture's format, which loadSwitcherKeyFlyPreset reads back with the same
        /// culture.
        /// </summary>
        public void saveSwitcherKeyFlyPreset(int presetnum)
        {
            try
            {
                //sauve les parametre de position dans un fichier 
                double posx = 0, posy = 0, sizex = 0, sizey = 0;

                m_switcherKeyFlyParameters.GetPositionX(out posx);
                m_switcherKeyFlyParameters.GetPositionY(out posy);
                m_switcherKeyFlyParameters.GetSizeX(out sizex);
                m_switcherKeyFlyParameters.GetSizeY(out sizey);

                string filepath = "" + "preset" + presetnum.ToString() + ".txt";

                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }

                StreamWriter fileWriter = File.CreateText(filepath);
                fileWriter.WriteLine("x=" + posx.ToString());
                fileWriter.WriteLine("y=" + posy.ToString());
                fileWriter.WriteLine("width=" + sizex.ToString());
                fileWriter.WriteLine("height=" + sizey.ToString());

                fileWriter.Close();
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_saveSwitcherKeyFlyPreset ", ex.Message);
            }
        }

        /// <summary>
        /// Parses each line by key: 'x=', 'y=', 'width=' and 'height=' are found with Contains,
        /// stripped and converted with the current culture. Keys missing from the file leave their
        /// value at 0, so a file without width or height gives a zero-size key. A missing file
        /// leaves the key untouched; otherwise flying is switched on.
        /// </summary>
        public void loadSwitcherKeyFlyPreset(int presetnum)
        {
            try
            {
                //charge les parametres de position depuis un fichier 
                double posx = 0, posy = 0, sizex = 0, sizey = 0;

                string filepath = "" + "preset" + presetnum.ToString() + ".txt";

                if (File.Exists(filepath))
                {
                    using (StreamReader sr = new StreamReader(filepath))
                    {
                        string line;
                        // Read and display lines from the file until the end of 
                        // the file is reached.
                        while ((line = sr.ReadLine()) != null)
                        {
                            Console.WriteLine(line);

                            // After a matched prefix is stripped, the remaining number contains no
                            // other key, and 'width=' and 'height=' do not contain 'x=' or 'y=',
                            // so each line sets at most one value.
                            if (line.Contains("x="))
                            {
                                line = line.Replace("x=", "");
                                posx = Convert.ToDouble(line);
                            }

                            if (line.Contains("y="))
                            {
                                line = line.Replace("y=", "");
                                posy = Convert.ToDouble(line);
                            }


                            if (line.Contains("width="))
                            {
                                line = line.Replace("width=", "");
                                sizex = Convert.ToDouble(line);
                            }

                            if (line.Contains("height="))
                            {
                                line = line.Replace("height=", "");
                                sizey = Convert.ToDouble(line);
                            }

                        }
                        m_switcherKeyFlyParameters.SetPositionX(posx);
                        m_switcherKeyFlyParameters.SetPositionY(posy);
                        m_switcherKeyFlyParameters.SetSizeX(sizex);
                        m_switcherKeyFlyParameters.SetSizeY(sizey);

                        m_switcherKeyFlyParameters.SetFly(1);

                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_loadSwitcherKeyFlyPreset ", ex.Message);
            }
        }

        /// <summary>
        /// True when flying is off; false when flying is on, when the fly interface is missing or
        /// when the read fails.
        /// </summary>
        public bool isSwitcherKeyFlyFullScreen()
        {
            try
            {
                if (m_switcherKeyFlyParameters != null)
                {
                    int fly = 0;
                    m_switcherKeyFlyParameters.GetFly(out fly);
                    if (fly > 0)
                        return false;
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_isSwitcherKeyFlyFullScreen ", ex.Message);
            }

            return false;
        }


        //apply a template
        public void setSwitcherKeyFlyFromTemplate(string _template)
        {
            // Sets the fly flag first, off for 'normal' and 'speakerfullsize' and on for anything
            // else, including unknown names, then the named geometry in ±16/±9 units. For example
            // 'speaker50%left' at (-8,-4.5) with size 0.5 spans x -16..0 and y -9..0, the
            // bottom-left quarter.
            try
            {
                

                if (m_switcherKeyFlyParameters != null)
                {
                    if (_template.Equals("normal") || _template.Equals("speakerfullsize"))
                        m_switcherKeyFlyParameters.SetFly(0);
                    else
                        m_switcherKeyFlyParameters.SetFly(1);


                    switch (_template)
                    {
                        case "richmedialeft":
                            // Size 0.33 is 10.56 units wide, so centre -10.68 puts the left edge
                            // at -15.96, with the key centred vertically.
                            setSwitcherKeyFlySize(-10.68, 0, 0.33, 0.33);
                            break;

                        case "speaker75%left":
                            setSwitcherKeyFlySize(-4, -2.2, 0.75, 0.75);
                            break;

                        case "speaker75%right":
                            setSwitcherKeyFlySize(4, -2.2, 0.75, 0.75);
                            break;

                        case "speaker50%left":
                        case "smallspeakerleft":
                            setSwitcherKeyFlySize(-8, -4.5, 0.5, 0.5);
                            break;

                        case "speaker50%right":
                        case "smallspeakerright":
                            setSwitcherKeyFlySize(8, -4.5, 0.5, 0.5);
                            break;

                        case "pipbottomleft":
                            // A quarter-size key is 8 by 4.5 units, so centre (-11.9,-6.7) spans x
                            // -15.9..-7.9 and y -8.95..-4.45, just inside the bottom-left corner.
                            setSwitcherKeyFlySize(-11.9, -6.7, 0.25, 0.25);
                            break;


                        case "pipscreen":
                            setSwitcherKeyFlySize(6, 0, 0.6, 0.6);
                            break;

                        case "speaker35%left":
                        case "extrasmallspeakerleft":
                            // At size 0.35 the key is 11.2 by 6.3 units, so (-10.4,-5.85) puts its
                            // edges exactly on the left and bottom borders of the frame.
                            setSwitcherKeyFlySize(-10.4, -5.85, 0.35, 0.35);
                            break;

                        case "speaker35%right":
                        case "extrasmallspeakerright":
                            setSwitcherKeyFlySize(10.4, -5.85, 0.35, 0.35);
                            break;

                        case "speakerfullsize":
                        case "normal":
                            setSwitcherKeyFlySize(0, 0, 1, 1);
                            break;


                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeyFlyFromTemplate ", ex.Message);
            }
        }

        /// <summary>
        /// Reads the keyer's can-fly value, 0 meaning false; a missing interface or a failed read
        /// also gives false.
        /// </summary>
        public bool getSwitcherCanFly()
        {
            int canfly = 0;

            try
            {
                if (m_switcherKeyFlyParameters != null)
                {
                    m_switcherKeyFlyParameters.GetCanFly(out canfly);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getSwitcherCanFly ", ex.Message);
            }

            if (canfly == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes the fly flag itself: true turns flying on and false turns it off;
        /// SET_OVERLAY_FULLSCREEN and UpdateAtemCameraAsync use the false case.
        /// </summary>
        public void setSwitcherCanFly(bool _value)
        {
            try
            {
                if (m_switcherKeyFlyParameters != null)
                {
                    if (_value)
                        m_switcherKeyFlyParameters.SetFly(1);
                    else
                        m_switcherKeyFlyParameters.SetFly(0);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherCanFly ", ex.Message);
            }
        }

        //to set a key parameter
        /// <summary>
        /// MASK
        ///foreground:0-10;background:10- 20;edge:20-100
        /// </summary>
        /// <param name="paramname"></param>
        /// <param name="value"></param>
        public void setAdvancedChromaKeyParameter(string paramname, int value)
        {
            // Divides by 10, so 5 becomes level 0.5; any other name is ignored here, unlike
            // setChromaKeyParameter, which divides by 100 and also handles 'edge'.
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {

                    if (paramname.Equals("foreground"))
                    {
                        double val = (((double)value) / 10);
                        m_switcherKeyAdvancedChromaParameters.SetForegroundLevel(val);
                    }

                    if (paramname.Equals("background"))
                    {
                        double val = (((double)value) / 10);
                        m_switcherKeyAdvancedChromaParameters.SetBackgroundLevel(val);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setAdvancedChromaKeyParameter ", ex.Message);
            }
        }

        /// <summary>
        /// true repeats the sampling setup of startChromaKeyAutoConfig; false only turns sampling
        /// off.
        /// </summary>
        public void setSwitcherKeySamplingMode(bool _value)
        {
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    if (_value)
                    {
                        m_switcherKeyAdvancedChromaParameters.SetSamplingModeEnabled(1);
                        m_switcherKeyAdvancedChromaParameters.SetCursorXPosition(2);
                        m_switcherKeyAdvancedChromaParameters.SetCursorYPosition(0);
                        m_switcherKeyAdvancedChromaParameters.SetCursorSize(0.6);
                    }
                    else
                    {
                        m_switcherKeyAdvancedChromaParameters.SetSamplingModeEnabled(0);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setSwitcherKeySamplingMode ", ex.Message);
            }
        }

        /// <summary>
        /// Loads the file-based preset, then records its number so saveSpeakerPreset writes back to
        /// the same file; the number is recorded even when no file exists.
        /// </summary>
        public void loadSpeakerPreset(int preset)
        {
            loadSwitcherKeyFlyPreset(preset);
            currentspeakerpreset = preset;
        }

        /// <summary>
        /// Does nothing until a preset above 0 has been loaded, since currentspeakerpreset starts
        /// at 0.
        /// </summary>
        public void saveSpeakerPreset()
        {
            if (currentspeakerpreset > 0)
                saveSwitcherKeyFlyPreset(currentspeakerpreset);
                
        }

        /*
            Section: speakerpreset
        */
        //return the speaker view preset id for app services
        public int getCurrentSpeakerPreset()
        {
            return currentspeakerpreset;
        }
        //when resolution vary from standard to high speakerview 
        public void changeSpeakerView(string param)
        {


            switch (param)
            {
                case "left":
                    break;
                case "up":
                    break;
                case "right":
                    break;
                case "down":
                    break;
                case "downleft":
                    break;
                case "downright":
                    break;
                case "upleft":
                    break;
                case "upright":
                    break;
            }
        }

        //apply chroma key advanced settings, value 0/100 mapped to 0/1
        public void setChromaKeyParameter(string paramname, int value)
        {
            // Maps a 0..100 value to the switcher's 0..1 level, e.g. 45 becomes 0.45; the name
            // must be exactly 'foreground', 'background' or 'edge', otherwise nothing is written.
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    double val = ((double)value / 100);
                    if (paramname.Equals("foreground"))
                    {

                        m_switcherKeyAdvancedChromaParameters.SetForegroundLevel(val); //get value 0/1 from 0/100                   
                    }

                    if (paramname.Equals("background"))
                    {
                        m_switcherKeyAdvancedChromaParameters.SetBackgroundLevel(val); ; //get value 0/1 from 0/100                   
                    }

                    if (paramname.Equals("edge"))
                    {                        
                        m_switcherKeyAdvancedChromaParameters.SetKeyEdge(val);  //get value 0/1 from 0/100                                                                       
                    }

                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setChromaKeyParameter ", ex.Message);
            }
        }

        /// <summary>
        /// Takes a snapshot of the current chroma settings, unless one is already pending, then
        /// overwrites them with fixed levels and a fixed sampled colour, so the next
        /// restoreGreenScreenParams returns to the values from before augmented reality.
        /// </summary>
        private void setAugmentedRealityParams()
        {
            saveGreenScreenParams();

            setChromaKeyParameter("background", 50);
            setChromaKeyParameter("foreground", 10);
            setChromaKeyParameter("edge", 70);

            setSwitcherKeySampledColor(0.5468f, 0.2501f, 0.1847f);

        }

        /// <summary>
        /// Sets key saturation to 0 or back to 1, and records the state only when the advanced
        /// chroma interface exists, so the property stays false on a keyer without it.
        /// </summary>
        private void setCameraBlackAndWhiteMode(bool isOn)
        {
            try
            {
                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    if(isOn)
                        m_switcherKeyAdvancedChromaParameters.SetSaturation(0.0);
                    else
                        m_switcherKeyAdvancedChromaParameters.SetSaturation(1.0);

                    CameraBlackAndWhiteMode = isOn;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setCameraBlackAndWhiteMode ", ex.Message);
            }

        }

        /// <summary>
        /// Copies the levels as 0..100 integers from getChromaKeyParameter and the sampled colour
        /// as raw YCbCr. The flag makes repeated calls keep the first snapshot, and if reading the
        /// colour throws, the flag stays false and no restore follows.
        /// </summary>
        private void saveGreenScreenParams()
        {
            try
            {
                if (!isChromakeyParamsSaved)
                {
                    savedchromakeyparams.background = getChromaKeyParameter("background");
                    savedchromakeyparams.foreground = getChromaKeyParameter("foreground");
                    savedchromakeyparams.edge = getChromaKeyParameter("edge");

                    YCbCrColor yc = getSwitcherKeySampledColorYCbCr();
                    savedchromakeyparams.Y = yc.Y;
                    savedchromakeyparams.Cb = yc.Cb;
                    savedchromakeyparams.Cr = yc.Cr;

                    isChromakeyParamsSaved = true;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_saveGreenScreenParams ", ex.Message);
            }
        }

        /// <summary>
        /// Writes the snapshot back and clears the flag, so each snapshot is restored at most once;
        /// every setProgramMode case except augmented reality calls it, and so does disconnect.
        /// Rounding to whole percent means a saved level of 0.437 comes back as 0.44.
        /// </summary>
        private void restoreGreenScreenParams()
        {

            try
            {

                if (isChromakeyParamsSaved)
                {
                    setChromaKeyParameter("background", savedchromakeyparams.background);
                    setChromaKeyParameter("foreground", savedchromakeyparams.foreground);
                    setChromaKeyParameter("edge", savedchromakeyparams.edge);

                    setSwitcherKeySampledColor(savedchromakeyparams.Y, savedchromakeyparams.Cb, savedchromakeyparams.Cr);

                    isChromakeyParamsSaved = false;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_restoreGreenScreenParams ", ex.Message);
            }

        }

        /// <summary>
        /// Returns the level times 100, rounded to an integer by Math.Round with half to even, so
        /// 0.125 gives 12; an unknown name or a missing interface returns 0.
        /// </summary>
        public int getChromaKeyParameter(string paramname)
        {
            try
            {
                double val = 0;
                int ival = 0;

                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    if (paramname.Equals("foreground"))
                        m_switcherKeyAdvancedChromaParameters.GetForegroundLevel(out val);

                    if (paramname.Equals("background"))
                        m_switcherKeyAdvancedChromaParameters.GetBackgroundLevel(out val);

                    if (paramname.Equals("edge"))
                        m_switcherKeyAdvancedChromaParameters.GetKeyEdge(out val);

                    ival = (int)Math.Round(val * 100);
                }

                return ival;

            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getChromaKeyParameter ", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Yields '' when the interface is missing, otherwise six comma-separated integers; the RGB
        /// part comes from getSwitcherKeySampledColor, so a failing colour read turns the whole
        /// result into ''.
        /// </summary>
        public string getChromaKeyParametersText()
        {
            try
            {
                //str(Foreground) + "," + str(Background) + "," + str(Edge) + "," + R,G,B
                string str = "";
                int ival = 0;
                double val = 0;

                if (m_switcherKeyAdvancedChromaParameters != null)
                {
                    m_switcherKeyAdvancedChromaParameters.GetForegroundLevel(out val);
                    ival = (int)Math.Round(val * 100);
                    str += ival.ToString();

                    m_switcherKeyAdvancedChromaParameters.GetBackgroundLevel(out val);
                    ival = (int)Math.Round(val * 100);
                    str += "," + ival.ToString();

                    m_switcherKeyAdvancedChromaParameters.GetKeyEdge(out val);
                    ival = (int)Math.Round(val * 100);
                    str += "," + ival.ToString();

                    RGBColor rgbc = getSwitcherKeySampledColor();
                    str += "," + rgbc.R.ToString() + "," + rgbc.G.ToString() + "," + rgbc.B.ToString();
                }

                return str;

            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getChromaKeyParametersText ", ex.Message);
                return "";
            }
        }

        //create a black mask with a width of 16 values started on the correct side
        public void setChromaKeyMaskFromMode(string _cropmode, int _cropwidth = 0)
        {
            // An empty mode keeps the previous cropmode, and a width outside 8..24 (or the default
            // 0) keeps cropwidth, which starts at 16. Edges are in ±16 units: 'left' with 16 sets
            // -16 and 0, 'right' sets 0 and 16, 'center' with 14 sets -7 and 7 (integer halves, so
            // 15 also gives -7 and 7), 'none' resets and disables the mask, and any other mode
            // leaves it unchanged.
            try
            {
                if (!_cropmode.Equals(""))
                    cropmode = _cropmode;

                if (_cropwidth > 0)
                    if ((_cropwidth >= 8) && (_cropwidth <= 24))
                        cropwidth = _cropwidth;


                if (m_switcherKey != null)
                {
                    if (cropmode.Equals("left"))
                    {
                        m_switcherKey.SetMaskLeft(-16);
                        m_switcherKey.SetMaskRight(-16 + cropwidth);
                        m_switcherKey.SetMasked(1);
                    }
                    else if (cropmode.Equals("right"))
                    {
                        m_switcherKey.SetMaskLeft(16 - cropwidth);
                        m_switcherKey.SetMaskRight(16);
                        m_switcherKey.SetMasked(1);
                    }
                    else if (cropmode.Equals("center"))
                    {
                        m_switcherKey.SetMaskLeft(0 - (cropwidth / 2));
                        m_switcherKey.SetMaskRight(cropwidth / 2);
                        m_switcherKey.SetMasked(1);
                    }
                    else if (cropmode.Equals("none"))
                    {
                        m_switcherKey.ResetMask();
                        m_switcherKey.SetMasked(0);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setChromaKeyMaskFromMode ", ex.Message);
            }
        }

        /// <summary>
        /// Converts percentages to mask edges in the ±16/±9 space: left 10 gives 16-0.9*32=-12.8,
        /// right 100 gives 16, top 0 gives 9 and bottom 100 gives -9, so 0/100/0/100 covers the
        /// whole frame. No range check here; SET_CROP checks 0..100 before calling.
        /// </summary>
        public void setChromaKeyMask(double left, double right, double top, double bottom)
        {
            try
            {
                if (m_switcherKey != null)
                {
                    double finalleft = 16.0 - (1.0 - left / 100.0) * 32.0;
                    double finalright = 16.0 - (1.0 - right / 100.0) * 32.0;
                    double finaltop = 9.0 - ((top / 100.0) * 18.0);
                    double finalbottom = 9.0 - ((bottom / 100.0) * 18.0);

                    m_switcherKey.SetMaskLeft(finalleft);
                    m_switcherKey.SetMaskRight(finalright);

                    m_switcherKey.SetMaskTop(finaltop);
                    m_switcherKey.SetMaskBottom(finalbottom);

                    m_switcherKey.SetMasked(1);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setChromaKeyMask ", ex.Message);
            }


        }

        /// <summary>
        /// ResetMask puts the edges back to their defaults and SetMasked(0) switches masking off;
        /// connect calls this at startup.
        /// </summary>
        public void clearChromaKeyMask()
        {
            try
            {
                if (m_switcherKey != null)
                {
                    //reset the values
                    m_switcherKey.ResetMask();
                    m_switcherKey.SetMasked(0);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_clearChromaKeyMask ", ex.Message);
            }
        }
        
        /// <summary>
        /// Maps a source name, ignoring case, to an input and sets it as the key fill. An unknown
        /// name keeps and re-applies the previous foreground input. In camera view the same input
        /// also goes to program, because that view shows the camera on program with the key off.
        /// </summary>
        public void setForegroundSrc(string src)
        {
            try
            {
                if (m_switcherKey != null)
                {

                    int programmedsrc = getProgramInput();


                    switch (src.ToLower())
                    {
                        case "camera":
                            currentforegroundsource = CAMERA1_INPUT;
                            break;
                        case "avatar":
                            currentforegroundsource = CAMERA3_INPUT;
                            break;
                        // All these names resolve to LAPTOP_INPUT, which SetLaptopInput may have
                        // moved from HDMI 4 to HDMI 1.
                        case "laptop":
                        case "pc":
                        case "pc2":
                        case "ppt":
                        case "img1":
                        case "img2":
                        case "pres":
                        case "video":
                            currentforegroundsource = LAPTOP_INPUT;
                            break;
                        case "appletv":
                            currentforegroundsource = LAPTOP_INPUT;
                            break;
                        //specific usage to mount fixed studios with 4 or 5 perpective
                        case "camera2input":
                            currentforegroundsource = CAMERA2_INPUT;
                            break;
                        case "camera3input":
                            currentforegroundsource = CAMERA3_INPUT;
                            break;
                        case "camera4input":
                            currentforegroundsource = CAMERA4_INPUT;
                            break;
                        case "camera5input":
                            currentforegroundsource = CAMERA5_INPUT;
                            break;
                        case "camera6input":
                            currentforegroundsource = CAMERA6_INPUT;
                            break;
                        case "camera7input":
                            currentforegroundsource = CAMERA7_INPUT;
                            break;
                        case "color":
                            currentforegroundsource = COLOR;
                            break;

                        case "bars":
                            currentforegroundsource = BARS;
                            break;

                    }

                    if (isCameraView())
                    {
                        setProgramInput(currentforegroundsource);
                    }
                   
                    m_switcherKey.SetInputFill(currentforegroundsource);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setForegroundSrc ", ex.Message);
            }

        }

        //src : presentation/laptop/ppt/camera/avatar/pc2
        public void setBackgroundSrc(string src)
        {
            // Resets currentpreviewsource to the camera input even when there is no keyer. With a
            // keyer it maps the name to currentbackgroundsource and sends that to program, and
            // setProgramInput copies it to preview too. An unknown name re-applies the previous
            // background.
            try
            {
                currentpreviewsource = CAMERA1_INPUT;

                if (m_switcherKey != null)
                {
                    int programmedsrc = getProgramInput();

                    switch (src.ToLower())
                    {
                        case "camera":
                            currentbackgroundsource = CAMERA1_INPUT;
                            break;
                        case "avatar":
                            currentbackgroundsource = CAMERA3_INPUT;
                            break;
                        case "laptop":
                        case "pc":
                        case "pc2":
                        case "pres":
                            currentbackgroundsource = LAPTOP_INPUT;
                            break;
                        case "appletv":
                            currentbackgroundsource = LAPTOP_INPUT;
                            break;
                        case "exthdmi":
                            currentbackgroundsource = CAMERA3_INPUT;
                            break;
                        case "img1":
                        case "img2":
                        case "image":
                            currentbackgroundsource = LAPTOP_INPUT;
                            break;
                        case "color":
                            currentbackgroundsource = COLOR;
                            break;

                        case "bars":
                            currentbackgroundsource = BARS;
                            break;

                        case "camera3input":
                            currentbackgroundsource = CAMERA3_INPUT;
                            break;
                        case "camera2input":
                            currentbackgroundsource = CAMERA2_INPUT;
                            break;
                        case "camera4input":
                            currentbackgroundsource = CAMERA4_INPUT;
                            break;
                        case "camera5input":
                            currentbackgroundsource = CAMERA5_INPUT;
                            break;
                        case "camera6input":
                            currentbackgroundsource = CAMERA6_INPUT;
                            break;
                        case "camera7input":
                            currentbackgroundsource = CAMERA7_INPUT;
                            break;
                    }

                    setProgramInput(currentbackgroundsource);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setBackgroundSrc ", ex.Message);
            }

        }

        /// <summary>
        /// Records the mode and resets the next-transition selection, then, with a keyer present,
        /// sets inputs, key type, on-air state and view for that mode; keyed modes widen the
        /// selection to include the key. setProgramInput also sets preview, so each case sets
        /// preview again afterwards. An unknown mode changes only currentVideoMode and the
        /// selection.
        /// </summary>
        public void setProgramMode(string mode)
        {
            try
            {
                currentVideoMode = mode;
                setNextTransitionSelection(1); // Background only

                if (m_switcherKey != null)
                {
                    switch (mode)
                    {
                        case "chromakey":
                        case "greenscreen":
                            // Undoes any augmented-reality chroma override before keying the
                            // camera over the laptop.
                            restoreGreenScreenParams();
                            currentforegroundsource = CAMERA1_INPUT;
                            currentbackgroundsource = LAPTOP_INPUT;

                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = LAPTOP_INPUT;
                            setPreviewInput(currentpreviewsource);
                            m_switcherKey.SetInputFill(currentforegroundsource);
                            m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma);

                            setNextTransitionSelection(3); //Background, Key-1									   
                            setKeyOnAir(1);
                            setCurrentView(mode);
                            break;

                        case "camera":
                        case "speaker":
                            restoreGreenScreenParams();
                            currentforegroundsource = CAMERA1_INPUT;
                            currentbackgroundsource = LAPTOP_INPUT;

                            setProgramInput(currentforegroundsource);
                            currentpreviewsource = LAPTOP_INPUT;
                            setPreviewInput(currentpreviewsource);
                            m_switcherKey.SetInputFill(currentforegroundsource);

                            setCurrentView(mode);

                            setKeyOnAir(0);
                            break;

                        case "augmentedreality":
                            // The roles swap here: LAPTOP_INPUT is the keyed fill and the camera
                            // is the background.
                            setAugmentedRealityParams(); //kind of autoconfig

                            currentforegroundsource = LAPTOP_INPUT;
                            currentbackgroundsource = CAMERA1_INPUT;

                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = CAMERA1_INPUT;
                            setPreviewInput(currentpreviewsource);
                            m_switcherKey.SetInputFill(currentforegroundsource);
                            m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma);


                            setNextTransitionSelection(3); //Background, Key-1									   
                            setKeyOnAir(1);
                            setCurrentView(mode);
                            break;


                        case "background":
                        case "screencast":
                        case "audiopodcast":
                        case "videopodcast":
                            restoreGreenScreenParams();
                            currentbackgroundsource = LAPTOP_INPUT;
                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = CAMERA1_INPUT;
                            setPreviewInput(currentpreviewsource);

                            setKeyOnAir(0);
                            setCurrentView(mode);
                            
                            // Resets fly geometry to the full-size template while the key is off
                            // air.
                            setSwitcherKeyFlyFromTemplate("normal");
                            break;

                        case "richmedia":
                            restoreGreenScreenParams();
                            currentforegroundsource = CAMERA1_INPUT;
                            currentbackgroundsource = LAPTOP_INPUT;

                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = LAPTOP_INPUT;
                            setPreviewInput(currentpreviewsource);
                            m_switcherKey.SetInputFill(currentforegroundsource);
                            //single stream / put image of user in laptop

                            if (overlaypattern.Equals("") || overlaypattern.Equals("landscape"))
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE);
                            else
                            {
                                // Any stored shape other than empty or 'landscape' arrives here
                                // and always gets the circle pattern, whatever shape was stored.
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypePattern);
                                applyCurrentOverlayPattern("circle");
                            }


                            setNextTransitionSelection(3); //Background, Key-1									   
                            setKeyOnAir(1);
                            setCurrentView(mode);
                            setSwitcherKeyFlyFromTemplate("richmedialeft");
                            break;

                        case "pip":
                            restoreGreenScreenParams();
                            currentforegroundsource = CAMERA1_INPUT;
                            currentbackgroundsource = LAPTOP_INPUT;

                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = LAPTOP_INPUT;
                            setPreviewInput(currentpreviewsource);
                            m_switcherKey.SetInputFill(currentforegroundsource);
                            //double stream / put image of user in laptop with recorded audio
                            if ((overlaypattern.Equals("")) || overlaypattern.Equals("landscape"))
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE);
                            else
                            {
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypePattern);
                                applyCurrentOverlayPattern("circle");
                            }

                            setNextTransitionSelection(3); //Background, Key-1									   
                            setKeyOnAir(1);
                            setCurrentView(mode);
                            setSwitcherKeyFlyFromTemplate("pipbottomleft");
                            break;

                        case "pipscreen":
                            restoreGreenScreenParams();
                            // pipscreen swaps roles the same way as augmented reality: the laptop
                            // is the flown fill over the camera background.
                            currentforegroundsource = LAPTOP_INPUT;
                            currentbackgroundsource = CAMERA1_INPUT;

                            setProgramInput(currentbackgroundsource);
                            currentpreviewsource = CAMERA1_INPUT;
                            setPreviewInput(currentpreviewsource);

                            m_switcherKey.SetInputFill(currentforegroundsource);
                            //PiP Screen / put image of user in laptop
                            m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE);

                            setNextTransitionSelection(3); //Background, Key-1									   
                            setKeyOnAir(1);
                            setCurrentView(mode);
                            setSwitcherKeyFlyFromTemplate("pipscreen");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setProgramMode ", ex.Message);
            }
        }

        public bool isAvatarMode()
        {
            try
            {
                return avatarmode;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the block is missing or the read fails; Convert.ToInt32 narrows the long
        /// input ID and throws, then logs, for IDs beyond int range.
        /// </summary>
        private int getProgramInput()
        {
            try
            {
                long programinput = 0;
                m_mixEffectBlock1.GetProgramInput(out programinput);
                return Convert.ToInt32(programinput);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getProgramInput ", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Writes program and then copies the same input to preview, so callers that want a
        /// different preview must call setPreviewInput afterwards.
        /// </summary>
        private void setProgramInput(int input)
        {
            try
            {
                if (m_mixEffectBlock1 != null)
                {
                    m_mixEffectBlock1.SetProgramInput(input);
                }

                setPreviewInput(input);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setProgramInput ", ex.Message);
            }

        }

        private void setPreviewInput(int input)
        {
            try
            {
                if (m_mixEffectBlock1 != null)
                {
                    m_mixEffectBlock1.SetPreviewInput(input);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setPreviewInput ", ex.Message);
            }
        }

        /*
         
            Section : resolution / signal / frame rate
         
             */

        public void refreshVideoMode(string _videomode)
        {
            // GetVideoHeight refreshes the videomode field first, and an empty argument means the
            // current format. The switcher is set to the alternate format from getAltVideoMode,
            // the calling thread sleeps 2 s, then the target is set. When the current format has
            // no alternate, only the target is set.
            try
            {
                GetVideoHeight();

                if (_videomode.Equals(""))
                    _videomode = videomode;

                setVideoMode(getAltVideoMode());
                Thread.Sleep(2000);
                setVideoMode(_videomode);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_refreshVideoMode ", ex.Message);
            }
            
        }

        public string getVideoMode()
        {
            return videomode;
        }

        /// <summary>
        /// Picks a different format of the same resolution to step through; for 2160p2997 it falls
        /// back to 1080p50. Formats not listed give '', which setVideoMode ignores.
        /// </summary>
        private string getAltVideoMode()
        {
            switch (videomode)
            {
                case "1080p25":
                    return "1080p50";

                case "1080p50":
                    return "1080p60";

                case "1080p5994":
                    return "1080p50";

                case "1080p60":
                    return "1080p50";

                case "1080i50":
                    return "1080i60";

                case "1080i5994":
                case "1080i60":
                    return "1080i50";

                case "720p50":
                    return "720p60";

                case "720p5994":
                case "720p60":
                    return "720p50";

                case "2160p2997":
                    return "1080p50";

            }

            return "";
        }

        /// <summary>
        /// Maps text format names to the switcher enum; '1080p60', '1080i60' and '720p60' select
        /// the 59.94 modes. Unknown or empty names do nothing, and any switcher error is swallowed
        /// without logging.
        /// </summary>
        public void setVideoMode(string destvideomode = "")
        {
            try
            {
                if (!destvideomode.Equals(""))
                {
                    switch (destvideomode)
                    {
                        case "1080p25":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p25);
                            break;

                        case "1080p50":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p50);
                            break;

                        case "1080p5994":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p5994);
                            break;

                        case "1080p60":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p5994);
                            break;

                        case "1080i50":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080i50);
                            break;

                        case "1080i5994":
                        case "1080i60":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080i5994);
                            break;

                        case "720p50":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode720p50);
                            break;

                        case "720p5994":
                        case "720p60":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode720p5994);
                            break;

                        case "2160p2997":
                            m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode4KHDp2997);
                            break;
                    }
                }
            }
            catch
            {
                //ignore
            }

        }

        /// <summary>
        /// The int is cast straight to the selection flag enum, so callers pass its raw values; the
        /// block is cast to the transition interface on every call.
        /// </summary>
        private void setNextTransitionSelection(int value)
        {
            try
            {
                IBMDSwitcherTransitionParameters mixEffect = (IBMDSwitcherTransitionParameters)m_mixEffectBlock1;
                mixEffect.SetNextTransitionSelection((_BMDSwitcherTransitionSelection)value);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setNextTransitionSelection ", ex.Message);
            }

        }

        public IBMDSwitcher GetSwitcher()
        {
            return m_switcher;
        }

        /// <summary>
        /// Writes the product name to the error log even on success; returns '' on failure.
        /// </summary>
        public string GetProductName()
        {
            try
            {
                string retstring = "";
                m_switcher.GetProductName(out retstring);
                AddErrorToLogFile("ATEM_GetProductName ", retstring);
                return retstring;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_GetProductName ", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Reads the current format, stores its text name in videomode and returns the line count.
        /// All 4K rates are recorded as '2160p2997'. A format not listed returns 1080 without
        /// updating videomode, and a failed read returns 0.
        /// </summary>
        public int GetVideoHeight()
        {
            try
            {
                _BMDSwitcherVideoMode videomode;
                m_switcher.GetVideoMode(out videomode);

                switch (videomode)
                {
                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode4KHDp2398:
                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode4KHDp24:
                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode4KHDp25:
                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode4KHDp2997:
                        this.videomode = "2160p2997";
                        return 2160;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode720p50:
                        this.videomode = "720p50";
                        return 720;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode720p5994:
                        this.videomode = "720p5994";
                        return 720;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080i50:
                        this.videomode = "1080i50";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080i5994:
                        this.videomode = "1080i5994";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p50:
                        this.videomode = "1080p50";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p2398:
                        this.videomode = "1080p2398";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p24:
                        this.videomode = "1080p24";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p25:
                        this.videomode = "1080p25";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p2997:
                        this.videomode = "1080p2997";
                        return 1080;

                    case _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p5994:
                        this.videomode = "1080p5994";
                        return 1080;
                }

                return 1080;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_GetVideoHeight ", ex.Message);
                return 0;
            }

        }

        /// <summary>
        /// Derives width from GetVideoHeight: 720 gives 1280, 1080 gives 1920 and 2160 gives 3840;
        /// the 0 from a failed read falls through to 1920. It also refreshes videomode as a side
        /// effect.
        /// </summary>
        public int GetVideoWidth()
        {
            switch (GetVideoHeight())
            {
                case 720:
                    return 1280;

                case 1080:
                    return 1920;

                case 2160:
                    return 3840;
            }

            return 1920;
        }

        /// <summary>
        /// Lists the media-pool stills, then walks the media players in order, numbering them from
        /// 1, and tags a still with the number of a player whose source is that still. Errors are
        /// not caught here and reach the caller.
        /// </summary>
        public IList<MediaStill> GetStills()
        {
            IList<MediaStill> stills = new List<MediaStill>();
            IBMDSwitcherStills switcherStill;

            ((IBMDSwitcherMediaPool)m_switcher).GetStills(out switcherStill);

            uint stillcount;

            switcherStill.GetCount(out stillcount);

            for (uint i = 0; i < stillcount; i++)
            {
                stills.Add(new MediaStill(switcherStill, i));
            }

            //get the player Ids for stills
            IntPtr mediaPlayerItPtr;
            Guid mediaPlayerIteratorIID = typeof(IBMDSwitcherMediaPlayerIterator).GUID;
            m_switcher.CreateIterator(ref mediaPlayerIteratorIID, out mediaPlayerItPtr);
            IBMDSwitcherMediaPlayerIterator mediaPlayerIt = (IBMDSwitcherMediaPlayerIterator)Marshal.GetObjectForIUnknown(mediaPlayerItPtr);
            IBMDSwitcherMediaPlayer mediaPlayer;
            mediaPlayerIt.Next(out mediaPlayer);

            int mediaNumber = 1;
            while (mediaPlayer != null)
            {
                _BMDSwitcherMediaPlayerSourceType sourceType;
                uint slot;
                mediaPlayer.GetSource(out sourceType, out slot);
                if (sourceType == _BMDSwitcherMediaPlayerSourceType.bmdSwitcherMediaPlayerSourceTypeStill)
                {
                    // The player's slot is offset by one before comparison with still.Slot, so
                    // player 2 showing slot 0 tags the still whose Slot is 1; the first match
                    // takes the number.
                    int slotNumber = (int)slot + 1;
                    foreach (MediaStill still in stills)
                    {
                        if (still.Slot == slotNumber)
                        {
                            still.MediaPlayer = mediaNumber;
                            break;
                        }
                    }
                }
                mediaNumber++;

                mediaPlayerIt.Next(out mediaPlayer);
            }





            return stills;
        }

        public void loadDefaultImages(string filepath, int mediaslot = 1)
        {
            try
            {
                if (!filepath.Equals(""))
                    File.Exists(filepath);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }

        /// <summary>
        /// Sets both analog mic positions (5 and 6 in GetAudioInput order) to dual mono; a missing
        /// input makes GetAudioInput return null and the call throws into the log handler, so the
        /// second input is skipped if the first fails.
        /// </summary>
        public void SplitAudioInputs()
        {
            try
            {
                GetAudioInput(ANALOG_MIC_1).SetConfiguration(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationDualMono);
                GetAudioInput(ANALOG_MIC_2).SetConfiguration(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationDualMono);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_SplitAudioInputs ", ex.Message);
            }
        }

        /// <summary>
        /// Same as SplitAudioInputs but sets stereo, with the same failure path.
        /// </summary>
        public void MergeAudioInputs()
        {
            try
            {
                GetAudioInput(ANALOG_MIC_1).SetConfiguration(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationStereo);
                GetAudioInput(ANALOG_MIC_2).SetConfiguration(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationStereo);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_MergeAudioInputs ", ex.Message);
            }
        }

        /// <summary>
        /// Casts the switcher to the audio mixer interface, registers the level monitor and enables
        /// level notifications, which feed getVolumeLevel and isVolumeDetected. A switcher without
        /// that interface throws on the cast, leaving the monitor created but no callback
        /// registered.
        /// </summary>
        public void initSwitcherAudio()
        {
            try
            {

                m_switcherFairlightAudioMixerMonitor = new FairlightAudioMixerMonitor();
                m_switcherFairlightAudioMixer = (IBMDSwitcherFairlightAudioMixer)m_switcher;
                m_switcherFairlightAudioMixer.AddCallback(m_switcherFairlightAudioMixerMonitor);

                m_switcherFairlightAudioMixer.SetAllLevelNotificationsEnabled(1); //enable vu monitor

                //set delay avoid sounds echo mistakes
                setAudioInputDelay(ANALOG_MIC_1, 6);
                setAudioInputDelay(ANALOG_MIC_2, 6);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_initSwitcherAudio ", ex.Message);
            }
        }

        /*
         Section : transition

             */

        //refresh the current video mode
        private void refreshCurrentView()
        {
            // Applies the stored view again as a program mode.
            setProgramMode(getCurrentView());
        }
        //set the current videomode
        private void setCurrentView(string _currentview)
        {
            currentview = _currentview;
        }

        //get the current video mode
        private string getCurrentView()
        {
            return currentview;
        }

        /// <summary>
        /// True only for 'camera'; 'speaker' sets the same inputs in setProgramMode but does not
        /// count here.
        /// </summary>
        public bool isCameraView()
        {

            return currentview.Equals("camera");
        }

        /// <summary>
        /// Runs the block's auto transition with the selection last set by setProgramMode; the
        /// argument does not affect it. Returns false after logging on failure.
        /// </summary>
        public bool doTransition(string param)
        {
            try
            {
                m_mixEffectBlock1.PerformAutoTransition();
                ServicesLogHelper.LogAsync("fade requested");
                return true;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_doTransition ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Needs a connected instance: the monitor is created in initSwitcherAudio and nulled in
        /// disconnect, and there is no null check.
        /// </summary>
        public double getVolumeLevel()
        {
            return m_switcherFairlightAudioMixerMonitor.getVolumeLevel();
        }

        public bool isVolumeDetected()
        {
            return m_switcherFairlightAudioMixerMonitor.isAudioDetected();
        }

        /// <summary>
        /// Raised on the caller's thread by sendActionMessage, with this manager as sender.
        /// </summary>
        public event AtemEventHandler DiffuseService;

        protected virtual void OnDiffuseService(AtemEventArgs e)
        {
            if (DiffuseService != null)
                DiffuseService(this, e);
        }

        /// <summary>
        /// Wraps the action and optional value in AtemEventArgs and raises DiffuseService; with no
        /// subscribers nothing happens.
        /// </summary>
        public void sendActionMessage(string action, string value = "")
        {
            AtemEventArgs ase = new AtemEventArgs(action, value);
            this.OnDiffuseService(ase);
        }

        /// <summary>
        /// Full-range conversion of 0..255 inputs with chroma centred on 128; white (255,255,255)
        /// gives y=255, cb=128, cr=128.
        /// </summary>
        public static YCbCrColor RGBtoYCbCr(int red, int green, int blue)
        {
            float y = (float)(0.299 * red + 0.587 * green + 0.114 * blue);
            float cb = (float)(128.0 - 0.168736 * red - 0.331264 * green + 0.5 * blue);
            float cr = (float)(128.0 + 0.5 * red - 0.418688 * green - 0.081312 * blue);
            return new YCbCrColor(y, cb, cr);
        }

        /// <summary>
        /// Expects y in 0..1 and Cb and Cr as signed offsets around 0; each channel is clamped to
        /// 0..1 before scaling, and the byte cast truncates, so y=0.5 with zero chroma gives 127 on
        /// every channel.
        /// </summary>
        public static RGBColor YCbCrToRGB(float y, float Cb, float Cr)
        {
            float r = Math.Max(0f, Math.Min(1f, (float)(y + 0.0 * Cb + 1.4022 * Cr)));
            float g = Math.Max(0f, Math.Min(1f, (float)(y - 0.3456 * Cb - 0.7145 * Cr)));
            float b = Math.Max(0f, Math.Min(1f, (float)(y + 1.771 * Cb + 0.0 * Cr)));
            return new RGBColor((byte)(r * 255f), (byte)(g * 255f), (byte)(b * 255f));
        }

        //GENERAL AUDIO SWITCHER FUNCTIONS

        private void setAudioSourceOnOff(int audioinputindex, bool value)//
        {
            // Sets the mix option on every source of the input at this 1-based position; a missing
            // input does nothing.
            try
            {
                IBMDSwitcherFairlightAudioInput audioinput = GetAudioInput(audioinputindex);

                if (audioinput != null)
                {
                    Guid audioSourceIteratorIID = typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID;
                    IntPtr audioSourceIteratorPtr;
                    IBMDSwitcherFairlightAudioSourceIterator audioSourceIterator = null;

                    audioinput.CreateIterator(ref audioSourceIteratorIID, out audioSourceIteratorPtr);
                    audioSourceIterator = (IBMDSwitcherFairlightAudioSourceIterator)Marshal.GetObjectForIUnknown(audioSourceIteratorPtr);

                    while (true)
                    {
                        IBMDSwitcherFairlightAudioSource audioSource;
                        audioSourceIterator.Next(out audioSource);
                        if (audioSource == null) break;





                        if (value)
                            audioSource.SetMixOption(_BMDSwitcherFairlightAudioMixOption.bmdSwitcherFairlightAudioMixOptionOn);
                        else
                            audioSource.SetMixOption(_BMDSwitcherFairlightAudioMixOption.bmdSwitcherFairlightAudioMixOptionOff);

                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setAudioSourceOnOff ", ex.Message);
            }
        }

        /// <summary>
        /// Reads only the first source of the input; off, a missing input or a failed read all
        /// return false.
        /// </summary>
        private bool isAudioSourceOn(int audioinputindex)//
        {
            bool isaudioon = false;
            try
            {
                //chek master 
                IBMDSwitcherFairlightAudioSource audiosource = getAudioSource(audioinputindex);

                if (audiosource != null)
                {
                    _BMDSwitcherFairlightAudioMixOption mixoption;
                    audiosource.GetMixOption(out mixoption);

                    if (mixoption == _BMDSwitcherFairlightAudioMixOption.bmdSwitcherFairlightAudioMixOptionOn)
                        isaudioon = true;
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_isAudioSourceOn ", ex.Message);
            }

            return isaudioon;
        }


        /// <summary>
        /// Reads the master fader gain in dB and maps it to 0..100; if the read fails, the -20 dB
        /// default maps to 80*10^(-20/61.9)≈38.
        /// </summary>
        private int getMasterOutFaderVolume()
        {
            double gain = -20;
            try
            {
                IBMDSwitcherFairlightAudioMixer audiomixer = (IBMDSwitcherFairlightAudioMixer)m_switcher;
                audiomixer.GetMasterOutFaderGain(out gain);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getMasterOutFaderGain ", ex.Message);
            }
            //convert from dB to 0-100
            return GainToVolume(gain);
        }

        /// <summary>
        /// Takes a 0..100 widget value; the int cast truncates fractions before conversion to dB.
        /// </summary>
        private void setMasterOutFaderGain(double volume)
        {
            try
            {
                IBMDSwitcherFairlightAudioMixer audiomixer = (IBMDSwitcherFairlightAudioMixer)m_switcher;
                double gain = VolumeToGain((int)volume);
                audiomixer.SetMasterOutFaderGain(gain);
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setMasterOutFaderGain ", ex.Message);
            }
        }


        /// <summary>
        /// Logarithmic map with 80 as 0 dB: 61.9*log10(v/80), clamped to -100..10. 40 gives about
        /// -18.6 dB, 100 about +6.0 dB, 1 about -117.8 which clamps to -100, and 0 or less is -100.
        /// </summary>
        private double VolumeToGain(int volume)
        {
            if (volume <= 0)
                return -100;

            double gain = 61.9 * Math.Log10((double)volume / 80.0);
            return Math.Max(-100, Math.Min(10, gain));
        }

        /// <summary>
        /// Inverse of VolumeToGain: 80*10^(gain/61.9), rounded and clamped to 0..100. 0 dB gives
        /// 80, -18.6 dB about 40, +10 dB about 116 which clamps to 100, and -100 dB or less is 0.
        /// </summary>
        private static int GainToVolume(double gain)
        {
            if (gain <= -100)
                return 0;

            int volume = Convert.ToInt32(80.0 * Math.Pow(10.0, gain / 61.9));

            return Math.Max(0, Math.Min(100, volume));
        }

        /// <summary>
        /// Same curve shape with 50 per decade and a +6 dB ceiling; 40 gives about -15.1 dB.
        /// </summary>
        private double VolumeToGainOld(int volume)
        {
            if (volume <= 0)
                return -100;

            double gain = 50.0 * Math.Log10((double)volume / 80.0);
            return Math.Max(-100, Math.Min(6, gain));
        }

        /// <summary>
        /// Inverse of VolumeToGainOld: +6 dB gives 80*10^0.12≈105, clamped to 100.
        /// </summary>
        private static int GainToVolumeOld(double gain)
        {
            if (gain <= -100)
                return 0;

            int volume = Convert.ToInt32(80.0 * Math.Pow(10.0, gain / 50.0));

            return Math.Max(0, Math.Min(100, volume));
        }

        /// <summary>
        /// Finds the audio input at a 1-based position in iteration order, walking from the start
        /// on every call; position 0, a negative number or one past the end returns null.
        /// </summary>
        private IBMDSwitcherFairlightAudioInput GetAudioInput(int audioinputindex)
        {
            try
            {
                //mixer
                IBMDSwitcherFairlightAudioMixer audiomixer = (IBMDSwitcherFairlightAudioMixer)m_switcher;

                //audio inputs
                Guid audioInputIteratorIID = typeof(IBMDSwitcherFairlightAudioInputIterator).GUID;
                IntPtr audioInputIteratorPtr;
                IBMDSwitcherFairlightAudioInputIterator audioInputIterator = null;

                audiomixer.CreateIterator(ref audioInputIteratorIID, out audioInputIteratorPtr);
                audioInputIterator = (IBMDSwitcherFairlightAudioInputIterator)Marshal.GetObjectForIUnknown(audioInputIteratorPtr);

                int inputindex = 1;
                while (true)
                {
                    IBMDSwitcherFairlightAudioInput audioinput;
                    audioInputIterator.Next(out audioinput);
                    if (audioinput == null)
                        break;
                    if (audioinputindex == inputindex)
                        return audioinput;
                    inputindex++;
                }

                return null;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_GetAudioInput ", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first source of the input, or null when the input is missing or has no
        /// sources; the getters use this, while the setters walk all sources.
        /// </summary>
        private IBMDSwitcherFairlightAudioSource getAudioSource(int audioinputindex)
        {
            try
            {
                IBMDSwitcherFairlightAudioInput audioinput = GetAudioInput(audioinputindex);

                if (audioinput != null)
                {
                    Guid audioSourceIteratorIID = typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID;
                    IntPtr audioSourceIteratorPtr;
                    IBMDSwitcherFairlightAudioSourceIterator audioSourceIterator = null;

                    audioinput.CreateIterator(ref audioSourceIteratorIID, out audioSourceIteratorPtr);
                    audioSourceIterator = (IBMDSwitcherFairlightAudioSourceIterator)Marshal.GetObjectForIUnknown(audioSourceIteratorPtr);

                    IBMDSwitcherFairlightAudioSource audioSource;
                    audioSourceIterator.Next(out audioSource);
                    if (audioSource != null)
                        return audioSource;
                }

                return null;
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getAudioSource ", ex.Message);
                return null;
            }

        }

        /// <summary>
        /// A missing source or a failed read returns GainToVolume(-100), which is 0.
        /// </summary>
        private int getAudioInputVolume(int audioinputindex)
        {
            double gain = -100;
            try
            {

                IBMDSwitcherFairlightAudioSource audiosource = getAudioSource(audioinputindex);
                if (audiosource != null)
                {
                    audiosource.GetInputGain(out gain);
                    return GainToVolume(gain);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getAudioInputGain ", ex.Message);
            }
            return GainToVolume(gain);
        }


        /// <summary>
        /// Unlike getAudioInputVolume, a missing source or a failed read returns 90 instead of 0.
        /// </summary>
        private int getAudioFaderVolume(int audioinputindex)
        {
            //db values are mapped to 0 to 100 for the widget
            double gain = -100;
            try
            {
                IBMDSwitcherFairlightAudioSource audiosource = getAudioSource(audioinputindex);
                if (audiosource != null)
                {
                    audiosource.GetFaderGain(out gain);
                    return GainToVolume(gain);
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_getAudioFaderGain ", ex.Message);
            }

            //default value
            return 90;
        }

        /// <summary>
        /// Converts the 0..100 value to dB once, then applies it as input gain to every source of
        /// the input.
        /// </summary>
        private void setAudioInputGain(int audioinputindex, double volume)
        {
            try
            {
                IBMDSwitcherFairlightAudioInput audioinput = GetAudioInput(audioinputindex);

                double gain = VolumeToGain((int)volume);

                if (audioinput != null)
                {
                    Guid audioSourceIteratorIID = typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID;
                    IntPtr audioSourceIteratorPtr;
                    IBMDSwitcherFairlightAudioSourceIterator audioSourceIterator = null;

                    audioinput.CreateIterator(ref audioSourceIteratorIID, out audioSourceIteratorPtr);
                    audioSourceIterator = (IBMDSwitcherFairlightAudioSourceIterator)Marshal.GetObjectForIUnknown(audioSourceIteratorPtr);

                    while (true)
                    {
                        IBMDSwitcherFairlightAudioSource audioSource;
                        audioSourceIterator.Next(out audioSource);
                        if (audioSource == null) break;

                        audioSource.SetInputGain(gain);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setAudioInputGain ", ex.Message);
            }
        }

        /// <summary>
        /// Same loop as setAudioInputGain, but writes fader gain instead.
        /// </summary>
        private void setAudioFaderGain(int audioinputindex, double volume)
        {
            //widget volume value vary from 0 to 100
            try
            {
                double gain = VolumeToGain((int)volume);

                IBMDSwitcherFairlightAudioInput audioinput = GetAudioInput(audioinputindex);

                if (audioinput != null)
                {
                    Guid audioSourceIteratorIID = typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID;
                    IntPtr audioSourceIteratorPtr;
                    IBMDSwitcherFairlightAudioSourceIterator audioSourceIterator = null;

                    audioinput.CreateIterator(ref audioSourceIteratorIID, out audioSourceIteratorPtr);
                    audioSourceIterator = (IBMDSwitcherFairlightAudioSourceIterator)Marshal.GetObjectForIUnknown(audioSourceIteratorPtr);

                    while (true)
                    {
                        IBMDSwitcherFairlightAudioSource audioSource;
                        audioSourceIterator.Next(out audioSource);
                        if (audioSource == null) break;
                        audioSource.SetFaderGain(gain);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setAudioFaderGain ", ex.Message);
            }
        }

        /// <summary>
        /// Applies a delay in frames to every source of the input; initSwitcherAudio uses 6 for
        /// both analog mic positions.
        /// </summary>
        private void setAudioInputDelay(int audioinputindex, ushort delay = 6)
        {
            try
            {
                IBMDSwitcherFairlightAudioInput audioinput = GetAudioInput(audioinputindex);

                //audio inputs
                if (audioinput != null)
                {
                    Guid audioSourceIteratorIID = typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID;
                    IntPtr audioSourceIteratorPtr;
                    IBMDSwitcherFairlightAudioSourceIterator audioSourceIterator = null;

                    audioinput.CreateIterator(ref audioSourceIteratorIID, out audioSourceIteratorPtr);
                    audioSourceIterator = (IBMDSwitcherFairlightAudioSourceIterator)Marshal.GetObjectForIUnknown(audioSourceIteratorPtr);

                    while (true)
                    {
                        IBMDSwitcherFairlightAudioSource audioSource;
                        audioSourceIterator.Next(out audioSource);
                        if (audioSource == null) break;
                        audioSource.SetDelayFrames(delay);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_setAudioInputDelay", ex.Message);
            }
        }

        /*
            SECTION : ATEM EXTREME ISO SPECIFICS METHODS
            */
        //check if the atem is an atem extreme iso sdi
        private bool isAtemExtremeIsoSdi()
        {
            // Substring test on the lower-case product name; all three words must appear.
            if (getSwitcherName().Contains("extreme") && getSwitcherName().Contains("sdi") && getSwitcherName().Contains("iso"))
                return true;

            return false;
        }

        //check if the atem is an atem mini pro
        private bool isAtemMiniPro()
        {
            // Matches the condition under which connect assigned m_SwitcherStreamRTMP.
            if (getSwitcherName().Contains("mini") && getSwitcherName().Contains("pro"))
                return true;

            return false;
        }

        /*
        
        SECTION : LIVESTREAMING CHANNEL
        
        */
        //start streaming
        public string startLiveStreaming(string streamingurl, string streamingkey)
        {

            // Acts only when the name contains 'mini' and 'pro' and the stream interface exists;
            // sets a fixed service name, the URL and the key, then starts. Always returns '', and
            // failures are only logged.
            try
            {
                if (isAtemMiniPro())
                {
                    if (m_SwitcherStreamRTMP != null)
                    {
                        m_SwitcherStreamRTMP.SetServiceName("VELMEVEXLIVE");
                        m_SwitcherStreamRTMP.SetUrl(streamingurl); //url from velmevex platform
                        m_SwitcherStreamRTMP.SetKey(streamingkey); //key from velmevex platform
                        m_SwitcherStreamRTMP.StartStreaming();
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_startLiveStreaming ", ex.Message);
            }

            return "";
        }

        //stop streaming
        public string stopLiveStreaming()
        {
            // No model or null check: without a stream interface the call throws and is logged.
            try
            {
                m_SwitcherStreamRTMP.StopStreaming();
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_stopLiveStreaming ", ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Stores the shape for later setProgramMode calls and applies it now.
        /// </summary>
        public void setOverlayPattern(string pattern)
        {
            overlaypattern = pattern;
            applyCurrentOverlayPattern(pattern);
        }

        /// <summary>
        /// Views keyed by chroma; applyCurrentOverlayPattern keeps chroma keying for these.
        /// </summary>
        private bool isChromaKeyMode()
        {
            string thisview = getCurrentView();

            if (thisview == "chromakey" || thisview == "greenscreen" || thisview == "augmentedreality")
                return true;

            return false;
        }

        /// <summary>
        /// Views with a single source on program and the key off.
        /// </summary>
        private bool isUniqueSourceMode()
        {
            string thisview = getCurrentView();

            if (thisview == "camera" || thisview == "speaker" || thisview == "background")
                return true;

            return false;
        }

        /// <summary>
        /// Views that lay a DVE or pattern key over the background.
        /// </summary>
        private bool isRichMediaMode()
        {
            string thisview = getCurrentView();

            if (thisview == "richmedia" || thisview == "pip" || thisview == "pipscreen")
                return true;

            return false;
        }

        //available values are: pattern=(circle / portrait / triangletopleft / landscape / nope)
        private string applyCurrentOverlayPattern(string pattern = "circle")
        {
            // Sets the keyer up for a shape and returns what the pattern parameters report
            // afterwards: 'circle', 'rectangle' or 'nope', 'never' without pattern parameters, or
            // the exception text. For 'landscape' and 'portrait', chroma and single-source views
            // keep chroma keying (portrait adds a centre crop of 14, edges -7 and 7); other views
            // get DVE or a barn-door pattern. 'circle' always forces pattern keying with the
            // camera fill, and 'triangletopleft' changes pattern settings but not the key type.
            try
            {
                if (m_switcherKeyPatternParameters != null)
                {
                    switch (pattern)
                    {
                        case "landscape":
                            if (isChromaKeyMode() || isUniqueSourceMode())
                            {
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma);
                            }
                            else
                            {
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE);
                                m_switcherKeyDVEParameters.SetBorderWidthIn(0.0); //in border                    
                                m_switcherKeyDVEParameters.SetBorderWidthOut(0.0); //out border 
                            }
                            break;

                        case "circle":
                            m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypePattern);
                            m_switcherKey.SetInputFill(CAMERA1_INPUT);
                            m_switcherKeyPatternParameters.SetPattern(_BMDSwitcherPatternStyle.bmdSwitcherPatternStyleCircleIris);
                            m_switcherKeyPatternParameters.SetSize(0.3);

                            m_switcherKeyPatternParameters.SetSymmetry(0.8); // not available on dve
                            m_switcherKeyPatternParameters.SetSoftness(0.0);
                            m_switcherKeyPatternParameters.SetHorizontalOffset(0.5);
                            m_switcherKeyPatternParameters.SetVerticalOffset(0.5);

                            break;

                        case "portrait":
                            if (isChromaKeyMode() || isUniqueSourceMode())
                            {
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma);
                                setChromaKeyMaskFromMode("center", 14);
                            }
                            else
                            {
                                m_switcherKey.SetType(_BMDSwitcherKeyType.bmdSwitcherKeyTypePattern);
                                m_switcherKey.SetInputFill(CAMERA1_INPUT);
                                m_switcherKeyPatternParameters.SetPattern(_BMDSwitcherPatternStyle.bmdSwitcherPatternStyleHorizontalBarnDoor);
                                m_switcherKeyPatternParameters.SetSize(0.45);
                                m_switcherKeyPatternParameters.SetSoftness(0.0);
                                m_switcherKeyPatternParameters.SetHorizontalOffset(0.5);
                                m_switcherKeyPatternParameters.SetVerticalOffset(0.5);
                            }

                            break;


                        case "triangletopleft":
                            m_switcherKeyPatternParameters.SetPattern(_BMDSwitcherPatternStyle.bmdSwitcherPatternStyleTopLeftDiagonal);
                            m_switcherKeyPatternParameters.SetSize(0.4);
                            m_switcherKeyPatternParameters.SetSymmetry(0.45);
                            m_switcherKeyPatternParameters.SetSoftness(0.0);
                            break;
                    }
                    _BMDSwitcherPatternStyle patternstyle;
                    m_switcherKeyPatternParameters.GetPattern(out patternstyle);
                    if (patternstyle == _BMDSwitcherPatternStyle.bmdSwitcherPatternStyleCircleIris)
                        return "circle";
                    else if (patternstyle == _BMDSwitcherPatternStyle.bmdSwitcherPatternStyleRectangleIris)
                        return "rectangle";
                    else
                        return "nope";
                }
                else
                    return "never";
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_applyCurrentOverlayPattern ", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Debug text showing whether a snapshot is pending and its saved levels; CHANGE_MODE
        /// returns it.
        /// </summary>
        public string GetSavedChromaKeyParameters()
        {
            return "SAVED:" + isChromakeyParamsSaved + "-" + "FOREGROUND:" + savedchromakeyparams.foreground + "-" + "BACKGROUND:" + savedchromakeyparams.background + "-" + "EDGE:" + savedchromakeyparams.edge;
        }

        /*
        Section: 3port atem with laptop present in two stations
        
        */

        public void SetLaptopInput(int input)
        {
            // Moves the laptop between HDMI 1 and HDMI 4, gives the other connector to
            // CAMERA2_INPUT and re-applies the current mode so program, preview and fill follow.
            // Any other value, or the input already in use, changes nothing.
            try
            {
                if (input == 1)
                {
                    if (LAPTOP_INPUT != HDMI1INPUT)
                    {
                        LAPTOP_INPUT = HDMI1INPUT;
                        CAMERA2_INPUT = HDMI4INPUT;
                        setProgramMode(currentVideoMode);
                    }
                }
                else if (input == 4)
                {
                    if (LAPTOP_INPUT != HDMI4INPUT)
                    {
                        LAPTOP_INPUT = HDMI4INPUT;
                        CAMERA2_INPUT = HDMI1INPUT;
                        setProgramMode(currentVideoMode);
                    }
                }
            }
            catch (Exception ex)
            {
                AddErrorToLogFile("ATEM_SetLaptopInput ", ex.Message);
            }
        }

        /// <summary>
        /// Applies a full overlay state from a ValueSet: shape, fly geometry in 1920x1080 pixels
        /// and crop percentages. Everything before the final await runs on the caller's thread, so
        /// SET_CAMERA_SCENE, which does not await it, still finds the switcher calls done on
        /// return. A missing key or a bad number ends in the catch.
        /// </summary>
        public async Task UpdateAtemCameraAsync(Windows.Foundation.Collections.ValueSet message)
        {
            int isonair = 0;
            try
            {
                //get up to date phyiscal properties
                string overlayshape = message["OVERLAY_SHAPE"] as string;
                double posx = Convert.ToDouble(message["OVERLAY_POSITION_X"]);
                double posy = Convert.ToDouble(message["OVERLAY_POSITION_Y"]);
                double sizex = Convert.ToDouble(message["OVERLAY_SIZE_WIDTH"]);
                double sizey = Convert.ToDouble(message["OVERLAY_SIZE_HEIGHT"]);
                int cropleft = Convert.ToInt32(message["LEFT_CROP"]);
                int cropright = Convert.ToInt32(message["RIGHT_CROP"]);
                int croptop = Convert.ToInt32(message["TOP_CROP"]);
                int cropbottom = Convert.ToInt32(message["BOTTOM_CROP"]);


                setOverlayPattern(overlayshape);

                // A 0,0,1920,1080 rectangle turns flying off instead of flying the key at full
                // size.
                if (posx == 0 && posy == 0 && sizex == 1920 && sizey == 1080)
                {
                    setSwitcherCanFly(false);
                }
                else
                {
                    setSwitcherKeyFlyPositionAndSize(posx, posy, sizex, sizey);
                }

                //apply crop
                if (cropleft == 0 && croptop == 0 && cropright == 100 && cropbottom == 100)
                {
                    // A 0/100/0/100 crop is the whole frame, so the mask is cleared instead of
                    // set.
                    clearChromaKeyMask();
                }
                else
                {
                    setChromaKeyMask(cropleft, cropright, croptop, cropbottom);
                }

                await Task.Delay(30);
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync("Error in UpdateAtemCamera: " + ex.Message);
                if (isonair == 1)
                    setKeyOnAir(1);
            }
        }

        /// <summary>
        /// Runs one command named by CMD and returns its text result; commands that only act return
        /// ''. Any exception, such as a missing key or a bad number, is logged with the command
        /// name and gives ''.
        /// </summary>
        public string ExecuteAppServicesMessage(Windows.Foundation.Collections.ValueSet message)
        {
            try
            {
                switch (message["CMD"] as string)
                {
                    case "IS_CONNECTED":
                        {
                            bool retvalue = isConnected();
                            return retvalue.ToString().ToLower();
                        }

                    case "DISCONNECT":
                        disconnect();
                        break;

                    case "CHANGE_MODE":
                        // Returns the snapshot debug text, showing whether augmented-reality
                        // values are waiting to be restored.
                        setProgramMode((message["VALUE"] as string));
                        return GetSavedChromaKeyParameters();

                    case "FADE":
                        return doTransition("auto") ? "FADE_OK" : "";

                    case "KEYING_ON":
                        setKeyOnAir(1);
                        break;

                    case "KEYING_OFF":                        
                        setKeyOnAir(0);                        
                        break;

                    case "SET_BACKGROUND_SOURCE":
                        setBackgroundSrc((message["VALUE"] as string));
                        break;

                    case "SET_FOREGROUND_SOURCE":
                        setForegroundSrc((message["VALUE"] as string));
                        break;

                    

                    //Kind of automatic media switcher
                    case "SET_LAPTOP_ON_INPUT_1":
                        SetLaptopInput(1); //1st stations
                        break;

                    case "SET_LAPTOP_ON_INPUT_4":
                        SetLaptopInput(4); //2nd stations
                        break;

                    //set camera scene (velmevex specific, to update camera in atem from camera webservice)
                    //value=>camera group name
                    case "SET_CAMERA_SCENE":
                        // Not awaited: the returned task finishes on its own and logs its own
                        // errors.
                        UpdateAtemCameraAsync(message);
                        break;
                    case "SET_AUDIO_SOURCE_ON":
                        setAudioSourceOnOff(Convert.ToInt32((message["VALUE"] as string)), true);
                        setAudioSourceOnOff(Convert.ToInt32((message["VALUE"] as string)), true);
                        break;

                    case "STOP_LIVE_STREAMING":
                        stopLiveStreaming();
                        break;

                    case "SET_AUDIO_SOURCE_OFF":                        
                        setAudioSourceOnOff(Convert.ToInt32((message["VALUE"] as string)), false);
                        setAudioSourceOnOff(Convert.ToInt32((message["VALUE"] as string)), false);
                        break;

                    case "GET_AUDIO_INPUT_GAIN":
                        return getAudioInputVolume(Convert.ToInt32((message["VALUE"] as string))).ToString();

                    case "SET_AUDIO_INPUT_GAIN":
                        // GAIN is a 0..100 widget value, converted to dB by setAudioInputGain.
                        setAudioInputGain(Convert.ToInt32((message["VALUE"] as string)), Convert.ToDouble(((message["GAIN"] as string)).ToString()));
                        break;

                    case "GET_AUDIO_FADER_GAIN":
                        return getAudioFaderVolume(Convert.ToInt32((message["VALUE"] as string))).ToString();

                    case "SET_AUDIO_FADER_GAIN":
                        setAudioFaderGain(Convert.ToInt32((message["VALUE"] as string)), Convert.ToDouble(((message["GAIN"] as string)).ToString()));
                        break;

                    case "START_LIVE_STREAMING":
                        {
                            string streamingurl = message["STREAMING_URL"] as string;
                            string streamingkey = message["STREAMING_KEY"] as string;
                            // Null values throw on Equals and are caught below; empty strings skip
                            // streaming and return ''.
                            if (streamingurl.Equals("") || streamingkey.Equals(""))
                                break;
                            startLiveStreaming(streamingurl, streamingkey);
                            break;
                        }                    

                    //overlay property
                    case "SET_OVERLAY_POSITION":
                        {
                            string _x = message["X"] as string;
                            string _y = message["Y"] as string;
                            // X and Y are 1920x1080 pixel coordinates, converted in
                            // setSwitcherKeyFlyPosition; the empty or 'error' result is passed
                            // back.
                            return setSwitcherKeyFlyPosition(Convert.ToDouble(_x), Convert.ToDouble(_y));
                        }


                    case "SET_OVERLAY_POSITION_AND_SIZE":
                        {
                            string _x = message["X"] as string;
                            string _y = message["Y"] as string;
                            string _w = message["WIDTH"] as string;
                            string _h = message["HEIGHT"] as string;

                            double x = Convert.ToDouble(_x);
                            double y = Convert.ToDouble(_y);
                            double width = Convert.ToDouble(_w);
                            double height = Convert.ToDouble(_h);

                            return setSwitcherKeyFlyPositionAndSize(x, y, width, height);
                        }

                    

                    case "IS_AUDIO_SOURCE_ON":
                        {
                            if (isAudioSourceOn(Convert.ToInt32((message["VALUE"] as string))))
                                return "on";
                            else
                                return "off";
                        }


                    //chromakey element
                    case "SET_CHROMAKEY_FOREGROUND":
                    case "SET_CHROMAKEY_BACKGROUND":
                    case "SET_CHROMAKEY_EDGE":
                        {
                            int val = Convert.ToInt32((message["VALUE"] as string));
                            // The command name without its prefix, lower-cased, becomes
                            // 'foreground', 'background' or 'edge' for setChromaKeyParameter with
                            // a 0..100 value.
                            setChromaKeyParameter(message["CMD"].ToString().Replace("SET_CHROMAKEY_", "").ToLower(), val);
                            break;
                        }



                    //overlay resizing                    
                    case "SET_OVERLAY_FULLSCREEN":
                        setSwitcherCanFly(false);
                        break;

                    case "SET_OVERLAY_SIZE_PERCENT":
                    case "SET_SPEAKER_SIZE_PERCENT":
                        {
                            double _val = Convert.ToDouble((message["VALUE"] as string));
                            setSwitcherKeyFlySizePercent(_val);
                            break;
                        }


                    case "GET_OVERLAY_SIZE_PERCENT":
                        {
                            return getSwitcherKeyFlySizePercent().ToString();
                        }




                    case "SET_OVERLAY_SHAPE":
                        setOverlayPattern((message["VALUE"] as string));
                        break;

                    //chromakey edition
                    case "SET_CROP":
                        {
                            int vleft = Convert.ToInt32((message["LEFT"] as string));
                            int vright = Convert.ToInt32((message["RIGHT"] as string));
                            int vtop = Convert.ToInt32((message["TOP"] as string));
                            int vbottom = Convert.ToInt32((message["BOTTOM"] as string));

                            // Each side must lie in 0..100; otherwise the command is ignored and
                            // returns ''.
                            if (vleft < 0 || vleft > 100 || vtop < 0 || vtop > 100 || vright < 0 || vright > 100 || vbottom < 0 || vbottom > 100)
                                break;

                            setChromaKeyMask(vleft, vright, vtop, vbottom);
                            break;
                        }
                    case "CLEAR_CROP":
                        clearChromaKeyMask();
                        break;
                    case "GET_CHROMAKEY_FOREGROUND":
                    case "GET_CHROMAKEY_BACKGROUND":
                    case "GET_CHROMAKEY_EDGE":
                        {
                            // Here the parameter name comes from VALUE, not from the command name,
                            // and the result is on the 0..100 scale.
                            return getChromaKeyParameter((message["VALUE"] as string)).ToString();
                        }

                    case "GET_CHROMAKEY_PARAMETERS":
                        {
                            return getChromaKeyParametersText();
                        }


                    case "START_CHROMAKEY_AUTO_CONFIG":
                        {
                            // Takes the key off air, then turns sampling on;
                            // STOP_CHROMAKEY_AUTO_CONFIG puts it back on air.
                            setKeyOnAir(0);
                            startChromaKeyAutoConfig();
                            break;
                        }

                    case "GET_MASTER_OUT_FADER_GAIN":
                        {
                            return getMasterOutFaderVolume().ToString();
                        }

                    case "SET_MASTER_OUT_FADER_GAIN":
                        {
                            double _val = Convert.ToDouble((message["VALUE"] as string));
                            setMasterOutFaderGain(_val);
                            break;
                        }

                    case "SPLIT_AUDIO_INPUTS":
                        SplitAudioInputs();
                        break;

                    case "MERGE_AUDIO_INPUTS":
                        MergeAudioInputs();
                        break;

                    case "STOP_CHROMAKEY_AUTO_CONFIG":
                        {

                            // Ends sampling, puts the key back on air and returns the sampled
                            // colour as 'R;G;B' with semicolons, unlike the commas of
                            // GET_CHROMAKEY_PARAMETERS.
                            stopChromaKeyAutoConfig();
                            setKeyOnAir(1);
                            RGBColor rgbc = getSwitcherKeySampledColor();
                            return rgbc.R.ToString() + ";" + rgbc.G.ToString() + ";" + rgbc.B.ToString();
                        }

                    case "SET_CAMERA_BACKANDWHITE_ON":
                        setCameraBlackAndWhiteMode(true);
                        break;

                    case "SET_CAMERA_BACKANDWHITE_OFF":
                        setCameraBlackAndWhiteMode(false);
                        break;

                    case "REFRESH_SIGNAL":
                        {
                            // '30' selects 1080p30 and any other value 1080p60.
                            string syncMode = message["VALUE"] as string;

                            if (syncMode.Equals("30"))
                                m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p30);
                            else
                                m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p60);



                            ServicesLogHelper.Log("Refreshed atem signal " + syncMode);
                            break;
                        }


                }
            }
            catch (Exception ex)
            {
                string cmd = message["CMD"] as string;
                AddErrorToLogFile("ATEM_ExecuteAppServicesMessage ", ex.Message + " " + cmd);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Switches to 1080p30 and, 2.5 s later, to 1080p60, without blocking the caller during the
        /// wait; as async void, its errors can only be caught here.
        /// </summary>
        private async void RefreshSignal()
        {
            try
            {
                m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p30);


                await Task.Delay(2500);
                m_switcher.SetVideoMode(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p60);
                await ServicesLogHelper.Log("Atem video signal refreshed");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Prefixes the local short date and time to 'code = description' and passes the line to
        /// ServicesLogHelper.LogAsync without awaiting it; with no await of its own, it runs
        /// synchronously up to that call.
        /// </summary>
        private async void AddErrorToLogFile(string code, string description)
        {
            try
            {
                string logtext = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + code + " = " + description;

                ServicesLogHelper.LogAsync(logtext);
            }
            catch
            {
                
            }
        }
    }
}
