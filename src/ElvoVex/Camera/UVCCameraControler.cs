using CameraControlLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation.Collections;

namespace ElvoVex.Camera
{
    public class UVCCameraControler
    {
        private UVCCamera camera;

        public UVCCameraControler()
        {
            // fails here when the camera control library cannot list the devices
            CameraDevices.GetCameras();
        }

        public string Init(string cameraName, int pan, int tilt, int zoom, bool skipRangeCheck)
        {
            try
            {
                UVCCamera found = CameraDevices.GetCameras().FirstOrDefault(c => c.Name == cameraName);
                if (found == null)
                    return "camera " + cameraName + " not found";

                if (!skipRangeCheck)
                {
                    string error = CheckRange("PAN", found.Pan, pan) + CheckRange("TILT", found.Tilt, tilt) + CheckRange("ZOOM", found.Zoom, zoom);
                    if (error != "")
                        return error.Trim();
                }

                found.Pan.Value = Clamp(found.Pan, pan);
                found.Tilt.Value = Clamp(found.Tilt, tilt);
                found.Zoom.Value = Clamp(found.Zoom, zoom);
                camera = found;
                return "OK " + cameraName;
            }
            catch (Exception ex)
            {
                ServicesLogHelper.LogAsync("UVC camera init error " + ex.Message);
                return ex.Message;
            }
        }

        public string GetCameraPropertiesJson()
        {
            if (camera == null)
                return "";

            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "CAMERA_NAME", camera.Name },
                { "PAN", PropertyToDict(camera.Pan) },
                { "TILT", PropertyToDict(camera.Tilt) },
                { "ZOOM", PropertyToDict(camera.Zoom) },
            });
        }

        public string ExecuteAppServicesMessage(ValueSet message)
        {
            string cmd = message["CMD"] as string;
            try
            {
                if (camera == null)
                    return "No UVC camera";

                string value = message["VALUE"] as string;
                switch (cmd)
                {
                    case "MOVE":
                        if (value.Contains("up"))
                            StepProperty(camera.Tilt, 1);
                        else if (value.Contains("down"))
                            StepProperty(camera.Tilt, -1);
                        if (value.EndsWith("left"))
                            StepProperty(camera.Pan, -1);
                        else if (value.EndsWith("right"))
                            StepProperty(camera.Pan, 1);
                        return "OK";

                    case "ZOOM":
                        if (value.Equals("zoomin"))
                            StepProperty(camera.Zoom, 1);
                        else if (value.Equals("zoomout"))
                            StepProperty(camera.Zoom, -1);
                        return "OK";
                }
            }
            catch (Exception ex)
            {
                ServicesLogHelper.LogAsync("UVC camera error " + ex.Message + " " + cmd);
                return "UVC camera error " + ex.Message;
            }
            return "";
        }

        private static string CheckRange(string name, CameraProperty property, int value)
        {
            if (value < property.Min || value > property.Max)
                return name + " " + value + " out of range " + property.Min + ".." + property.Max + " ";
            return "";
        }

        private static int Clamp(CameraProperty property, int value)
        {
            return Math.Max(property.Min, Math.Min(property.Max, value));
        }

        private static void StepProperty(CameraProperty property, int direction)
        {
            property.Value = Clamp(property, property.Value + direction * property.Step);
        }

        private static Dictionary<string, int> PropertyToDict(CameraProperty property)
        {
            return new Dictionary<string, int>
            {
                { "VALUE", property.Value },
                { "MIN", property.Min },
                { "MAX", property.Max },
                { "STEP", property.Step },
            };
        }
    }
}
