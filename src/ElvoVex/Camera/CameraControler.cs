using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Foundation.Collections;

namespace ElvoVex.Camera
{
    public class CameraControler
    {
        private VISCAPort port;
        private List<ViscaCamera> cameras = new List<ViscaCamera>();

        // opens nothing: the serial port is opened by OPEN_PORT
        public CameraControler()
        {
        }

        public string ExecuteAppServicesMessage(ValueSet message)
        {
            string cmd = message["CMD"] as string;
            try
            {
                string value = message["VALUE"] as string;
                if (cmd == "OPEN_PORT")
                    return OpenPort(value);

                if (cameras.Count == 0)
                    return "No VISCA camera";

                string result = "OK";
                foreach (ViscaCamera camera in cameras)
                {
                    switch (cmd)
                    {
                        case "MOVE":
                            result = camera.moveCamera(value);
                            break;

                        case "ZOOM":
                            camera.zoomCamera(value);
                            break;

                        case "FOCUS":
                            // as for the IP cameras: focus a little, then stop
                            if (value.Equals("near"))
                                camera.FocusNear();
                            else
                                camera.FocusFar();
                            Thread.Sleep(300);
                            camera.FocusStop();
                            break;

                        case "SAVE_PRESET":
                            camera.SetPreset(Convert.ToInt32(value));
                            break;

                        case "RECALL_PRESET":
                            camera.RecallPreset(Convert.ToInt32(value));
                            break;

                        default:
                            return "";
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                ServicesLogHelper.LogAsync("VISCA camera error " + ex.Message + " " + cmd);
                return "VISCA camera error " + ex.Message;
            }
        }

        private string OpenPort(string portName)
        {
            if (port != null)
                port.Close();
            cameras = new List<ViscaCamera>();

            port = new VISCAPort(portName);
            cameras = port.GetCameras();
            if (cameras.Count == 0)
                return "No VISCA camera on " + portName;
            return "OK " + cameras.Count;
        }
    }
}
