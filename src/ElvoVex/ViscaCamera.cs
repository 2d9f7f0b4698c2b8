/*
 * Controls one camera over a VISCA port by turning method calls and property sets into VISCAPacket
 * objects, each built from this camera instance and then queued. A BackgroundWorker loop sleeps
 * for PropertyUpdateInterval, queues an autofocus-mode inquiry and starts again. The internal
 * UpdatePropertiesFromDict stores the mode from a reply dictionary and raises PropertyChanged. The
 * Vector2 PanTilt overloads map an analog direction to one of eight drive types or stop, and they
 * skip a command that repeats the last one queued. A 500 ms DispatcherTimer turns a first nudge
 * into continuous motion for the nudge-and-go profile, and moveCamera either steps the electronic
 * pan-tilt offsets or sends mechanical drives, depending on HasEptz.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using ElvoVex;

namespace ElvoVex
{
    public class ViscaCamera
    {
        /// <summary>
        /// Every stop packet for pan-tilt, zoom and focus uses this TTL together with
        /// StopMotionResend.
        /// </summary>
        private const int StopMotionTTL = 1500;
        private const int StopMotionResend = 500;
        /// <summary>
        /// The position and speed limits below are checked by the property setters and exposed
        /// through the read-only Max/Min properties; a setter ignores a value outside its range.
        /// </summary>
        private const short MaxFocusPos = 4096;
        private const short MaxPanPos = 880;
        private const byte MaxPanSpd = 24;
        private const short MaxTiltPos = 300;
        private const byte MaxTiltSpd = 20;
        private const short MaxZoomPos = 1023;
        private const byte MaxZoomSpd = 7;
        private const short MinFocusPos = -24577;
        private const short MinPanPos = -880;
        private const byte MinPanSpd = 1;
        private const short MinTiltPos = -300;
        private const byte MinTiltSpd = 1;
        private const short MinZoomPos = 0;
        private const byte MinZoomSpd = 2;

        /// <summary>
        /// Fires 500 ms after a nudge, and its tick moves the nudge-and-go sequence on to
        /// continuous motion.
        /// </summary>
        private readonly DispatcherTimer _panTiltAccelTimer;
        /// <summary>
        /// Stays 0 unless the constructor or CameraNumber receives a value in 1..7.
        /// </summary>
        private byte _cameraNumber;
        /// <summary>
        /// PanDelta and TiltDelta start at 1; both speeds start at 7, which lies inside the pan
        /// range (1..24) and the tilt range (1..20).
        /// </summary>
        private short _panDelta = 1;
        private byte _panSpeed = 7;
        private short _tiltDelta = 1;
        private byte _tiltSpeed = 7;
        /// <summary>
        /// Starts at 512, inside the 0..1023 zoom range.
        /// </summary>
        private short _zoomPosition = 512;
        private byte _zoomSpeed = 7;
        /// <summary>
        /// Nudge-and-go state: 0 is idle, 1 means a nudge was sent and the timer is pending, 2
        /// means continuous drive.
        /// </summary>
        private int _accelerationIndex;
        private AccelerationProfiles _accelerationProfile;
        /// <summary>
        /// Direction saved by the first nudge; the timer tick drives with this vector, not with
        /// later input.
        /// </summary>
        private Vector2 _accelerationVector;
        private AutoExposureMode _autoExposureMode;
        private AutoFocusMode _autoFocusMode;
        private BacklightMode _backlightMode;
        private short _focusPosition;
        /// <summary>
        /// Electronic pan and tilt offsets; moveCamera clamps them to ±960 and ±540, but the public
        /// setters accept any short.
        /// </summary>
        private short _ePanPosition;
        private short _eTiltPosition;
        private Gain _gain;
        private Iris _iris;
        /// <summary>
        /// Region (0-7, or 8 for stop) and speeds of the last vector drive that was queued, kept so
        /// that identical repeats can be dropped.
        /// </summary>
        private int _lastLeftRegion;
        private byte _lastPanSpeed;
        private byte _lastTiltSpeed;
        private short _panPosition;
        private PowerMode _powerMode;
        private ShutterSpeed _shutterSpeed;
        private short _tiltPosition;
        private WhiteBalanceMode _whiteBalanceMode;

        /// <summary>
        /// This worker only sleeps; its completion handler does the polling and starts the worker
        /// again.
        /// </summary>
        private readonly BackgroundWorker _thread = new BackgroundWorker();
        
        /// <summary>
        /// Chooses the electronic branch of moveCamera instead of mechanical drive commands.
        /// </summary>
        public bool HasEptz;

        /// <summary>
        ///     Initializes an instance of the ViscaCamera class with a default update interval of 1500 ms.
        /// </summary>
        public ViscaCamera(VISCAPort port, byte cameraNumber)
        {
            Port = port;
            // Values outside 1..7 are ignored, which leaves the camera number at 0.
            if (8 > cameraNumber && cameraNumber > 0) _cameraNumber = cameraNumber;
            PropertyUpdateInterval = StopMotionTTL;
            _thread.WorkerSupportsCancellation = true;
            _thread.DoWork += ThreadRunner;
            _thread.RunWorkerCompleted += ThreadUpdater;
            _thread.WorkerReportsProgress = true;
            // Polling starts at construction, so the first inquiry is queued one interval after
            // the object is created.
            _thread.RunWorkerAsync();
            _panTiltAccelTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _panTiltAccelTimer.Tick += PanTiltAccelTimerTick;
        }

        internal VISCAPort Port { get; set; }

        public bool DisplayTime { get; set; }

        public bool DisplayDate { get; set; }

        public int PropertyUpdateInterval { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     OnPropertyChanged wrapper.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        private void ThreadRunner(object sender, DoWorkEventArgs e)
        {
            // The interval is read on every cycle, so a changed PropertyUpdateInterval takes
            // effect from the next sleep.
            Thread.Sleep(PropertyUpdateInterval);
        }

        private void ThreadUpdater(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is restarted only here, after it has completed, because a
            // BackgroundWorker throws if RunWorkerAsync is called while it is still busy.
            UpdateProperties();
            _thread.RunWorkerAsync();
        }

        private void PanTiltAccelTimerTick(object sender, EventArgs e)
        {
            // Only the nudge-and-go profile is handled; each tick stops the timer, so it fires
            // once per nudge.
            switch (_accelerationProfile)
            {
                case AccelerationProfiles.Nudgeandgo:
                    _panTiltAccelTimer.Stop();
                    // Index 1 means no zero vector arrived during the wait, so the saved direction
                    // becomes a continuous drive scaled from PanSpeed and TiltSpeed. If a release
                    // reset the index to 0, the tick does nothing more.
                    if (_accelerationIndex == 1)
                    {
                        _accelerationIndex = 2;
                        PanTilt(_accelerationVector);
                    }
                    break;
            }
        }

        private void UpdateProperties()
        {
            // Only the autofocus mode is polled, which matches the single key that
            // UpdatePropertiesFromDict reads.
            SendInquiry(InquiryType.CAM_FocusAFModeInq);
        }
        
        private void SendInquiry(InquiryType inquiryType)
        {
            var packet = VISCAPacket.Inquiry(this, inquiryType);
            packet.TTL = 2000;
            packet.Priority = PacketPriority.Low;
            packet.ResendTimeout = 1700;
            packet.Queue();
        }

        private static int AngleToRegion(float angle)
        {
            // Rounds to the nearest multiple of 45° and wraps 8 back to 0, so each region spans
            // ±22.5°. For example, 350° gives (int)(7.78+0.5)=8, and 8%8=0 (right); 100° gives
            // (int)2.72=2 (up).
            return (int) ((angle / 45) + 0.5) % 8;
        }

        /// <summary>
        /// Returns the vector's direction in degrees, counterclockwise from +X with +Y up, in the
        /// range 0..360. An x component under 1e-6 in magnitude is treated as zero, and the zero
        /// vector gives 0.
        /// </summary>
        private static float GetAngle(Vector2 vector)
        {
            var x = vector.X;
            var y = vector.Y;
            float angle = 0;

            // Special cases:
            if (Math.Abs(x) < Math.Pow(10, -6))
            {
                if (Math.Abs(y) < Math.Pow(10, -6)) angle = 0;
                else if (y > 0) angle = 90;
                else if (y < 0) angle = 270;
            }
            else if (x > 0)
            {
                if (y >= 0) angle = (float) (180 * Math.Atan(y / x) / Math.PI);
                else if (y < 0) angle = (float) (180 * Math.Atan(y / x) / Math.PI + 360);
            }
            else if (x < 0)
            {
                // For x < 0 the result is 180° minus the reference angle above the axis, or 180°
                // plus it below. For example, (-1,1) gives 180-45=135 and (-1,-1) gives
                // -180+45+360=225.
                if (y >= 0) angle = (float) (180 - 180 * Math.Atan(-y / x) / Math.PI);
                else if (y < 0) angle = (float) (-180 + 180 * Math.Atan(y / x) / Math.PI + 360);
            }

            return angle;
        }

        internal void UpdatePropertiesFromDict(Dictionary<InquiryType, object> dict)
        {
            // The mode is copied only when the key is present and the value differs, and the boxed
            // value must be an AutoFocusMode or the unboxing cast throws. PropertyChanged is
            // raised with the whole dictionary on every call either way.
            if (dict.ContainsKey(InquiryType.CAM_FocusAFModeInq) &&
                _autoFocusMode != (AutoFocusMode) dict[InquiryType.CAM_FocusAFModeInq])
                _autoFocusMode = (AutoFocusMode) dict[InquiryType.CAM_FocusAFModeInq];

            OnPropertyChanged(new PropertyChangedEventArgs(dict));
        }

        /// <summary>
        /// The IR-receive and home/reset methods only queue a packet and change no local state.
        /// </summary>
        public void ToggleIRRecv()
        {
            var packet = VISCAPacket.IR_Receive(this, IRReceiveType.TOGGLE);
            packet.Queue();
        }

        public void IrOff()
        {
            var packet = VISCAPacket.IR_Receive(this, IRReceiveType.OFF);
            packet.Queue();
        }

        public void IROn()
        {
            var packet = VISCAPacket.IR_Receive(this, IRReceiveType.ON);
            packet.Queue();
        }

        public void Home()
        {
            var packet = VISCAPacket.PanTiltDrive_Home(this, PanTiltHomeType.HOME);
            packet.Queue();
        }

        public void Reset()
        {
            var packet = VISCAPacket.PanTiltDrive_Home(this, PanTiltHomeType.RESET);
            packet.Queue();
        }

        /// <summary>
        /// Only queues the on or off packet; HasEptz is not changed here, so the branch that
        /// moveCamera takes has to be set separately.
        /// </summary>
        public void SetEPanTilt (bool value)
        {
            if (value) VISCAPacket.ePanTilt_On(this).Queue();
            else VISCAPacket.ePanTilt_Off(this).Queue();
        }

        /// <summary>
        /// Moves one step in a named direction: up, down, left, right or the four diagonals, while
        /// "stop" applies only to the mechanical branch. Returns a status string in ePTZ mode and
        /// "" otherwise; a null direction throws when Equals is called on it.
        /// </summary>
        public string moveCamera (string direction)
        {
            if (HasEptz)
            {
                // Each step changes tilt by 4 and pan by 6; "left" raises ePanPosition and "right"
                // lowers it.
                if (direction.Equals("up"))
                    eTiltPosition += 4;
                else if (direction.Equals("down"))
                    eTiltPosition -= 4;
                else if (direction.Equals("left"))
                    ePanPosition += 6;
                else if (direction.Equals("right"))
                    ePanPosition -= 6;
                else if (direction.Equals("upleft"))
                {
                    eTiltPosition += 4;
                    ePanPosition += 6;
                }
                else if (direction.Equals("upright"))
                {
                    eTiltPosition += 4;
                    ePanPosition -= 6;
                }
                else if (direction.Equals("downleft"))
                {
                    eTiltPosition -= 4;
                    ePanPosition += 6;
                }
                else if (direction.Equals("downright"))
                {
                    eTiltPosition -= 4;
                    ePanPosition -= 6;
                }

                // Clamping runs after every call, including unknown directions. For example, pan
                // 958 plus a left step gives 964, which is cut to 960; the absolute packet is then
                // queued even if nothing changed.
                if (ePanPosition > 960)
                    ePanPosition = 960;
                else if (ePanPosition < -960)
                    ePanPosition = -960;
                if (eTiltPosition > 540)
                    eTiltPosition = 540;
                else if (eTiltPosition < -540)
                    eTiltPosition = -540;
                // The text comes from ePanTiltAbsolute, for example "ePT 6x0 " followed by the
                // packet bytes in hex.
                return ePanTiltAbsolute();
            }

            else
            {
                // The mechanical branch uses the default-speed PanTilt overload, and an
                // unrecognised direction sends nothing.
                if (direction.Equals("up"))
                    PanTilt(PanTiltDriveType.UP);
                else if (direction.Equals("down"))
                    PanTilt(PanTiltDriveType.DOWN);
                else if (direction.Equals("left"))
                    PanTilt(PanTiltDriveType.LEFT);
                else if (direction.Equals("right"))
                    PanTilt(PanTiltDriveType.RIGHT);
                else if (direction.Equals("upleft"))
                    PanTilt(PanTiltDriveType.UPLEFT);
                else if (direction.Equals("upright"))
                    PanTilt(PanTiltDriveType.UPRIGHT);
                else if (direction.Equals("downleft"))
                    PanTilt(PanTiltDriveType.DOWNLEFT);
                else if (direction.Equals("downright"))
                    PanTilt(PanTiltDriveType.DOWNRIGHT);
                else if (direction.Equals("stop"))
                    PanTilt(PanTiltDriveType.STOP);
                return "";
            }
        }
            
        /// <summary>
        /// Uses the packet's default speeds; a STOP is given StopMotionTTL and StopMotionResend, as
        /// is every stop in this class.
        /// </summary>
        public void PanTilt(PanTiltDriveType panTiltDriveType)
        {
            var packet = VISCAPacket.PanTiltDrive(this, panTiltDriveType);
            if (panTiltDriveType == PanTiltDriveType.STOP)
            {
                packet.TTL = StopMotionTTL;
                packet.ResendTimeout = StopMotionResend;
            }
            packet.Queue();
        }

        /// <summary>
        /// Same as above but with explicit speeds, which are passed on without being checked
        /// against the pan and tilt limits.
        /// </summary>
        public void PanTilt(PanTiltDriveType panTiltDriveType, byte panSpeed, byte tiltSpeed)
        {
            var packet = VISCAPacket.PanTiltDrive(this, panTiltDriveType, panSpeed, tiltSpeed);
            if (panTiltDriveType == PanTiltDriveType.STOP)
            {
                packet.TTL = StopMotionTTL;
                packet.ResendTimeout = StopMotionResend;
            }
            packet.Queue();
        }

        /// <summary>
        /// Maps an analog velocity, with a length of at most 1, to a drive command. A call with a
        /// longer vector, or with speed limits outside 1..24 for pan or 1..20 for tilt, returns
        /// silently. Inside the dead zone the region stays 8 and a STOP is sent at the stored
        /// PanSpeed and TiltSpeed.
        /// </summary>
        public void PanTilt(Vector2 velocity, byte maxPanSpeed, byte minPanSpeed, byte maxTiltSpeed, byte minTiltSpeed,
            float deadZone)
        {
            if (velocity.Length() > 1 || maxPanSpeed > MaxPanSpd || maxTiltSpeed > MaxTiltSpd || minPanSpeed < MinPanSpd ||
                minTiltSpeed < MinTiltSpd) return;

            var panSpd = _panSpeed;
            var tiltSpd = _tiltSpeed;

            var region = 8; // No direction
            if (velocity.Length() > deadZone)
            {
                region = AngleToRegion(GetAngle(velocity));
                // Each speed scales with the size of its component, is floored at the minimum and
                // is then truncated to a byte. For example, (0.5, 0.1) with maximums 24/20 and
                // minimums 1/1 gives pan 12 and tilt max(1, 2)=2; its angle of about 11° falls in
                // region 0 (RIGHT).
                panSpd = (byte) Math.Max((float) minPanSpeed, maxPanSpeed * Math.Abs(velocity.X));
                tiltSpd = (byte) Math.Max((float) minTiltSpeed, maxTiltSpeed * Math.Abs(velocity.Y));
            }

            // When the region and both speeds match the last queued command, nothing is sent, so
            // repeated calls with the same input queue nothing. The first release after motion
            // still goes out, because the region changes to 8.
            if (region == _lastLeftRegion && _lastPanSpeed == panSpd && _lastTiltSpeed == tiltSpd) return;
            _lastLeftRegion = region;
            _lastPanSpeed = panSpd;
            _lastTiltSpeed = tiltSpd;

            // Region 0 is +X (right) and the regions go counterclockwise in 45° steps, so 2 is up,
            // 4 is left and 6 is down.
            var panTiltDriveType = PanTiltDriveType.STOP;
            switch (region)
            {
                case 0:
                    panTiltDriveType = PanTiltDriveType.RIGHT;
                    break;
                case 1:
                    panTiltDriveType = PanTiltDriveType.UPRIGHT;
                    break;
                case 2:
                    panTiltDriveType = PanTiltDriveType.UP;
                    break;
                case 3:
                    panTiltDriveType = PanTiltDriveType.UPLEFT;
                    break;
                case 4:
                    panTiltDriveType = PanTiltDriveType.LEFT;
                    break;
                case 5:
                    panTiltDriveType = PanTiltDriveType.DOWNLEFT;
                    break;
                case 6:
                    panTiltDriveType = PanTiltDriveType.DOWN;
                    break;
                case 7:
                    panTiltDriveType = PanTiltDriveType.DOWNRIGHT;
                    break;
                case 8:
                    panTiltDriveType = PanTiltDriveType.STOP;
                    break;
            }

            var packet = VISCAPacket.PanTiltDrive(this, panTiltDriveType, panSpd, tiltSpd);
            // Motion updates get TTL 100 and ResendTimeout 0; only a stop gets the longer
            // StopMotion pair.
            if (panTiltDriveType == PanTiltDriveType.STOP)
            {
                packet.TTL = StopMotionTTL;
                packet.ResendTimeout = StopMotionResend;
            }
            else
            {
                packet.TTL = 100;
                packet.ResendTimeout = 0;
            }
            packet.Queue();
        }

        /// <summary>
        /// With a dead zone of 0, any non-zero vector drives and only the exact zero vector stops.
        /// </summary>
        public void PanTilt(Vector2 velocity, byte maxPanSpeed, byte minPanSpeed, byte maxTiltSpeed, byte minTiltSpeed)
        {
            PanTilt(velocity, maxPanSpeed, minPanSpeed, maxTiltSpeed, minTiltSpeed, 0);
        }

        /// <summary>
        /// Uses the minimum speed of 1 for both pan and tilt.
        /// </summary>
        public void PanTilt(Vector2 velocity, byte maxPanSpeed, byte maxTiltSpeed)
        {
            PanTilt(velocity, maxPanSpeed, MinPanSpd, maxTiltSpeed, MinTiltSpd);
        }

        public void PanTilt(Vector2 velocity, byte maxPanSpeed, byte maxTiltSpeed, float deadZone)
        {
            PanTilt(velocity, maxPanSpeed, MinPanSpd, maxTiltSpeed, MinTiltSpd, deadZone);
        }

        /// <summary>
        /// The stored PanSpeed and TiltSpeed act as the maximum speeds here, so a full-length
        /// vector along X drives pan at PanSpeed.
        /// </summary>
        public void PanTilt(Vector2 velocity)
        {
            PanTilt(velocity, _panSpeed, MinPanSpd, _tiltSpeed, MinTiltSpd);
        }

        /// <summary>
        /// Nudge-and-go works in stages. The first call sends a one-step nudge and starts the 500
        /// ms timer, and a zero vector before the tick cancels the sequence. Otherwise the tick
        /// starts continuous motion, and later calls feed PanTilt(velocity) until a zero vector
        /// stops the camera and resets the sequence. Other profile values do nothing.
        /// </summary>
        public void PanTilt(Vector2 velocity, AccelerationProfiles accelerationProfile)
        {
            switch (accelerationProfile)
            {
                case AccelerationProfiles.Nudgeandgo:

                    _accelerationProfile = accelerationProfile;

                    switch (_accelerationIndex)
                    {
                        case 0:
                            PanTiltNudge(velocity);
                            _accelerationIndex = 1;
                            _accelerationVector = velocity;
                            _panTiltAccelTimer.Start();
                            break;
                        // While waiting, non-zero vectors are not stored, so the tick drives in
                        // the first call's direction. A zero vector resets the state to idle
                        // without stopping the timer, whose tick then finds index 0 and only stops
                        // itself.
                        case 1:
                            if (velocity.Length() == 0)
                            {
                                _accelerationIndex = 0;
                                break;
                            }
                            break;
                        case 2:
                            // A zero vector reaches PanTilt as a STOP before the state returns to
                            // idle.
                            PanTilt(velocity);
                            if (velocity.Length() == 0) _accelerationIndex = 0;
                            break;
                    }
                    break;
            }
        }

        public void PanTilt(Vector2 velocity, float deadZone)
        {
            PanTilt(velocity, _panSpeed, MinPanSpd, _tiltSpeed, MinTiltSpd, deadZone);
        }

        /// <summary>
        /// Math.Sign reduces each component to -1, 0 or 1, so (0.3, -0.9) becomes the relative
        /// deltas (1, -1), whatever the size of the input.
        /// </summary>
        public void PanTiltNudge(Vector2 direction)
        {
            var panDelta = (short) Math.Sign(direction.X);
            var tiltDelta = (short) Math.Sign(direction.Y);
            var packet = VISCAPacket.PanTiltDrive_Relative(this, panDelta, tiltDelta);
            packet.TTL = 3000;
            packet.Queue();
        }

        public void PanTiltRelative(short panDelta, short tiltDelta)
        {
            var packet = VISCAPacket.PanTiltDrive_Relative(this, panDelta, tiltDelta);
            packet.Queue();
        }

        /// <summary>
        /// The speeds are written straight into bytes 4 and 5 of the built packet, so this depends
        /// on that packet's layout; they are not checked against the speed limits.
        /// </summary>
        public void PanTiltRelative(short panDelta, short tiltDelta, byte panSpeed, byte tiltSpeed)
        {
            var packet = VISCAPacket.PanTiltDrive_Relative(this, panDelta, tiltDelta);
            packet.packetBytes[4] = panSpeed;
            packet.packetBytes[5] = tiltSpeed;
            packet.Queue();
        }

        /// <summary>
        /// Queues the absolute electronic move and returns a status string; for example, pan -6 and
        /// tilt 4 give "ePT -6x4 " followed by the packet bytes in hex.
        /// </summary>
        public string ePanTiltAbsolute()
        {
            var packet = VISCAPacket.ePanTiltDrive_Absolute(this);
            packet.Queue();
            return "ePT " + ePanPosition.ToString() + "x" + eTiltPosition.ToString() + " " + ByteArrayToString(packet.packetBytes);
            
        }

        /// <summary>
        /// BitConverter produces text such as "0A-FF", and removing the dashes yields "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// The zoom speed is first set to 2, the lowest value the ZoomSpeed setter accepts; any
        /// other action string only sets that speed.
        /// </summary>
        public void zoomCamera(string zoomaction)
        {
            ZoomSpeed = 2;
            if (zoomaction.Equals("zoomin"))
            {
                ZoomInVariable();
            }
            else if (zoomaction.Equals("zoomout"))
            {
                ZoomOutVariable();
            }
            if (zoomaction.Equals("zoomstop"))
            {
                ZoomStop();
            }
        }
        public void ZoomStop()
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.STOP);
            packet.TTL = StopMotionTTL;
            packet.ResendTimeout = StopMotionResend;
            packet.Queue();
        }

        /// <summary>
        /// The standard and variable zoom calls only queue packets, and none of them updates the
        /// stored zoom position.
        /// </summary>
        public void ZoomInStandard()
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.TELE_STANDARD);
            packet.Queue();
        }

        public void ZoomOutStandard()
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.WIDE_STANDARD);
            packet.Queue();
        }

        public void ZoomInVariable()
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.TELE_VARIABLE);
            packet.Queue();
        }

        public void ZoomInVariable(byte zoomSpeed)
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.TELE_VARIABLE, zoomSpeed);
            packet.Queue();
        }

        public void ZoomOutVariable()
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.WIDE_VARIABLE);
            packet.Queue();
        }

        public void ZoomOutVariable(byte zoomSpeed)
        {
            var packet = VISCAPacket.CAM_Zoom(this, ZoomType.WIDE_VARIABLE, zoomSpeed);
            packet.Queue();
        }

        /// <summary>
        /// Goes through the ZoomPosition setter, so an out-of-range value keeps the old position
        /// but a direct zoom packet is still queued.
        /// </summary>
        public void ZoomSetPosition(short zoomValue)
        {
            ZoomPosition = zoomValue;
        }

        public void FocusNear()
        {
            var packet = VISCAPacket.CAM_Focus(this, FocusType.NEAR);
            packet.Queue();
        }

        public void FocusFar()
        {
            var packet = VISCAPacket.CAM_Focus(this, FocusType.FAR);
            packet.Queue();
        }

        /// <summary>
        /// Like the other stop commands, this one uses the StopMotion TTL and resend pair.
        /// </summary>
        public void FocusStop()
        {
            var packet = VISCAPacket.CAM_Focus(this, FocusType.STOP);
            packet.TTL = StopMotionTTL;
            packet.ResendTimeout = StopMotionResend;
            packet.Queue();
        }

        /// <summary>
        /// The stored mode is set before the packet is built from this camera, in the same order as
        /// the AutoFocusMode setter.
        /// </summary>
        public void AutoFocusOff()
        {
            _autoFocusMode = AutoFocusMode.MANUAL;
            var packet = VISCAPacket.CAM_Focus_AutoFocusMode(this);
            packet.Queue();
        }

        public void AutoFocusOn()
        {
            _autoFocusMode = AutoFocusMode.AUTO;
            var packet = VISCAPacket.CAM_Focus_AutoFocusMode(this);
            packet.Queue();
        }

        public void BrightUp()
        {
            var packet = VISCAPacket.CAM_Bright(this, BrightType.UP);
            packet.Queue();
        }

        public void BrightDown()
        {
            var packet = VISCAPacket.CAM_Bright(this, BrightType.DOWN);
            packet.Queue();
        }

        public void SetWB()
        {
            var packet = VISCAPacket.CAM_WB_OnePushTrigger(this);
            packet.Queue();
        }

        /// <summary>
        /// In an unchecked context the (byte) cast keeps only the low 8 bits, so preset 257 would
        /// be sent as 1.
        /// </summary>
        public void SetPreset(int presetNumber)
        {
            var packet = VISCAPacket.CAM_Memory(this, MemoryType.SET, (byte) presetNumber);
            packet.Queue();
        }

        /// <summary>
        /// Uses the same byte cast as SetPreset, so numbers above 255 wrap in the same way.
        /// </summary>
        public void RecallPreset(int presetNumber)
        {
            var packet = VISCAPacket.CAM_Memory(this, MemoryType.RECALL, (byte) presetNumber);
            packet.Queue();
        }

        public void StartTracking()
        {
            var packet = VISCAPacket.CAM_StartTracking(this);
            packet.Queue();
        }

        public void StopTracking()
        {
            var packet = VISCAPacket.CAM_StopTracking(this);
            packet.Queue();
        }

        public void StartTrakingConfig()
        {
            var packet = VISCAPacket.CAM_StartTrackingConfig(this);
            packet.Queue();
        }

        /// <summary>
        /// DisplayTime only mirrors what was last sent from here and starts false, so the first
        /// toggle sends ON whatever the camera is actually showing.
        /// </summary>
        public void ToggleTimeDisplay()
        {
            if (DisplayTime)
            {
                var packet = VISCAPacket.CAM_Time(this, TimeType.OFF);
                packet.Queue();
                DisplayTime = false;
            }
            else
            {
                var packet = VISCAPacket.CAM_Time(this, TimeType.ON);
                packet.Queue();
                DisplayTime = true;
            }
        }

        /// <summary>
        /// Same scheme as ToggleTimeDisplay, tracked by DisplayDate.
        /// </summary>
        public void ToggleDateDisplay()
        {
            if (DisplayDate)
            {
                var packet = VISCAPacket.CAM_Date(this, DateType.OFF);
                packet.Queue();
                DisplayDate = false;
            }
            else
            {
                var packet = VISCAPacket.CAM_Date(this, DateType.ON);
                packet.Queue();
                DisplayDate = true;
            }
        }

        #region Settable Properties

        /// <summary>
        /// Accepts only 1..7 and silently ignores any other value.
        /// </summary>
        public byte CameraNumber
        {
            get { return _cameraNumber; }
            set { if (8 > value && value > 0) _cameraNumber = value; }
        }

        /// <summary>
        /// The settable properties below store the value and queue the matching packet on every
        /// set, even when the value is unchanged.
        /// </summary>
        public BacklightMode BacklightMode
        {
            get { return _backlightMode; }
            set
            {
                _backlightMode = value;
                var packet = VISCAPacket.CAM_Backlight(this);
                packet.Queue();
            }
        }

        /// <summary>
        /// A value outside -880..880 keeps the previous position, yet the absolute pan-tilt packet
        /// is queued anyway; TiltPosition queues the same kind of packet.
        /// </summary>
        public short PanPosition
        {
            get { return _panPosition; }
            set
            {
                if (value >= MinPanPos && value <= MaxPanPos) _panPosition = value;
                var packet = VISCAPacket.PanTiltDrive_Absolute(this);
                packet.Queue();
            }
        }

        /// <summary>
        /// The speed setters only store the value (pan 1..24) and queue nothing; later drive calls
        /// such as PanTilt(velocity) use it.
        /// </summary>
        public byte PanSpeed
        {
            get { return _panSpeed; }
            set { if (value >= MinPanSpd && value <= MaxPanSpd) _panSpeed = value; }
        }

        public short TiltPosition
        {
            get { return _tiltPosition; }
            set
            {
                 // Range -300..300; an out-of-range value still queues the absolute packet.
                 if (value >= MinTiltPos && value <= MaxTiltPos) _tiltPosition = value;
                var packet = VISCAPacket.PanTiltDrive_Absolute(this);
                packet.Queue();
            }
        }

        public byte TiltSpeed
        {
            get { return _tiltSpeed; }
            set { if (value >= MinTiltSpd && value <= MaxTiltSpd) _tiltSpeed = value; }
        }

        public short ZoomPosition
        {
            get { return _zoomPosition; }
            set
            {
                if (value >= MinZoomPos && value <= MaxZoomPos) _zoomPosition = value;
                var packet = VISCAPacket.CAM_Zoom_Direct(this);
                packet.Queue();
            }
        }

        /// <summary>
        /// Range 2..7; zoomCamera sets it to 2.
        /// </summary>
        public byte ZoomSpeed
        {
            get { return _zoomSpeed; }
            set { if (value >= MinZoomSpd && value <= MaxZoomSpd) _zoomSpeed = value; }
        }

        public short FocusPosition
        {
            get { return _focusPosition; }
            set
            {
                // Range -24577..4096; an out-of-range value still queues a direct focus packet.
                if (value >= MinFocusPos && value <= MaxFocusPos) _focusPosition = value;
                var packet = VISCAPacket.CAM_Focus_Direct(this);
                packet.Queue();
            }
        }

        /// <summary>
        /// No clamping happens here; only moveCamera limits pan to ±960 and tilt to ±540 before
        /// sending.
        /// </summary>
        public short ePanPosition
        {
            get
            {
                return _ePanPosition;
            }
            set
            {
                _ePanPosition = value;
            }
        }

        public short eTiltPosition
        {
            get { return _eTiltPosition; }
            set { _eTiltPosition = value; }
        }

        public WhiteBalanceMode WhiteBalanceMode
        {
            get { return _whiteBalanceMode; }
            set
            {
                _whiteBalanceMode = value;
                var packet = VISCAPacket.CAM_WB(this);
                packet.Queue();
            }
        }

        public AutoExposureMode AutoExposureMode
        {
            get { return _autoExposureMode; }
            set
            {
                _autoExposureMode = value;
                var packet = VISCAPacket.CAM_AE(this);
                packet.Queue();
            }
        }

        public AutoFocusMode AutoFocusMode
        {
            get { return _autoFocusMode; }
            set
            {
                _autoFocusMode = value;
                var packet = VISCAPacket.CAM_Focus_AutoFocusMode(this);
                packet.Queue();
            }
        }

        public PowerMode PowerMode
        {
            get { return _powerMode; }
            set
            {
                _powerMode = value;
                var packet = VISCAPacket.CAM_Power(this);
                packet.Queue();
            }
        }

        public ShutterSpeed ShutterSpeed
        {
            get { return _shutterSpeed; }
            set
            {
                _shutterSpeed = value;
                var packet = VISCAPacket.CAM_Shutter_Direct(this);
                packet.Queue();
            }
        }

        public Iris Iris
        {
            get { return _iris; }
            set
            {
                _iris = value;
                var packet = VISCAPacket.CAM_Iris_Direct(this);
                packet.Queue();
            }
        }

        public Gain Gain
        {
            get { return _gain; }
            set
            {
                _gain = value;
                var packet = VISCAPacket.CAM_Gain_Direct(this);
                packet.Queue();
            }
        }

        #endregion

        #region Non-Settable Properties

        /// <summary>
        /// Read-only views of the private limits that the setters check.
        /// </summary>
        public short MaxPanPosition
        {
            get { return MaxPanPos; }
        }

        public short MinPanPosition
        {
            get { return MinPanPos; }
        }

        public byte MaxPanSpeed
        {
            get { return MaxPanSpd; }
        }

        public byte MinPanSpeed
        {
            get { return MinPanSpd; }
        }

        public short MaxTiltPosition
        {
            get { return MaxTiltPos; }
        }

        public short MinTiltPosition
        {
            get { return MinTiltPos; }
        }

        public byte MaxTiltSpeed
        {
            get { return MaxTiltSpd; }
        }

        public byte MinTiltSpeed
        {
            get { return MinTiltSpd; }
        }

        public short MaxZoomPosition
        {
            get { return MaxZoomPos; }
        }

        public short MinZoomPosition
        {
            get { return MinZoomPos; }
        }

        public byte MaxZoomSpeed
        {
            get { return MaxZoomSpd; }
        }

        public byte MinZoomSpeed
        {
            get { return MinZoomSpd; }
        }

        public short MaxFocusPosition
        {
            get { return MaxFocusPos; }
        }

        public short MinFocusPosition
        {
            get { return MinFocusPos; }
        }

        /// <summary>
        /// The shutter, iris and gain limits are fixed enum members, and their setters do not check
        /// against them.
        /// </summary>
        public ShutterSpeed MinShutterSpeed
        {
            get { return ShutterSpeed.Min; }
        }

        public ShutterSpeed MaxShutterSpeed
        {
            get { return ShutterSpeed.Oneover10000; }
        }

        public Iris MinIris
        {
            get { return Iris.CLOSED; }
        }

        public Iris MaxIris
        {
            get { return Iris.F1_8; }
        }

        public Gain MinGain
        {
            get { return Gain.GNegative3; }
        }

        public Gain MaxGain
        {
            get { return Gain.G18; }
        }

        #endregion

        #region Pan & Tilt Delta

        /// <summary>
        /// Each defaults to 1 and is not range-checked.
        /// </summary>
        public short PanDelta
        {
            get { return _panDelta; }
            set { _panDelta = value; }
        }

        public short TiltDelta
        {
            get { return _tiltDelta; }
            set { _tiltDelta = value; }
        }

        #endregion

        /// <summary>
        /// The only profile that PanTilt(Vector2, AccelerationProfiles) and the timer tick handle.
        /// </summary>
        public enum AccelerationProfiles
        {
            Nudgeandgo
        }
    }
}
