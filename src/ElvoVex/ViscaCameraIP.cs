/*
 * Drives one PTZ camera over VISCA, either over UDP with an 8-byte header and sequence number per
 * packet, or as raw bytes on a TCP stream. ConnectAsync must run first: it opens the socket,
 * creates the cancellation source and starts a background listener that raises OnResponse for each
 * received datagram or TCP read. InitializeAsync then sends a clear packet, over UDP only. The
 * command methods build fixed byte payloads and all of them go through SendAsync, which silently
 * drops them when not connected. Dispose cancels the listener and closes whichever socket was
 * opened.
 */
using System;
using System.Diagnostics.Contracts;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace ElvoVex
{
    public class ViscaCameraIP : IDisposable
    {
        // ======== CONSTRUCTOR ========
        public readonly string Ip;
        private readonly int _port;
        private readonly int _localPort;
        private readonly bool _useTcp;
        private UdpClient _udpClient;
        private TcpClient _tcpClient;
        private NetworkStream _tcpStream;
        private CancellationTokenSource _cts;
        private Task _listenTask;
        public event Action<byte[]> OnResponse;
        /// <summary>
        /// Sequence number written into each UDP header; starts at 1 and grows by one for every UDP
        /// packet sent through SendAsync.
        /// </summary>
        private int _sequence = 1;
        /// <summary>
        /// Always true here, so MoveAsync swaps Up and Down before encoding tilt.
        /// </summary>
        private bool isTiltInverted = true;


        /// <summary>
        /// A localPort of 0 lets the system pick the UDP source port; a positive value binds that
        /// port on all interfaces.
        /// </summary>
        public ViscaCameraIP(string ip = "127.0.0.1", int port = 52381, bool useTcp = false, int localPort = 0)
        {
            Ip = ip;
            _port = port;
            _useTcp = useTcp;
            _localPort = localPort ;
        }

        public async Task ConnectAsync()
        {
            _cts = new CancellationTokenSource();

            if (_useTcp)
            {
                _tcpClient = new TcpClient();
                await _tcpClient.ConnectAsync(Ip, _port);
                _tcpStream = _tcpClient.GetStream();
                _listenTask = Task.Run(() => ListenTcpAsync(_cts.Token), _cts.Token);
            }
            else
            {
                if (_localPort > 0)
                    _udpClient = new UdpClient(new System.Net.IPEndPoint(IPAddress.Any, _localPort));
                else
                    _udpClient = new UdpClient();

                // Connecting the UdpClient fixes the remote endpoint that the endpoint-less
                // SendAsync calls rely on.
                _udpClient.Connect(Ip, _port);
                _listenTask = Task.Run(() => ListenUdpAsync(_cts.Token), _cts.Token);
            }
        }

        // ======== INITIALIZATION ========
        public async Task InitializeAsync()
        {
            // Only valid after ConnectAsync in UDP mode; in TCP mode the UDP client is null and
            // this throws.
            if (_udpClient == null)
                throw new InvalidOperationException("UDP client not initialized.");

            // Standard CLEAR command for VISCA-IP
            byte[] clear = { 0x02, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x01 };
            // Sent straight through the UDP client, so unlike SendAsync it carries no added header
            // and does not advance _sequence.
            await _udpClient.SendAsync(clear, clear.Length);
        }

        // ======== CAMERA COMMANDS ========
        public Task PowerOnAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x00, 0x02, 0xFF });
        public Task PowerOffAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x00, 0x03, 0xFF });
        public Task ZoomInAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x07, 0x02, 0xFF });
        public Task ZoomOutAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x07, 0x03, 0xFF });

        // save presets
        public Task SavePresetAsync(byte presetId) => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x3F, 0x01, presetId, 0xFF });
        /// <summary>
        /// presetId is placed unchecked as the sixth payload byte.
        /// </summary>
        public Task RecallPresetAsync(byte presetId) => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x3F, 0x02, presetId, 0xFF });

        // focus
        public Task FocusFarAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x08, 0x02, 0xFF });
        public Task FocusNearAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x08, 0x03, 0xFF });
        public Task FocusStopAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x08, 0x00, 0xFF });
        public Task FocusAutoOnAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x38, 0x02, 0xFF });
        public Task FocusAutoOffAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x38, 0x03, 0xFF });

        public Task FocusOnePushAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x18, 0x01, 0xFF });
        /// <summary>
        /// Pan and tilt speeds go into the packet unchanged; only the tilt direction is altered,
        /// e.g. Up is swapped to Down and then encoded as 0x01 by TiltToViscaCode.
        /// </summary>
        public Task MoveAsync(PanDirection panDir, TiltDirection tiltDir,
                              byte panSpeed = 0x10, byte tiltSpeed = 0x10)
        {
            // Optional invert for tilt
            if (isTiltInverted)
            {
                if (tiltDir == TiltDirection.Up)
                    tiltDir = TiltDirection.Down;
                else if (tiltDir == TiltDirection.Down)
                    tiltDir = TiltDirection.Up;
            }

            byte panCode = PanToViscaCode(panDir);
            byte tiltCode = TiltToViscaCode(tiltDir);

            byte[] command = new byte[]
            {
                0x81, 0x01, 0x06, 0x01,     // command header
                panSpeed,                   // pan speed (0x01–0x18)
                tiltSpeed,                  // tilt speed (0x01–0x14)
                panCode,
                tiltCode,
                0xFF                        // terminator
            };

            return SendAsync(command);
        }

        /// <summary>
        /// With Stop on both axes neither direction is swapped and both codes become 0x03, so this
        /// sends the same nine bytes as HardStopAsync.
        /// </summary>
        public Task StopAsync() => MoveAsync(PanDirection.Stop, TiltDirection.Stop, 0x00, 0x00);

        // ======== COMMAND SENDER ========
        public async Task SendAsync(byte[] command)
        {
            // Null or empty commands, and calls made before ConnectAsync, return without sending
            // or throwing.
            if (command == null || command.Length == 0)
                return;

            if (_useTcp)
            {
                if (_tcpStream == null)
                    return;

                // TCP carries the bare command with no header or sequence number.
                await _tcpStream.WriteAsync(command, 0, command.Length);
                await _tcpStream.FlushAsync();
            }
            else
            {
                if (_udpClient == null)
                    return;

                // VISCA-IP header (8 bytes)
                ushort payloadLength = (ushort)command.Length;
                // Bytes 2-3 hold the payload length and bytes 4-7 the sequence number, both
                // big-endian; e.g. a 6-byte command with _sequence 1 gives 01 00 00 06 00 00 00 01
                // and a 14-byte packet.
                byte[] header = new byte[8];
                header[0] = 0x01; // Sender
                header[1] = 0x00; // Category
                header[2] = (byte)((payloadLength >> 8) & 0xFF);
                header[3] = (byte)(payloadLength & 0xFF);
                header[4] = (byte)((_sequence >> 24) & 0xFF);
                header[5] = (byte)((_sequence >> 16) & 0xFF);
                header[6] = (byte)((_sequence >> 8) & 0xFF);
                header[7] = (byte)(_sequence & 0xFF);
                // Incremented after the header is filled, so the first packet carries 1.
                _sequence++;

                // Combine header + command
                byte[] packet = new byte[header.Length + command.Length];
                Buffer.BlockCopy(header, 0, packet, 0, header.Length);
                Buffer.BlockCopy(command, 0, packet, header.Length, command.Length);

                // ✅ Simple UDP send (camera responds via ListenUdpAsync)
                await _udpClient.SendAsync(packet, packet.Length);
            }
    }

        // ======== RESPONSE LISTENER ========
        private async Task ListenUdpAsync(CancellationToken token)
        {
            try
            {
                // ReceiveAsync does not take the token, so cancellation is noticed only after the
                // next datagram arrives or after Dispose closes the client, which ends the loop
                // through the outer catches.
                while (!token.IsCancellationRequested)
                {
                    // Connection-reset and connection-refused errors are swallowed and listening
                    // continues; any other SocketException or an ObjectDisposedException ends the
                    // listener without a log entry.
                    try
                    {
                        var result = await _udpClient.ReceiveAsync();
                        OnResponse?.Invoke(result.Buffer);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        // the camera was unreachable for a moment: listen on
                    }
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        // ======== RESPONSE LISTENER ========
        private async Task ListenTcpAsync(CancellationToken token)
        {
            // Each read is delivered as its own copy, so one OnResponse call can hold part of a
            // message or several messages, since TCP keeps no message boundaries.
            byte[] buffer = new byte[1024];

            try
            {
                while (!token.IsCancellationRequested)
                {
                    int bytes = await _tcpStream.ReadAsync(buffer, 0, buffer.Length, token);
                    if (bytes == 0)
                        break; // the camera closed the connection
                    if (bytes > 0)
                    {
                        byte[] data = new byte[bytes];
                        Array.Copy(buffer, data, bytes);
                        OnResponse?.Invoke(data);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any failure other than cancellation stops the listener and is logged;
                // cancellation ends it quietly.
                await ServicesLogHelper.LogAsync($"VISCA TCP listener for {Ip} stopped: " + ex.Message);
            }
        }

        // Hard stop (equivalent to STOP command)
        public Task HardStopAsync()
        {
            // VISCA command: pan = 03 (stop), tilt = 03 (stop)
            byte[] command = new byte[]
            {
        0x81, 0x01, 0x06, 0x01, // Pan/Tilt Drive
        0x00, 0x00,             // Pan/Tilt speed (ignored when stopping)
        0x03, 0x03,             // Pan=Stop (0x03), Tilt=Stop (0x03)
        0xFF                    // Terminator
            };

            // Bypasses MoveAsync, so the tilt inversion never applies here.
            return SendAsync(command);
        }

        // Overloaded high-level move
        public async Task MoveAsync(CameraDirection direction, byte speed = 0x08)
        {
            // Both axes default to Stop, so a single-axis direction leaves the other axis still;
            // the same speed is used for pan and tilt.
            PanDirection pan = PanDirection.Stop;
            TiltDirection tilt = TiltDirection.Stop;

            switch (direction)
            {
                case CameraDirection.Up: tilt = TiltDirection.Up; break;
                case CameraDirection.Down: tilt = TiltDirection.Down; break;
                case CameraDirection.Left: pan = PanDirection.Left; break;
                case CameraDirection.Right: pan = PanDirection.Right; break;
                case CameraDirection.UpLeft: pan = PanDirection.Left; tilt = TiltDirection.Up; break;
                case CameraDirection.UpRight: pan = PanDirection.Right; tilt = TiltDirection.Up; break;
                case CameraDirection.DownLeft: pan = PanDirection.Left; tilt = TiltDirection.Down; break;
                case CameraDirection.DownRight: pan = PanDirection.Right; tilt = TiltDirection.Down; break;
                // Stop and any value not listed send HardStopAsync and skip MoveAsync.
                case CameraDirection.Stop:
                default:
                    await HardStopAsync();
                    return;
            }

            await MoveAsync(pan, tilt, speed, speed);
        }


        // Zoom handling
        public async Task ZoomAsync(ZoomDirection direction)
        {
            // Anything other than In or Out, including Stop, sends ZoomStopAsync.
            switch (direction)
            {
                case ZoomDirection.In:
                    await ZoomInAsync();
                    break;
                case ZoomDirection.Out:
                    await ZoomOutAsync();
                    break;
                default:
                    await ZoomStopAsync();
                    break;
            }
        }
        public Task ZoomStopAsync() => SendAsync(new byte[] { 0x81, 0x01, 0x04, 0x07, 0x00, 0xFF });

        public enum ZoomDirection { In, Out, Stop }



        // ======== HELPERS ========
        private static byte PanToViscaCode(PanDirection dir) => dir switch
        {
            PanDirection.Left => 0x01,
            PanDirection.Right => 0x02,
            _ => 0x03
        };

        /// <summary>
        /// Up maps to 0x02 and Down to 0x01, the reverse of the pan helper's Left 0x01 and Right
        /// 0x02; Stop and unlisted values give 0x03 on both axes.
        /// </summary>
        private static byte TiltToViscaCode(TiltDirection dir) => dir switch
        {
            TiltDirection.Up => 0x02,
            TiltDirection.Down => 0x01,
            _ => 0x03
        };

        /// <summary>
        /// Formats each byte as two upper-case hex digits separated by spaces, e.g. {0x0A, 0xFF}
        /// gives "0A FF"; null gives an empty string.
        /// </summary>
        public static string ToHex(byte[] data)
        {
            if (data == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (var b in data)
                sb.AppendFormat("{0:X2} ", b);
            return sb.ToString().Trim();
        }

        // ======== CLEANUP ========
        public void Dispose()
        {
            // Cancelling first lets the listener loops see the token, and closing the sockets then
            // ends any read still pending; exceptions during cleanup are discarded.
            try
            {
                _cts?.Cancel();
                _udpClient?.Close();
                _tcpStream?.Dispose();
                _tcpClient?.Close();
            }
            catch { }
        }
    }
}
