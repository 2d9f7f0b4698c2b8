// Stand-in for the USB (UVC) camera control library and the cameras plugged into the machine:
// each camera is held in memory with ranged pan, tilt and zoom controls that keep what they are set to.
using System;
using System.Collections.Generic;

namespace CameraControlLib
{
    /// <summary>One camera control (pan, tilt or zoom): its range, step and current value.</summary>
    public class CameraProperty
    {
        private int value;

        public CameraProperty(int min, int max, int step, int value)
        {
            Min = min;
            Max = max;
            Step = step;
            Value = value;
        }

        public int Min { get; }

        public int Max { get; }

        public int Step { get; }

        /// <summary>The device refuses a value outside its range and keeps the one it had.</summary>
        public int Value
        {
            get { return value; }
            set
            {
                if (value < Min || value > Max)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "outside " + Min + ".." + Max);
                this.value = value;
            }
        }
    }

    /// <summary>A USB camera with its controls.</summary>
    public class UVCCamera
    {
        public UVCCamera(string name, CameraProperty pan, CameraProperty tilt, CameraProperty zoom)
        {
            Name = name;
            Pan = pan;
            Tilt = tilt;
            Zoom = zoom;
        }

        public string Name { get; }

        public CameraProperty Pan { get; }

        public CameraProperty Tilt { get; }

        public CameraProperty Zoom { get; }
    }

    /// <summary>The cameras connected to this machine.</summary>
    public static class CameraDevices
    {
        private static readonly List<UVCCamera> connected = new List<UVCCamera>();

        public static void Connect(UVCCamera camera)
        {
            lock (connected)
                connected.Add(camera);
        }

        public static void Disconnect(UVCCamera camera)
        {
            lock (connected)
                connected.Remove(camera);
        }

        public static List<UVCCamera> GetCameras()
        {
            lock (connected)
                return new List<UVCCamera>(connected);
        }
    }
}
