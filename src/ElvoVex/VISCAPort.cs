/*
 * Drives VISCA cameras over a 9600-baud 8N1 serial line, sending queued packets one at a time and
 * tracking each until the camera answers. AddToQueue files packets into three priority lists. A
 * BackgroundWorker runs QueueHandler once per run to send at most one packet, and ThreadUpdater
 * restarts it while any list holds packets. A sent packet waits in waitingForAck, moves to
 * waitingForCompletion when its ack names a socket, and leaves when the matching completion
 * arrives; inquiry replies remove it straight from waitingForAck. Received bytes are split into
 * 0xFF-terminated frames and dispatched by type, and listsLock serialises list changes between the
 * sender and the receiving thread.
 */
using CameraControlLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;

namespace ElvoVex
{
    public class VISCAPort : SerialPort
    {
        /// <summary>
        /// Set by Send after a successful write and cleared at the start of each QueueHandler run;
        /// DeQueue reads it to learn whether the packet went out.
        /// </summary>
        private bool packetSent = false;

        /// <summary>
        /// Set from the address-set reply; GetCameras returns this many cameras.
        /// </summary>
        private int cameraCount = 0;
        /// <summary>
        /// Milliseconds allowed to collect one frame before the reader treats the line as out of
        /// sync.
        /// </summary>
        private int timeout = 300;


        /// <summary>
        /// Served strictly in order: priority0 (Extreme) first, then priority1 (High), then
        /// priority2 (Low).
        /// </summary>
        private List<VISCAPacket> priority0Queue = new List<VISCAPacket>(60);
        private List<VISCAPacket> priority1Queue = new List<VISCAPacket>(60);
        private List<VISCAPacket> priority2Queue = new List<VISCAPacket>(60);

        private List<VISCAPacket> waitingForAck = new List<VISCAPacket>(15);
        private List<VISCAPacket> waitingForCompletion = new List<VISCAPacket>(60);
        private readonly object listsLock = new object(); // the queue worker and the receive thread share the lists

        private readonly BackgroundWorker queueThread = new BackgroundWorker();

        /// <summary>
        /// The handler is wired and the worker started before Open. With nothing queued, the first
        /// worker run sleeps 10 ms and is not restarted, so it sits idle until AddToQueue. The
        /// constructor then blocks for about a second while IF_Clear and AddressSet go out
        /// directly, bypassing the queues, so the address-set reply can set cameraCount before
        /// GetCameras is called.
        /// </summary>
        public VISCAPort(string portName) : base(portName, 9600, Parity.None, 8, StopBits.One)
        {
            //SERIAL PORT SETUP
            this.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);

            queueThread.WorkerSupportsCancellation = true;
            queueThread.DoWork += new DoWorkEventHandler(QueueHandler);
            queueThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ThreadUpdater);
            queueThread.WorkerReportsProgress = true;
            queueThread.RunWorkerAsync();


            this.Open();
            if (Type.GetType("Mono.Runtime") != null) //Mono never raises DataReceived
                new Thread(PollDataReceived) { IsBackground = true }.Start();

            this.Send(VISCAPacket.IF_Clear());
            Thread.Sleep(300);

            Send(VISCAPacket.AddressSet());

            Thread.Sleep(700);
        }
        /// <summary>
        /// Uses ASCII encoding, so characters outside ASCII become '?'.
        /// </summary>
        public static byte[] ToByteArray(string str)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int timeRef = 0;
            while (this.BytesToRead > 0)
            {
                List<byte> readBytes = new List<byte>();
                try
                {
                    timeRef = Environment.TickCount;
                    // Spins until a 0xFF arrives or the timeout passes. The outer loop guarantees
                    // at least one byte, so the last-element check always has one to read. Read
                    // errors are swallowed and the partial frame is still handled.
                    do
                    {
                        if (this.BytesToRead > 0)
                            readBytes.Add((byte)this.ReadByte());
                    }
                    while (readBytes[readBytes.Count - 1] != 0xFF && Environment.TickCount < (timeRef + timeout));
                    

                }
                catch
                {
                }

                // On timeout, the rest of the input buffer is dropped along with any frames still
                // in it.
                if (Environment.TickCount > timeRef + timeout) //out of sync, discard buffer
                {
                    this.DiscardInBuffer();
                    Send(VISCAPacket.IF_Clear()); //send I/F Clear

                    return;
                }

                VISCAPacket receivedPacket = new VISCAPacket(readBytes.ToArray());
                // Frames shorter than three bytes are ignored.
                if (receivedPacket.packetBytes.Length >= 3)
                {
                    // Reply headers carry the sender in their high nibble: 0x90 gives 9 - 8 =
                    // camera 1.
                    receivedPacket.CameraNumber = (byte)((receivedPacket.packetBytes[0] >> 4) - 8);

                    // Dispatches on the high nibble of byte 1; any other value, such as an error
                    // frame, is ignored.
                    switch (receivedPacket.packetBytes[1] >> 4)
                    {
                        case 4: //ACK
                            receivedPacket.PacketType = PacketType.Ack;
                            // For example, an ack byte of 0x41 gives socket 1.
                            receivedPacket.Socket = (byte)(receivedPacket.packetBytes[1] & 0x0F);

                            HandleAck(receivedPacket);

                            break;
                        case 5:
                            // 0x50 has a low nibble of zero and answers an inquiry; 0x51 and
                            // higher are completions for the socket in the low nibble.
                            if ((byte)(receivedPacket.packetBytes[1] & 0x0F) == 0) //response
                            {
                                receivedPacket.PacketType = PacketType.Response;
                                HandleResponse(receivedPacket);
                            }
                            else //completion
                            {
                                receivedPacket.Socket = (byte)(receivedPacket.packetBytes[1] & 0x0F);
                                receivedPacket.PacketType = PacketType.Completion;
                                HandleCompletion(receivedPacket);
                            }
                            break;
                        case 3: //Address Set - used to count cameras
                            // The reply's address byte is one past the last camera, so 88 30 03 FF
                            // gives 2 cameras.
                            cameraCount = receivedPacket.packetBytes[2] - 1;
                            break;
                    }
                }
            }

        }
        /// <summary>
        /// Calls the same reader every 10 ms while the port is open; exceptions are swallowed so
        /// the loop keeps running.
        /// </summary>
        private void PollDataReceived()
        {
            while (IsOpen)
            {
                try
                {
                    if (this.BytesToRead > 0)
                        SerialPort_DataReceived(this, null);
                }
                catch
                {
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Builds new ViscaCamera objects numbered 1 to cameraCount on every call, and returns none
        /// until an address-set reply has arrived.
        /// </summary>
        public List<ViscaCamera> GetCameras()
        {
            List<ViscaCamera> cams = new List<ViscaCamera>();
            for (int i = 0; i < cameraCount; i++)
            {
                cams.Add(new ViscaCamera(this, (byte)(i + 1)));
            }
            return cams;
        }
        /// <summary>
        /// Sleeps 10 ms when nothing went out, so restarts from ThreadUpdater do not spin while
        /// packets are only waiting for replies.
        /// </summary>
        private void QueueHandler(object sender, DoWorkEventArgs e)
        {
            packetSent = false;
            if (priority0Queue.Count > 0)
                DeQueue(priority0Queue);
            else if(priority1Queue.Count > 0)
                DeQueue(priority1Queue);
            else if (priority2Queue.Count > 0)
                DeQueue(priority2Queue);
            if (!packetSent)
                Thread.Sleep(10);
            QueueMaintenance();
        }

        /// <summary>
        /// Expiry runs before resending, so a packet past its TTL is dropped rather than requeued.
        /// </summary>
        private void QueueMaintenance()
        {
            lock (listsLock)
            {
                removeExpired(priority0Queue);
                removeExpired(priority1Queue);
                removeExpired(priority2Queue);
                removeExpired(waitingForAck);
                removeExpired(waitingForCompletion);
                // A requeued packet keeps its QueuedTimeStamp, so resends stop once the TTL runs
                // out; with the camera defaults (resend 500, TTL 600) at most one resend fits.
                // p.Queue calls AddToQueue, which locks listsLock again on this same thread.
                // Monitor locks are re-entrant, so that does not block.
                foreach (VISCAPacket p in waitingForAck.ToList<VISCAPacket>())
                {
                    if (p.ResendTimeout > 0 && Environment.TickCount > p.SentTimeStamp + p.ResendTimeout)
                    {
                        waitingForAck.Remove(p);
                        p.Queue();
                    }
                }

                foreach(VISCAPacket p in waitingForCompletion.ToList<VISCAPacket>())
                {
                    if (p.ResendTimeout > 0 && Environment.TickCount > p.SentTimeStamp + p.ResendTimeout)
                    {
                        waitingForCompletion.Remove(p);
                        // The old socket is cleared so that the later completion is matched
                        // against the socket from the new ack.
                        p.Socket = 0x00;
                        p.Queue();
                    }
                }
            }
        }
        /// <summary>
        /// Iterates over a copy so removal inside the loop is allowed; a TTL of zero or less never
        /// expires.
        /// </summary>
        private void removeExpired(List<VISCAPacket> queue)
        {
            foreach (VISCAPacket p in queue.ToList<VISCAPacket>())
            {
                if (p.TTL > 0 && Environment.TickCount > p.TTL + p.QueuedTimeStamp)
                {
                    queue.Remove(p);
                }
            }
        }
        /// <summary>
        /// Sends the first packet in queue order whose camera has nothing awaiting an ack and at
        /// most one command awaiting completion. Packets for busy cameras are skipped rather than
        /// blocking the ones behind them.
        /// </summary>
        private void DeQueue(List<VISCAPacket> queue)
        {
            lock (listsLock)
            {
                foreach(VISCAPacket p in queue.ToList<VISCAPacket>())
                {
                    if (!WaitingForAck(p.CameraNumber) && CommandsAwaitingCompletion(p.CameraNumber) <= 1)
                    {
                        Send(p);
                        if (!packetSent)
                            return; // not written: it stays queued
                        // The packet is moved only after a successful write, so a failed send
                        // leaves it queued for the next run.
                        waitingForAck.Add(p);
                        queue.Remove(p);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// True when any packet for this camera awaits its ack; DeQueue keeps at most one such
        /// packet per camera.
        /// </summary>
        private bool WaitingForAck(byte camNum)
        {
            foreach (VISCAPacket p in waitingForAck)
            {
                if (p.CameraNumber == camNum)
                {
                    VISCAPacket.ErrorLogManager("commande reçue");
                    return true;
                }
                    
            }
            return false;
        }
        private int CommandsAwaitingCompletion(byte camNum)
        {
            int count = 0;
            foreach (VISCAPacket p in waitingForCompletion)
            {
                if (p.CameraNumber == camNum)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Matches by camera only; since DeQueue allows one packet per camera awaiting an ack, the
        /// first match is that packet. Removing inside the loop works only because the method
        /// returns straight after.
        /// </summary>
        private void HandleAck(VISCAPacket ackPacket)
        {
            lock (listsLock)
            {
                foreach (VISCAPacket p in waitingForAck)
                {
                    if (p.CameraNumber == ackPacket.CameraNumber)
                    {
                        VISCAPacket.ErrorLogManager("Ack received after" + Convert.ToString(Environment.TickCount - p.SentTimeStamp));
                        p.Socket = ackPacket.Socket;
                        waitingForCompletion.Add(p);
                        waitingForAck.Remove(p);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Inquiry replies arrive without an ack, so the inquiry is found in waitingForAck by
        /// camera, removed, and decoded into the camera's properties while the lock is held.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        private void HandleResponse(VISCAPacket responsePacket)
        {
            try {
                lock (listsLock)
                {
                    foreach (VISCAPacket p in waitingForAck)
                    {
                        if (p.CameraNumber == responsePacket.CameraNumber)
                        {
                            VISCAPacket.ErrorLogManager("Response Recieved after" + Convert.ToString(Environment.TickCount - p.SentTimeStamp));
                            waitingForAck.Remove(p);
                            p.Camera.UpdatePropertiesFromDict(VISCAPacket.ResponseToDict(responsePacket, p));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) {
                VISCAPacket.ErrorLogManager("Response not handled: " + ex.Message);
            }
        }
        /// <summary>
        /// A completion must match both camera and socket, since up to two commands per camera can
        /// await completion. Removing one frees a slot for DeQueue.
        /// </summary>
        private void HandleCompletion(VISCAPacket completionPacket)
        {
            lock (listsLock)
            {
                foreach (VISCAPacket p in waitingForCompletion)
                {
                    if (p.CameraNumber == completionPacket.CameraNumber && p.Socket == completionPacket.Socket)
                    {
                        VISCAPacket.ErrorLogManager("Command complete received after" + Convert.ToString(Environment.TickCount - p.SentTimeStamp));
                        waitingForCompletion.Remove(p);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Stamps SentTimeStamp only after the write, for resend timing. Failures are logged and
        /// leave packetSent unchanged.
        /// </summary>
        private void Send(VISCAPacket packet)
        {
            try {
                if (!IsOpen)
                    Open();

                string stringmessage = "Packet sent:";
                // Bytes are appended in decimal with no separator, so 0x81 0x01 is logged as
                // "1291".
                for (int i = 0; i < packet.packetBytes.Length; i++)
                {
                    stringmessage += packet.packetBytes[i];
                }
                VISCAPacket.ErrorLogManager(stringmessage);

                Write(packet.packetBytes, 0, packet.packetBytes.Length);
                packet.SentTimeStamp = Environment.TickCount;
                packetSent = true;
            }
            catch (Exception ex)
            {
                VISCAPacket.ErrorLogManager("Packet not sent: " + ex.Message);
            }
        }
        /// <summary>
        /// This restart is what keeps the queue running, and it stops once every list is empty.
        /// </summary>
        private void ThreadUpdater(object sender, RunWorkerCompletedEventArgs e)
        {
            if (priority2Queue.Count > 0 || priority1Queue.Count > 0 || priority0Queue.Count > 0 || waitingForAck.Count > 0 || waitingForCompletion.Count > 0)
            {
                queueThread.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Stamps the packet on first queuing only and files it by priority, then starts the worker
        /// if it is idle. If the worker is busy, the next ThreadUpdater call sees the new packet
        /// and restarts it. Priorities other than the three listed are not queued.
        /// </summary>
        internal void AddToQueue(VISCAPacket packet)
        {
            if (queueThread.IsBusy)
            {
                queueThread.CancelAsync();
                Thread.Sleep(3);
            }
            if (packet.QueuedTimeStamp == 0)
                packet.QueuedTimeStamp = Environment.TickCount;
            lock (listsLock)
            {
                switch (packet.Priority)
                {
                    case PacketPriority.Extreme:
                        priority0Queue.Add(packet);
                        break;
                    case PacketPriority.High:
                        priority1Queue.Add(packet);
                        break;
                    case PacketPriority.Low:
                        priority2Queue.Add(packet);
                        break;
                }
            }
            if (!queueThread.IsBusy)
            {
                queueThread.RunWorkerAsync();
            }
               
        }
    }
}
