/*
 * Builds the byte frames of VISCA camera commands and inquiries, carries the delivery settings the
 * port's queue uses for each frame, and decodes inquiry replies. Each static factory writes a
 * header byte of 0x80 ORed with the camera number, then a command body, then a closing 0xFF. Most
 * factories read their values from properties of the ViscaCamera passed in, so those properties
 * must be set before the packet is built. Queue hands the packet to a port, where TTL,
 * ResendTimeout, Priority, the timestamps and Socket drive expiry, resending and ack/completion
 * matching. ResponseToDict turns a reply into values keyed by the inquiry type taken from the
 * original request.
 */
using CameraControlLib;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;

namespace ElvoVex
{
    internal class VISCAPacket
    {
        /// <summary>
        /// Frame bytes, including the header and the terminating 0xFF. The field is readonly and
        /// only the constructors that take a byte array set it, so a packet made from a camera
        /// alone has none.
        /// </summary>
        internal readonly byte[] packetBytes;
        internal int ID;
        internal ViscaCamera Camera { get; set; }
        /// <summary>
        /// Environment.TickCount when the packet is first queued. The port stamps it only while it
        /// is zero, so a requeued packet keeps its first stamp and its TTL keeps running from
        /// there.
        /// </summary>
        internal int QueuedTimeStamp { get; set; }
        /// <summary>
        /// Milliseconds after QueuedTimeStamp after which the port drops the packet from any list;
        /// zero or less means it never expires.
        /// </summary>
        internal int TTL { get; set; }
        internal PacketPriority Priority { get; set; }
        internal PacketType PacketType { get; set; }
        /// <summary>
        /// Socket number the camera reports in its ack. The port uses it to match the later
        /// completion and resets it to zero before a resend.
        /// </summary>
        internal byte Socket { get; set; }
        /// <summary>
        /// Camera address the port uses for flow control and reply matching. It is copied from the
        /// camera at construction, so later changes to the camera's number do not reach packets
        /// already built.
        /// </summary>
        internal byte CameraNumber { get; set; }
        internal int SentTimeStamp { get; set; }
        /// <summary>
        /// Milliseconds after SentTimeStamp, with no ack or completion, before the port requeues
        /// the packet; zero or less disables resending.
        /// </summary>
        internal int ResendTimeout { get; set; }
        internal VISCAPort Port { get; set; }

        /// <summary>
        /// Sets the defaults for commands to a camera: High priority (the port's middle queue), a
        /// resend after 500 ms and a drop 600 ms after first queuing. A packet sent at once
        /// therefore gets at most one resend before it expires.
        /// </summary>
        internal VISCAPacket(ViscaCamera camera)
        {
            this.Camera = camera;
            this.CameraNumber = camera.CameraNumber;
            PacketType = PacketType.Command;
            Socket = 0x00;
            TTL = 600;
            ResendTimeout = 500;
            Priority = PacketPriority.High;
        }

        internal VISCAPacket(ViscaCamera camera, byte[] packetBytes)
            : this(camera)
        {
            this.packetBytes = packetBytes;
        }

        internal VISCAPacket(ViscaCamera camera, byte[] packetBytes, PacketType type)
            : this(camera, packetBytes)
        {
            PacketType = type;
        }

        /// <summary>
        /// Packet with no camera, used for broadcast frames and for frames the port reads from the
        /// line. CameraNumber stays zero until the reader sets it, and the timings are longer (800
        /// ms TTL, 700 ms resend).
        /// </summary>
        internal VISCAPacket(byte[] packetBytes)
        {
            this.packetBytes = packetBytes;
            PacketType = PacketType.Command;
            Socket = 0x00;
            TTL = 800;
            ResendTimeout = 700;
            Priority = PacketPriority.High;
        }

        /// <summary>
        /// With no Camera it falls back to Port; with neither set, the packet is silently not
        /// queued.
        /// </summary>
        public void Queue()
        {
            if (Camera != null)
            {
                Camera.Port.AddToQueue(this);
            }
            else if (Port != null)
            {
                Port.AddToQueue(this);
            }
        }

        //INTERFACE RELATED
        internal static VISCAPacket AddressSet()
        {
            // Broadcast frame (header 0x88) carrying no camera number. The port sends it directly
            // and counts cameras from the reply.
            return new VISCAPacket(new byte[] { 0x88, 0x30, 0x01, 0xFF });
        }
        /// <summary>
        /// Broadcast frame that the port sends at start-up and again whenever a read loses sync.
        /// </summary>
        internal static VISCAPacket IF_Clear()
        {
            return new VISCAPacket(new byte[] { 0x88, 0x01, 0x00, 0x01, 0xFF });
        }
        internal static VISCAPacket CommandCancel(ViscaCamera camera, byte socketNumber)
        {
            // The second byte carries the socket in its low nibble, so socket 2 gives 0x22; this
            // is the Socket value recorded from the command's ack.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), (byte)(0x20 | socketNumber), 0xFF });
        }

        internal static VISCAPacket CAM_Power(ViscaCamera camera)
        {
            // Header example: camera 1 gives 0x81. The number must fit in the low nibble for the
            // header to keep 0x8 in its high nibble. The mode comes from camera.PowerMode, so set
            // it before calling.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x00, (byte)camera.PowerMode, 0xFF });
        }
        internal static VISCAPacket CAM_Zoom(ViscaCamera camera, ZoomType zoomType)
        {
            // For the variable types the speed is ORed into the type byte, so it may only use bits
            // the enum value leaves clear: a type byte ending in 0 combined with speed 5 ends in
            // 5. This overload takes the speed from camera.ZoomSpeed.
            if (zoomType == ZoomType.TELE_VARIABLE || zoomType == ZoomType.WIDE_VARIABLE)
            {
                return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x07, (byte)((byte)zoomType | camera.ZoomSpeed), 0xFF });
            }

            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x07, (byte)zoomType, 0xFF });
        }
        /// <summary>
        /// Same frame as the overload above, but with an explicit speed instead of
        /// camera.ZoomSpeed.
        /// </summary>
        internal static VISCAPacket CAM_Zoom(ViscaCamera camera, ZoomType zoomType, byte zoomSpeed)
        {
            if (zoomType == ZoomType.TELE_VARIABLE || zoomType == ZoomType.WIDE_VARIABLE)
            {
                return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x07, (byte)((byte)zoomType | zoomSpeed), 0xFF });
            }

            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x07, (byte)zoomType, 0xFF });
        }
        internal static VISCAPacket CAM_Zoom_Direct(ViscaCamera camera)
        {
            // ZoomPosition * 160 is sent as four bytes holding one nibble each, high nibble first,
            // and only its two lowest bytes are used. On a little-endian machine BitConverter puts
            // the high byte at index 1 and the low byte at index 0. Example: ZoomPosition 10 gives
            // 1600 = 0x0640, sent as 00 06 04 00.
            return new VISCAPacket(camera, new byte[]{ (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x04,
                0x47,
                (byte)((BitConverter.GetBytes(camera.ZoomPosition * 160)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.ZoomPosition * 160)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(camera.ZoomPosition * 160)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.ZoomPosition * 160)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket CAM_Focus(ViscaCamera camera, FocusType focusType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x08, (byte)focusType, 0xFF });
        }
        internal static VISCAPacket CAM_Focus_AutoFocusMode(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x38, (byte)camera.AutoFocusMode, 0xFF });
        }
        internal static VISCAPacket CAM_Focus_Direct(ViscaCamera camera)
        {
            // Sends FocusPosition unscaled, using the same four-nibble encoding, so only its two
            // lowest bytes reach the camera; 0x1234 goes out as 01 02 03 04.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x04,
                0x48,
                (byte)((BitConverter.GetBytes(camera.FocusPosition)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.FocusPosition)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(camera.FocusPosition)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.FocusPosition)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket CAM_WB(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x35, (byte)camera.WhiteBalanceMode, 0xFF });
        }
        internal static VISCAPacket CAM_WB_OnePushTrigger(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x10, 0x05, 0xFF });
        }
        internal static VISCAPacket CAM_AE(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x39, (byte)camera.AutoExposureMode, 0xFF });
        }
        internal static VISCAPacket CAM_Bright(ViscaCamera camera, BrightType brightType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x0D, (byte)brightType, 0xFF });
        }
        internal static VISCAPacket CAM_Shutter(ViscaCamera camera, ShutterType shutterType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x0A, (byte)shutterType, 0xFF });
        }
        internal static VISCAPacket CAM_Shutter_Direct(ViscaCamera camera)
        {
            // ShutterSpeed is cast to short first, so any bits above 16 are cut off before the
            // value is split into nibbles.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x04,
                0x4A,
                (byte)((BitConverter.GetBytes((short)camera.ShutterSpeed)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.ShutterSpeed)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes((short)camera.ShutterSpeed)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.ShutterSpeed)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket CAM_Iris(ViscaCamera camera, IrisType irisType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x0B, (byte)irisType, 0xFF });
        }
        internal static VISCAPacket CAM_Iris_Direct(ViscaCamera camera)
        {
            // Same cast-and-split encoding as the shutter frame, applied to camera.Iris.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x04,
                0x4B,
                (byte)((BitConverter.GetBytes((short)camera.Iris)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.Iris)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes((short)camera.Iris)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.Iris)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket CAM_Gain(ViscaCamera camera, GainType gainType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x0C, (byte)gainType, 0xFF });
        }
        internal static VISCAPacket CAM_Gain_Direct(ViscaCamera camera)
        {
            // Same cast-and-split encoding, applied to camera.Gain.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x04,
                0x4C,
                (byte)((BitConverter.GetBytes((short)camera.Gain)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.Gain)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes((short)camera.Gain)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((short)camera.Gain)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket CAM_Backlight(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x33, (byte)camera.BacklightMode, 0xFF });
        }
        internal static VISCAPacket CAM_Memory(ViscaCamera camera, MemoryType memoryType, byte presetNumber)
        {
            // The memory action byte is followed by the preset number as a raw, unsplit byte.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x3F, (byte)memoryType, presetNumber, 0xFF });
        }

        internal static VISCAPacket PanTiltDrive(ViscaCamera camera, PanTiltDriveType panTiltDriveType)
        {
            // Speeds are raw bytes taken from the camera. The direction byte from panTiltDriveType
            // is split into its high and low nibbles, so 0x31 becomes 03 01.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x06, 0x01, camera.PanSpeed, camera.TiltSpeed, (byte)(((byte)panTiltDriveType & 0xF0) >> 4), (byte)((byte)panTiltDriveType & 0x0F), 0xFF });
        }
        /// <summary>
        /// Same frame, with explicit speeds instead of the camera's PanSpeed and TiltSpeed.
        /// </summary>
        internal static VISCAPacket PanTiltDrive(ViscaCamera camera, PanTiltDriveType panTiltDriveType, byte panSpeed, byte tiltSpeed)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x06, 0x01, panSpeed,  tiltSpeed, (byte)(((byte)panTiltDriveType & 0xF0) >> 4), (byte)((byte)panTiltDriveType & 0x0F), 0xFF });
        }
        internal static VISCAPacket PanTiltDrive_Absolute(ViscaCamera camera)
        {
            // The camera's pan and tilt speeds come first. Pan position and then tilt position
            // follow, each split into four nibbles, high nibble first, from its two lowest bytes.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x06,
                0x02,
                camera.PanSpeed,
                camera.TiltSpeed,
                (byte)((BitConverter.GetBytes(camera.PanPosition)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.PanPosition)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(camera.PanPosition)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.PanPosition)[0] & 0x0F)),
                (byte)((BitConverter.GetBytes(camera.TiltPosition)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.TiltPosition)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(camera.TiltPosition)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(camera.TiltPosition)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket PanTiltDrive_Relative(ViscaCamera camera, Int16 panDelta, Int16 tiltDelta)
        {
            // Deltas are signed 16-bit values, so negatives go out in two's complement: -1 is
            // 0xFFFF, sent as 0F 0F 0F 0F.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x06,
                0x03,
                camera.PanSpeed,
                camera.TiltSpeed,
                (byte)((BitConverter.GetBytes(panDelta)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(panDelta)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(panDelta)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(panDelta)[0] & 0x0F)),
                (byte)((BitConverter.GetBytes(tiltDelta)[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(tiltDelta)[1] & 0x0F)),
                (byte)((BitConverter.GetBytes(tiltDelta)[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes(tiltDelta)[0] & 0x0F)),
                0xFF

            });
        }
        internal static VISCAPacket PanTiltDrive_Home(ViscaCamera camera, PanTiltHomeType panTiltHomeType)
        {
            // The home type enum supplies the command byte itself, so the frame has no parameter
            // byte.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x06, (byte)panTiltHomeType, 0xFF });
        }
        //EPTZ
        internal static VISCAPacket ePanTiltDrive_Absolute(ViscaCamera camera)
        {
            // Scales ePanPosition by 101 and eTiltPosition by 31, casts each to Int16 (wrapping
            // outside that range) and sends each in the four-nibble form after the fixed bytes.
            // Example: ePanPosition 2 gives 202 = 0x00CA, sent as 00 00 0C 0A.
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x7E,
                0x06,
                0x20,
                0x00,
                0x00,
                (byte)((BitConverter.GetBytes((Int16)(camera.ePanPosition * 101))[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((Int16)(camera.ePanPosition*101))[1] & 0x0F)),
                (byte)((BitConverter.GetBytes((Int16)(camera.ePanPosition*101))[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((Int16)(camera.ePanPosition*101))[0] & 0x0F)),
                (byte)((BitConverter.GetBytes((Int16)(camera.eTiltPosition*31))[1] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((Int16)(camera.eTiltPosition*31))[1] & 0x0F)),
                (byte)((BitConverter.GetBytes((Int16)(camera.eTiltPosition*31))[0] & 0xF0) >> 4),
                (byte)((BitConverter.GetBytes((Int16)(camera.eTiltPosition*31))[0] & 0x0F)),
                0xFF

            });
        }
        /// <summary>
        /// The On and Off frames differ only in the byte before 0xFF (02 versus 03).
        /// </summary>
        internal static VISCAPacket ePanTilt_On(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x7E, 0x06, 0x00, 0x02, 0xFF });
        }
        internal static VISCAPacket ePanTilt_Off(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x7E, 0x06, 0x00, 0x03, 0xFF });
        }

        internal static VISCAPacket IR_Receive(ViscaCamera camera, IRReceiveType irReceiveType)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x06, 0x08, (byte)irReceiveType, 0xFF });
        }

        internal static VISCAPacket CAM_Date(ViscaCamera camera, DateType dateType)
        {
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x07,
                0x2A,
                (byte)dateType,
                0xFF

            });
        }
        internal static VISCAPacket CAM_Time(ViscaCamera camera, TimeType timeType)
        {
            return new VISCAPacket(camera, new byte[]{
                (byte)(0x80 | camera.CameraNumber),
                0x01,
                0x07,
                0x2B,
                (byte)timeType,
                0xFF

            });
        }


        //INQUIRY
        internal static VISCAPacket Inquiry(ViscaCamera camera, InquiryType inquiryType)
        {
            // After 0x09, the 16-bit inquiry type is sent as its high byte and then its low byte,
            // and the packet is marked Inquiry. ResponseToDict reads these two bytes back to learn
            // which inquiry a reply answers.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x09, BitConverter.GetBytes((UInt16)inquiryType)[1], BitConverter.GetBytes((UInt16)inquiryType)[0], 0xFF }, PacketType.Inquiry);
        }
        /// <summary>
        /// Decodes a reply with the help of the request it answers, because the reply frame itself
        /// does not carry the inquiry type. Returns an empty dictionary for an empty reply, an
        /// unlisted type or a reply of unexpected length.
        /// </summary>
        internal static Dictionary<InquiryType, object> ResponseToDict(VISCAPacket responsePacket, VISCAPacket inquiryPacket)
        {
            Dictionary<InquiryType, object> receivedValues = new Dictionary<InquiryType, object>();
            //if packet's empty return
            if (responsePacket.packetBytes.Length == 0)
                return receivedValues;

            // Rebuilds the inquiry type from bytes 2 and 3 as Inquiry wrote them, so 04 38 gives
            // 0x0438.
            InquiryType receivedInqType = (InquiryType)(UInt16)((inquiryPacket.packetBytes[2] << 8) + inquiryPacket.packetBytes[3]);

            switch (receivedInqType)
            {
                case InquiryType.CAM_FocusAFModeInq:                        //Focus Mode Inquiry
                    // Mode replies are four bytes long, with the value at index 2 stored as a
                    // boxed byte.
                    if (responsePacket.packetBytes.Length == 4)
                        receivedValues.Add(receivedInqType, responsePacket.packetBytes[2]);
                    break;
                case InquiryType.CAM_BacklightModeInq:                     //BackLight Mode Inquiry
                    if (responsePacket.packetBytes.Length == 4)
                        receivedValues.Add(receivedInqType, responsePacket.packetBytes[2]);
                    break;
                case InquiryType.CAM_WBModeInq:                     //White Balance Mode Inq
                    if (responsePacket.packetBytes.Length == 4)
                        receivedValues.Add(receivedInqType, responsePacket.packetBytes[2]);
                    break;
                case InquiryType.CAM_AEModeInq:                     //Auto Exposure Inquiry
                    if (responsePacket.packetBytes.Length == 4)
                        receivedValues.Add(receivedInqType, responsePacket.packetBytes[2]);
                    break;
                case InquiryType.CAM_FocusPosInq:                   //Focus Position
                    // Seven-byte reply whose bytes 2 to 5 each hold one nibble. 01 02 03 04 gives
                    // 4096+512+48+4 = 4660 (0x1234), stored as a boxed int rather than a byte as
                    // the mode replies are.
                    if(responsePacket.packetBytes.Length == 7)
                        receivedValues.Add(receivedInqType, 4096 * responsePacket.packetBytes[2] + 256 * responsePacket.packetBytes[3] + 16 * responsePacket.packetBytes[4] + responsePacket.packetBytes[5]);
                    break;
                // These types yield no entries, the same as types that have no case.
                case InquiryType.CAM_LensInformation:               //Lens Version
                    break;
                case InquiryType.CAM_CameraInformation:             //Camera Information
                    break;
                case InquiryType.CAM_DeviceType:                    //Device Type
                    break;
            }

            return receivedValues;
        }

        //EVI-HD VISCA COMMANDS
        internal static VISCAPacket CAM_StartTracking(ViscaCamera camera)
        {
            // Fixed frames with no camera-derived value apart from the header.
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x3F, 0x02, 0x50, 0xFF });
        }
        internal static VISCAPacket CAM_StopTracking(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x3F, 0x02, 0x51, 0xFF });
        }
        internal static VISCAPacket CAM_StartTrackingConfig(ViscaCamera camera)
        {
            return new VISCAPacket(camera, new byte[] { (byte)(0x80 | camera.CameraNumber), 0x01, 0x04, 0x3F, 0x02, 0x51, 0xFF });
        }

        /// <summary>
        /// Appends a line prefixed with the local date and time to viscalog.txt. The path is
        /// relative, so it resolves against the process's current directory. Any exception is
        /// swallowed, so logging never makes a caller fail.
        /// </summary>
        public static void ErrorLogManager(string texte)
        {
            try
            {
                System.IO.StreamWriter sw = System.IO.File.AppendText("viscalog.txt");
                texte = System.DateTime.Now.ToString() + " - " + texte;
                sw.WriteLine(texte);
                sw.Close();
            }
            catch
            { }
        }
    }


}
