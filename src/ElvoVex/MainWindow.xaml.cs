/*
 * Runs as a WPF desktop companion that opens an AppServiceConnection to the app service in its own
 * package and answers each incoming request by routing on its SERVICE and CMD keys. Requests go to
 * camera, switcher, upload, presentation, browser, streaming, avatar, general and local-AI
 * handlers. Connection_RequestReceived takes a deferral, ProcessRequestAsync asks DispatchMessage
 * for a string result, and the request's SERVICE, CMD, VALUE and CONTEXT are echoed back with
 * RESULT, both as the response and as a separate message on the same connection. The switcher,
 * camera and upload managers live in fields and are created lazily or by INIT commands, so later
 * commands depend on those earlier calls. When the service side closes the connection, the window
 * clears the local AI model and shuts the whole application down.
 */
using CameraControlLib;
using NAudio.Wave;
using Newtonsoft.Json;
using ElvoVex.Audio;
using ElvoVex.Camera;
using ElvoVex.Display;
using ElvoVex.Powerpoint;
using ElvoVex;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace ElvoVex
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        // Keep connection open for the lifetime of the widget
        private AppServiceConnection connection;
        /// <summary>
        /// Static and created when the type loads, so it is never null here; INIT_CAMERA adds
        /// cameras to it and every other CAMERA_IP command is forwarded to it.
        /// </summary>
        private static ViscaCameraIPManager viscaCameraIPManager = new ViscaCameraIPManager();

        //Specific classes
        private CameraControler cameraManager = new CameraControler(); 

        /// <summary>
        /// Stays null until an ATEM INIT command runs InitAtemService; CheckDisplayZone also calls
        /// it, inside a try that swallows the failure when it is null.
        /// </summary>
        private AtemManager atemManager;
        /// <summary>
        /// Built in the constructor and left null if that throws; INIT_UVC then reports
        /// UVCCameraManagerError instead of initialising.
        /// </summary>
        private UVCCameraControler UVCCameraManager;
        /// <summary>
        /// Set by the outcome of the last INIT_UVC, and decides whether CAMERA commands go to the
        /// UVC manager or to cameraManager.
        /// </summary>
        private bool hasUVCCamera;
        /// <summary>
        /// Set to true once initAsync completes without throwing.
        /// </summary>
        private bool hasAtemService;

        /// <summary>
        /// Created on the first PANOPTO message and reused, so the auth cookie set by one UPLOAD
        /// stays on the instance.
        /// </summary>
        private PanoptoManager panoptoManager;

        /// <summary>
        /// Created on the first KALTURA message and reused, so the upload state read by
        /// GET_UPLOAD_PROGRESS belongs to the last UPLOAD.
        /// </summary>
        private KalturaManager kalturaManager;

        /// <summary>
        /// Holds the process from the last StartAvatarApp; StopAvatarApp finds instances by process
        /// name rather than through this field.
        /// </summary>
        private Process avatarProcess;
        /// <summary>
        /// Keeps the exception message from constructing the UVC manager so it can be appended to
        /// later INIT_UVC replies.
        /// </summary>
        string UVCCameraManagerError = "";

        /// <summary>
        /// Both start-up calls are asynchronous and not awaited, so the constructor returns before
        /// the connection is open and before the avatar ZIP is extracted; only synchronous
        /// exceptions reach the empty catch.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                InitApplication();
                // The returned Task is discarded; PrepareAvatarAppAsync logs its own errors and
                // returns null on failure.
                PrepareAvatarAppAsync();
            }
            catch
            {
            }
            // Kept in a separate try so the UVC manager is still attempted when window set-up
            // fails, and its own failure is recorded rather than lost.
            try
            {
                UVCCameraManager = new UVCCameraControler();
            }
            catch (Exception ex)
            {
                UVCCameraManagerError = ex.Message;
            }


        }

        /// <summary>
        /// The async void wrapper lets the constructor start the connection; the bool result is
        /// ignored because failure is already shown by disabling the window.
        /// </summary>
        private async void InitApplication()
        {
            try
            {
                await InitializeAppServiceConnectionAsync();
            }
            catch
            {

            }


        }

        /// <summary>
        /// Copies a scene template folder from a fixed package-local path under the current user's
        /// profile into a SceneTemplates folder under Documents, showing progress and errors in
        /// InfoTextBlock.
        /// </summary>
        private void CopyOldAppData()
        {
            try
            {
                string oldPath = @"C:\Users\" + Environment.UserName + @"\AppData\Local\Packages\63c14fdf-fff2-4039-a166-33833df375d2_k7e5mdyt3wa0p\LocalState\UsersData\SceneTemplates";
                string newPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\SceneTemplates";

                try
                {
                    // Shows the source and target first so that any error text appended by
                    // CopyDirectory follows the paths it concerns.
                    InfoTextBlock.Text = oldPath + " to " + newPath;
                    CopyDirectory(oldPath, newPath);
                }
                catch (Exception e)
                {
                    //No previous version 
                }
            }
            catch (Exception ex)
            {
                InfoTextBlock.Text = ex.Message;
            }


        }

        /// <summary>
        /// Copies recursively, depth first; each call catches its own errors, so a failure stops
        /// the rest of that directory's files and subfolders but the parent call goes on with its
        /// remaining subfolders.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDir);

                // A missing source throws into this method's own catch, so the message is appended
                // to InfoTextBlock rather than thrown to the caller.
                if (!dir.Exists)
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: "
                        + sourceDir);

                // Create destination folder if it doesn't exist
                Directory.CreateDirectory(destDir);

                // Copy all files
                foreach (FileInfo file in dir.GetFiles())
                {
                    string targetPath = Path.Combine(destDir, file.Name);
                    // Overwrite is false, so a file that already exists at the target throws
                    // IOException; the catch below then skips the remaining entries of this
                    // directory.
                    file.CopyTo(targetPath, false);
                }

                // Copy all subdirectories recursively
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    string newDestinationDir = Path.Combine(destDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir);
                }
            }
            catch (Exception ex)
            {
                InfoTextBlock.Text += ex.Message;
            }

        }


        /// <summary>
        /// Opens the connection to the app service in the same package and returns whether it
        /// opened; any failure disables the window instead of throwing.
        /// </summary>
        private async Task<bool> InitializeAppServiceConnectionAsync()
        {
            try
            {
                // Create and open connection
                connection = new AppServiceConnection();
                // The service name must match the app service declared by the package, or
                // OpenAsync will not succeed.
                connection.AppServiceName = "VelmevexNextService";

                // Package Family must match the Store package
                connection.PackageFamilyName = Windows.ApplicationModel.Package.Current.Id.FamilyName;

                // Wire events on the connection instance
                connection.RequestReceived += Connection_RequestReceived;
                // Both handlers are attached before OpenAsync, so no request or close event can
                // arrive unhandled once the connection is up.
                connection.ServiceClosed += Connection_ServiceClosed;

                var status = await connection.OpenAsync();
                if (status != AppServiceConnectionStatus.Success)
                {

                    // Disabling the window blocks user input while no service is reachable.
                    IsEnabled = false;
                    return false;

                }

                return true;
            }
            catch
            {
                // Reading Package.Current throws when the process has no package identity, which
                // also lands here.
                IsEnabled = false;
                return false;
            }
        }

        /// <summary>
        /// The event is raised off the UI thread, so the clean-up and Shutdown are marshalled to
        /// the dispatcher; the model is cleared and a short pause taken before the process exits.
        /// </summary>
        private async void Connection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            // Back to UI thread – UI ops are safe here
            await Dispatcher.InvokeAsync(async () =>
            {
                await ServicesLocalAIHelper.ClearLocalAIModel();

                await Task.Delay(250);

                Application.Current.Shutdown();  // close this WPF app process
                // This log call runs after Shutdown has been requested.
                await ServicesLogHelper.Log("Services Application Closed");

            });
        }





        /// <summary>
        /// The deferral keeps the request valid across the awaits; completing it in finally
        /// releases it even when processing throws.
        /// </summary>
        private async void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var deferral = args.GetDeferral();
            try
            {
                await ProcessRequestAsync(args);
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync("Connection_RequestReceived error: " + ex?.ToString());
            }
            finally
            {
                deferral.Complete();
            }

        }





        /// <summary>
        /// Dispatches the request and sends the reply twice, as the direct response and as a new
        /// message on the connection; RESULT is an empty string when dispatching fails.
        /// </summary>
        private async Task ProcessRequestAsync(AppServiceRequestReceivedEventArgs args)
        {
            try
            {



                string message = await DispatchMessage(args.Request.Message);
                


                ValueSet response = new ValueSet();
                // The echoed fields are read with "as string", so a non-string value is sent back
                // as null.
                response.Add("SERVICE", args.Request.Message["SERVICE"] as string);
                response.Add("CMD", args.Request.Message["CMD"] as string);
                response.Add("RESULT", message);

                if (args.Request.Message.ContainsKey("VALUE"))
                    response["VALUE"] = args.Request.Message["VALUE"] as string;

                if (args.Request.Message.ContainsKey("CONTEXT"))
                    response["CONTEXT"] = args.Request.Message["CONTEXT"] as string;

                // Logs the command and CONTEXT so that replies can be matched to requests.
                await ServicesLogHelper.LogAsync(
                    $"Response sent: CMD={response["CMD"]}, CONTEXT={(response.ContainsKey("CONTEXT") ? response["CONTEXT"] : "none")}"
                );

                // Send back a response
                await args.Request.SendResponseAsync(response);

                // Callback for Node
                try
                {
                    // Kept in its own try so a failed second send is logged without affecting the
                    // response already sent.
                    await connection.SendMessageAsync(response);
                }
                catch (Exception ex)
                {
                    await ServicesLogHelper.LogAsync("SendMessageAsync error: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // If building or sending the response throws, nothing is returned to the caller
                // and only this log line remains.
                await ServicesLogHelper.LogAsync("ProcessRequestAsync" + ex.Message);
            }
        }

        /// <summary>
        /// Same echo as ProcessRequestAsync but with no logging and no try blocks, so an exception
        /// from either send reaches the caller.
        /// </summary>
        private async Task ProcessRequestAsyncOld(AppServiceRequestReceivedEventArgs args)
        {
            string message = await DispatchMessage(args.Request.Message);

            ValueSet response = new ValueSet();
            response.Add("SERVICE", args.Request.Message["SERVICE"] as string);
            response.Add("CMD", args.Request.Message["CMD"] as string);
            response.Add("RESULT", message);

            if (args.Request.Message.ContainsKey("VALUE"))
                response["VALUE"] = args.Request.Message["VALUE"] as string;

            if (args.Request.Message.ContainsKey("CONTEXT"))
                response["CONTEXT"] = args.Request.Message["CONTEXT"] as string;

            // Send back a response
            await args.Request.SendResponseAsync(response);

            // Callback for Node
            await connection.SendMessageAsync(response);
        }

        /// <summary>
        /// Routes a request on SERVICE, then CMD; returns "" for unknown services or commands, for
        /// commands with no result, and for any exception (which is logged), while some handlers
        /// return ex.Message instead.
        /// </summary>
        private async Task<string> DispatchMessage(ValueSet message)
        {
            try
            {
                string service = message["SERVICE"] as string;
                string cmd = message["CMD"] as string;

                switch (service)
                {
                    case "AUDIO": // DIRECTLY MANAGED BY NODE
                        switch (cmd)
                        {
                            case "SET_AUDIO_OUTPUT": // OBSOLETE - LEFT FOR TEST ONLY

                                    // An empty VALUE falls through to break and returns ""; a
                                    // missing or null VALUE throws and the outer catch returns "".
                                    string value = message["VALUE"] as string;
                                    if (!value.Equals(""))
                                        return ServicesAudioHelper.SetDefaultAudioPlaybackDevice(value);


                                    break;
                            case "FIX_AUDIO_OUTPUT": // OBSELETE - TAKEN IN CARE BY USER

                                    return await ServicesAudioHelper.FixAudioOutputIssue();
                  


                        }
                        break;

                    case "ATEM":
                        // Once a manager exists, non-INIT commands are forwarded even while
                        // disconnected, and INIT is forwarded only while connected; for example
                        // CUT with no manager takes the else branch, is not INIT, and returns "".
                        if (atemManager != null && (atemManager.isConnected() || cmd != "INIT"))
                            return atemManager.ExecuteAppServicesMessage(message);
                        else
                        {
                            if (cmd.Equals("INIT"))
                            {
                                // Replaces any existing manager, including one that exists but is
                                // no longer connected.
                                await InitAtemService();
                                if (atemManager != null && atemManager.isConnected())
                                {
                                    // Runs the display check on the thread pool after 500 ms so
                                    // the INIT reply with the switcher name returns immediately;
                                    // its errors are only logged.
                                    _ = Task.Run(async () =>
                                    {
                                        try
                                        {
                                            await Task.Delay(500);
                                            await CheckDisplay(); // exécuté en arrière-plan sans bloquer
                                        }
                                        catch (Exception ex)
                                        {
                                            await ServicesLogHelper.LogAsync("Erreur CheckDisplay asynchrone: " + ex.Message);
                                        }
                                    });
                                    return atemManager.getSwitcherName();
                                }
                                else
                                    return "";
                            }

                        }
                        break;

                    case "CAMERA":
                        // INIT_UVC must come first: it decides, through hasUVCCamera, which
                        // manager gets all later CAMERA commands.
                        if (cmd.Equals("INIT_UVC"))
                        {

                            try
                            {
                                if (UVCCameraManager == null)
                                {
                                    return "UVC Camera Manager failed to init " + UVCCameraManagerError;
                                }

                                // Convert.ToInt32 turns a null string into 0 but throws
                                // FormatException on non-numeric text, which the catch returns as
                                // an error message.
                                int panValue = Convert.ToInt32(message["PAN"] as string);
                                int tiltValue = Convert.ToInt32(message["TILT"] as string);
                                int zoomValue = Convert.ToInt32(message["ZOOM"] as string);

                                string cameraName = message["CAMERA_NAME"] as string;
                                string appName = message["APP_NAME"] as string;

                                string result = UVCCameraManager.Init(cameraName, panValue, tiltValue, zoomValue, appName.Equals("STOODEO"));// if Stodeo no validation of max/min because java file have default value
                                // A result beginning with "OK" is the success marker; success
                                // replies with the camera properties JSON, failure with "UVC
                                // Camera Init " and the result.
                                if (result.StartsWith("OK"))
                                    hasUVCCamera = true;
                                else
                                    hasUVCCamera = false;

                                if (hasUVCCamera)
                                    return UVCCameraManager.GetCameraPropertiesJson();
                                else
                                    return "UVC Camera Init " + result;
                            }
                            catch (Exception err)
                            {
                                await ServicesLogHelper.Log("UVC Camera Manager error " + err.Message+" " + UVCCameraManagerError);
                                return "UVC Camera Manager error " + err.Message + " " + UVCCameraManagerError;
                            }

                        }

                        // A failed INIT_UVC resets hasUVCCamera to false, so later commands go
                        // back to cameraManager.
                        if (hasUVCCamera)

                            return UVCCameraManager.ExecuteAppServicesMessage(message);
                        else

                            return cameraManager.ExecuteAppServicesMessage(message);

                    case "CAMERA_IP":
                        if (cmd == "INIT_CAMERA")
                        {
                            string id = message["CAMERA_ID"] as string;
                            string ip = message["CAMERA_IP"] as string;
                            string myPort = message["CAMERA_PORT"] as string;
                            // Default port used when CAMERA_PORT is empty, whitespace or not an
                            // integer; for example "abc" keeps 52381 while "1259" gives 1259, and
                            // the log below shows the raw text, not the chosen port.
                            int port = 52381;
                            if (!string.IsNullOrWhiteSpace(myPort) && int.TryParse(myPort, out int parsedPort))
                                port = parsedPort;

                            await ServicesLogHelper.LogAsync("Adding camera "+ id + " ip "+ip + " port " + myPort);

                            return await viscaCameraIPManager.AddCameraAsync(id, ip, port);
                        }
                        else
                        if (viscaCameraIPManager != null)
                        {

                             return await viscaCameraIPManager.ExecuteAppServicesMessage(message);

                        }




                        break;


                    case "BROWSER":

                        // The browser handler returns nothing, so BROWSER commands always reply
                        // with "".
                        ExecuteBrowserMessage(message);
                        break;

                    case "PANOPTO":
                        return ExecutePanoptoMessage(message);

                    case "KALTURA":
                        return ExecuteKalturaMessage(message);

                    case "POWERPOINT":
                        return ExecutePowerpointMessage(message);


                    case "FFMPEG":
                        return ExecuteFfmpegMessage(message);

                    case "AVATAR":
                        return ExecuteAvatarMessage(message);



                    case "GENERAL":

                        // SHUTDOWN is started on the thread pool so that "OK" is returned and sent
                        // during HandleShutdownAsync's 500 ms delay, before the application exits.
                        if (message["CMD"].ToString() == "SHUTDOWN")
                        {
                            _ = Task.Run(async () =>
                            {
                                await HandleShutdownAsync();
                            });
                            return "OK";
                        }


                        // The result's text is upper-cased, so for a bool, true is sent as "TRUE".
                        if (message["CMD"].Equals("IS_ADMINISTRATOR"))
                            return ServicesGeneralHelper.IsAdminStatus().ToString().ToUpper();

                        if (message["CMD"].Equals("HAS_SMART_INK"))
                            return ServicesGeneralHelper.AreSmartProcessesRunning().ToString().ToUpper();

                        if (message["CMD"].Equals("CLOSE_SMART_INK"))
                            return ServicesGeneralHelper.KillSmartProcesses().ToString().ToUpper();
                        break;

                    case "LOCAL_AI":
                        return await ExecuteLocalIAMessage(message);


                }
                // Reached by services whose cases break instead of returning, such as AUDIO with
                // an empty VALUE or an ATEM command with no manager.
                return "";

            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync("DispatchMessage error " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Pushes an unsolicited SERVICE/CMD/VALUE message to the service side; it does nothing
        /// when there is no connection, swallows every failure, and ignores the reply, so display
        /// checks keep going.
        /// </summary>
        private async Task SendMessageToUWP(string service, string cmd, string content)
        {
            try
            {
                if (connection != null)
                {
                    var res = new ValueSet();
                    res.Add("SERVICE", service);
                    res.Add("CMD", cmd);
                    res.Add("VALUE", content);

                    try
                    {
                        await connection.SendMessageAsync(res);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a new AtemManager on each call and connects it to the address from application
        /// settings; the field is assigned before initAsync, so after a failure it still holds the
        /// unconnected instance.
        /// </summary>
        private async Task InitAtemService()
        {
            try
            {
                atemManager = new AtemManager();
                await atemManager.initAsync(Properties.Settings.Default.SwitcherAddress, false, false);
                hasAtemService = true;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the manager's result, "" for unknown commands, or the exception message, so a
        /// failure reaches the caller as RESULT text rather than an empty string.
        /// </summary>
        private string ExecutePanoptoMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;
                if (panoptoManager == null)
                    panoptoManager = new PanoptoManager("");
                switch (cmd)
                {

                    case "LOGIN":
                        string login = message["LOGIN"] as string;
                        string password = message["PASSWORD"] as string;
                        return panoptoManager.logOn(login, password);

                    case "UPLOAD":
                        // Get the widget).Panopto cookies.
                        string cookie = message["COOKIE"] as string;

                        // This is the local file that you want to upload.
                        string fileName = message["FILENAME"] as string;

                        // This is the name of the video in the Panopto site
                        string panoptoName = message["NAME"] as string;

                        // This is the name of the folder ()target directory of your upload.
                        string panoptoFolder = message["FOLDER"] as string;

                        // This is the ()Panopto server name that you use in your course/folder. If you do not know this, contact your Panopto administrator.
                        string server = message["SERVER"] as string;

                        string session = message["SESSION"] as string;

                        // The cookie from the message is set on every UPLOAD before the upload
                        // starts, overwriting any earlier one.
                        panoptoManager.setAuthCookie(cookie);

                        return panoptoManager.uploadFile(server, fileName, panoptoName, panoptoFolder, session);
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// LOGIN passes the five connection fields through; UPLOAD has its own try, but both paths
        /// return an exception message as the result.
        /// </summary>
        private string ExecuteKalturaMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;
                if (kalturaManager == null)
                    kalturaManager = new KalturaManager("");
                switch (cmd)
                {

                    case "LOGIN":
                        string login = message["LOGIN"] as string;
                        string password = message["PASSWORD"] as string;
                        string server = message["SERVER"] as string;
                        string partnerId = message["PARTNER_ID"] as string;
                        string adminSecret = message["ADMIN_SECRET"] as string;
                        return kalturaManager.logOn(server, login, password, partnerId, adminSecret);

                    case "UPLOAD":

                        try
                        {


                            string fileName = message["FILENAME"] as string;
                            string kalturaName = message["NAME"] as string;

                            return kalturaManager.uploadFile(fileName, kalturaName);
                        }
                        catch (Exception ex)
                        {
                            return ex.Message;
                        }

                    // Progress has only three forms: "error:" plus the manager's message when that
                    // message is not empty, otherwise "100" once completed, otherwise "0"; no
                    // error and an unfinished upload give "0".
                    case "GET_UPLOAD_PROGRESS":
                        if (!kalturaManager.GetErrorMessage().Equals(""))
                            return "error:" + kalturaManager.GetErrorMessage();
                        else
                            if (kalturaManager.isUploadCompleted())
                            return "100";
                        else
                            return "0";
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Drives the static PowerpointManager; opening a presentation and each slide move also
        /// call CheckDisplayZone, so the switcher key follows the zone on the current slide.
        /// </summary>
        private string ExecutePowerpointMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;

                switch (cmd)
                {

                    case "OPEN_PRESENTATION":
                        PowerpointManager.OpenPresentation(message["VALUE"] as string);
                        
                        CheckDisplayZone();
                        // "HAS_FOOTNOTES" tells the caller it can request the prompter text with
                        // GET_PROMPTER_TEXT.
                        if (PowerpointManager.hasPowerpointPrompterText())
                            return "HAS_FOOTNOTES";
                        else
                            return "";
                    case "GET_PROMPTER_TEXT":

                        return PowerpointManager.getPrompterText();
                        
                    case "CLOSE_PRESENTATION":
                        PowerpointManager.ClosePresentation();
                        // Close, start and stop break to the final return and reply with "".
                        break;

                    case "START_SLIDE_SHOW":
                        PowerpointManager.StartSlideShow();
                        break;

                    case "STOP_SLIDE_SHOW":
                        PowerpointManager.StopSlideShow();
                        break;

                    case "NEXT_SLIDE":
                        PowerpointManager.NextSlide();
                        CheckDisplayZone();
                        break;

                    case "PREVIOUS_SLIDE":
                        PowerpointManager.PreviousSlide();
                        CheckDisplayZone();
                        break;

                    case "GO_TO_SLIDE":
                        // A null VALUE becomes slide 0 through Convert.ToInt32; non-numeric text
                        // throws, and the catch returns its message.
                        PowerpointManager.GoToSlide(Convert.ToInt32(message["VALUE"] as string));
                        CheckDisplayZone();
                        break;
                    default:
                        return "";
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets the switcher overlay pattern and key position and size from the current slide's
        /// display zone, only when a zone exists and its width is positive; any exception,
        /// including a call on a null atemManager before an ATEM INIT, is swallowed so slide
        /// commands still succeed.
        /// </summary>
        private void CheckDisplayZone()
        {
            try
            {
                if (PowerpointManager.HasDisplayZone())
                {
                    DisplayZone displayZone = PowerpointManager.GetCurrentDisplayZone();
                    if (displayZone.Width > 0)
                    {
                        atemManager.setOverlayPattern(displayZone.Shape);
                        atemManager.setSwitcherKeyFlyPositionAndSize(displayZone.Left, displayZone.Top, displayZone.Width, displayZone.Height);
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Acts on the window only and returns nothing; unknown commands are ignored and any
        /// exception is swallowed.
        /// </summary>
        private void ExecuteBrowserMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;

                switch (cmd)
                {
                    case "NAVIGATE":

                        string value = message["VALUE"] as string;
                        // Navigation comes before ShowBrowser, so an invalid URL throws here and
                        // the window stays as it was.
                        SetBrowserUrl(value);
                        ShowBrowser();
                        break;

                    case "HIDE":
                        HideBrowser();
                        break;
                    case "SHOW":
                        ShowBrowser();
                        break;
                    case "MINIMIZE":
                        WindowState = WindowState.Minimized;
                        break;
                    case "MAXIMIZE":
                        WindowState = WindowState.Maximized;
                        break;
                }
            }
            catch
            {
            }
        }

        private void SetBrowserUrl(string url)
        {
            // The Uri(string) constructor throws UriFormatException for a relative or malformed
            // address, so VALUE must be an absolute URL.
            Browser.Navigate(new Uri(url));
        }

        private void ShowBrowser()
        {
            // Changes the whole window's visibility, not only the Browser control.
            Visibility = Visibility.Visible;
        }

        private void HideBrowser()
        {
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// START_LIVE_STREAMING returns FfmpegHelper.StartLive's text; STOP_LIVE_STREAMING returns
        /// "STOPPED" once StopLive returns; any exception returns "".
        /// </summary>
        private string ExecuteFfmpegMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;
                switch (cmd)
                {
                    case "START_LIVE_STREAMING":

                        string url = message["VALUE"] as string;
                        string audioSource = message["AUDIO_SOURCE"] as string;
                        string videoSource = message["VIDEO_SOURCE"] as string;

                        return FfmpegHelper.StartLive(url, audioSource, videoSource);

                    case "STOP_LIVE_STREAMING":
                        FfmpegHelper.StopLive();
                        return "STOPPED";

                    default:
                        return "";
                }

            }
            catch
            {
                return "";
            }
        }

        private string ExecuteAvatarMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;
                switch (cmd)
                {
                    case "START_AVATAR":
                        string avatarFolder = message["AVATAR_FOLDER"] as string;
                        // Running instances are stopped first, so at most one set of avatar
                        // processes started through this path runs at a time.
                        StopAvatarApp();
                        StartAvatarApp(avatarFolder);
                        return "STARTED";


                    case "STOP_AVATAR":
                    // Both stop commands do the same thing here.
                    case "STOP_AVATAR_AND_LEAVE":

                        StopAvatarApp();
                        return "STOPPED";


                    default:
                        return "";
                }

            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Extracts the avatar ZIP from the install folder into the app's local data folder once
        /// and returns the expected VelmevexAvatar path, or null when the ZIP is missing or any
        /// step throws.
        /// </summary>
        public async Task<string> PrepareAvatarAppAsync()
        {
            try
            {
                // Names of ZIP file and extracted folder
                string zipFileName = "VelmevexAvatar.zip";
                string zipFolderName = "VelmevexAvatarApp";
                string extractedFolderName = "VelmevexAvatar";

                // ZIP path ( install folder)
                string sourceZip = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, zipFolderName, zipFileName);

                // ApplicationData.Current needs package identity; without it this throws and the
                // catch returns null.
                string localFolder = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
                string destinationPath = System.IO.Path.Combine(localFolder, extractedFolderName);
                if (!System.IO.File.Exists(sourceZip))
                {
                    await ServicesLogHelper.LogAsync($"ERROR : ZIP file not found at: {sourceZip}");
                    return null;
                }
                // Extraction is skipped whenever the folder exists, so a newer ZIP is not
                // extracted over an older copy.
                if (!System.IO.Directory.Exists(destinationPath))
                {
                    await ServicesLogHelper.LogAsync($"Extracting {zipFileName} to {destinationPath}...");

                    // Run extraction in a background thread
                    await Task.Run(() =>
                    {
                        // delete if exists
                        if (Directory.Exists(destinationPath))
                            Directory.Delete(destinationPath, true);

                        // The ZIP is extracted into the local folder itself, so it is the
                        // archive's own top-level VelmevexAvatar folder that creates
                        // destinationPath; this overload throws if a file it would write already
                        // exists.
                        ZipFile.ExtractToDirectory(sourceZip, localFolder);
                    });

                    await ServicesLogHelper.LogAsync("Extraction completed.");
                }
                else
                {
                    await ServicesLogHelper.LogAsync("Avatar folder already exists, skipping extraction.");
                }

                return destinationPath;
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"Error extracting ZIP : {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The executable name is appended to path with no separator, so the folder value must end
        /// with a backslash.
        /// </summary>
        private void StartAvatarApp(string path)
        {
            avatarProcess = System.Diagnostics.Process.Start(path + "velmevexavatar.exe");
        }

        /// <summary>
        /// Kills every process named velmevexavatar, whoever started it, waiting for each to exit
        /// before disposing it; an exception from Kill reaches ExecuteAvatarMessage, whose catch
        /// returns "".
        /// </summary>
        private void StopAvatarApp()
        {

            {
                // GetProcessesByName takes the name without the .exe extension.
                var processes = Process.GetProcessesByName("velmevexavatar");

                foreach (var process in processes)
                {
                    process.Kill();
                    process.WaitForExit();
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles local AI requests; DETECT_LOCAL_AI returns bool.ToString(), so "True" or "False"
        /// and not the upper-case form used by GENERAL.
        /// </summary>
        private async Task<string> ExecuteLocalIAMessage(ValueSet message)
        {
            try
            {
                string cmd = message["CMD"] as string;
                switch (cmd)
                {
                    case "DETECT_LOCAL_AI":

                        var isRunning = await ServicesLocalAIHelper.IsLocalAIRunningAsync();

                        return isRunning.ToString();

                    case "GET_LOCAL_AI_MODELS":

                        var models = await ServicesLocalAIHelper.GetInstalledModelsAsync();

                        // Model names are joined with ";", so models a and b give "a;b"; a null
                        // list gives "".
                        if (models != null)
                            return string.Join(";", models.Select(m => m.Name));
                        else
                            return "";

                    case "ASK_LOCAL_AI":

                        string value = message["LOCAL_AI_PROMPT"] as string;
                        string context = message["CONTEXT"] as string;
                        string localAIModel = message["LOCAL_AI_MODEL"] as string;

                        return await ServicesLocalAIHelper.AskLocalAI(value, context, localAIModel);

                    case "TRANSCRIBE_AUDIO_TO_TEXT":

                        string audioFilePath = message["AUDIO_FILE_PATH"] as string;
                        string language = message["LANGUAGE"] as string;
                        // Transcription always passes "small" as the third argument; only the file
                        // path and language come from the message.
                        return await ServicesLocalAIHelper.TranscribeAsync(audioFilePath, language, "small");

                    default:
                        return "";
                }

            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync("RestartApplication error : " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Polls every 2 seconds for up to 10 minutes (about 300 polls) until a primary display is
        /// seen; returns true if at least one poll found the switcher display alone.
        /// </summary>
        public static async Task<bool> WaitForPrimaryScreenAsync()
        {
            bool primaryNotDetectedAtStart = false;
            var timeout = DateTime.Now.AddMinutes(10);

            while (DateTime.Now < timeout)
            {
                if (await DisplayHelper.IsOnlyAtemConnected())
                {
                    // Logs "Atem detected alone" once, on the first such poll; for example, two
                    // lone polls followed by a primary display give one log line and true, while a
                    // primary display on the first poll returns false at once.
                    if (!primaryNotDetectedAtStart)
                        await ServicesLogHelper.Log("Atem detected alone");

                    primaryNotDetectedAtStart = true; // premier passage
                }
                else
                {
                    await ServicesLogHelper.Log("Primary display detected");
                    break; // l'écran principal est prêt
                }

                await Task.Delay(2000); // petit délai pour ne pas boucler trop vite
            }

            return primaryNotDetectedAtStart; // true si Atem était seul au début
        }

        /// <summary>
        /// Runs the display fixes in a set order: wait for a primary screen, force the secondary
        /// and primary layout or reposition the displays, switch Windows to extended mode if
        /// needed, force 1080p, then tell the service side whether a refresh is needed.
        /// </summary>
        private async Task CheckDisplay()
        {
            try
            {
                // This wait can last up to 10 minutes; CheckDisplay is started on the thread pool,
                // so it does not hold up the ATEM INIT reply.
                bool displayRefreshRequired = await WaitForPrimaryScreenAsync();
                bool applicationExitRequired = false;

                await ServicesLogHelper.Log("Display Refresh Required " + displayRefreshRequired.ToString());
                // 3️⃣ Forcer BMD secondaire si besoin
                if (await DisplayHelper.ForceBmdSecondaryAndOtherPrimaryAsync())
                {
                    // The second call is made only when the first reports a change, with a 1
                    // second pause on each side.
                    await Task.Delay(1000);
                    await DisplayHelper.ForceBmdSecondaryAndOtherPrimaryAsync(); // DEUX FOIS
                    await Task.Delay(1000);
                }
                // 3️⃣ Repositionner BMD + TouchScreen si nécessaire
                else if (await DisplayHelper.RepositionBmdAndTouchIfNeededAsync())
                {
                    // Repositioning is tried only when the forced layout made no change.
                    await Task.Delay(2000);
                }

                // 4️⃣ Basculer ne mode extended sur windows si besoin (uniquement si la connexion était lente)
                if (await DisplayHelper.NeedsDisplayCorrection())
                {
                    await DisplayHelper.SwitchToExtendedMode();
                    // Each correction is reported to the service side as a DISPLAY_STATUS message
                    // so the UI can react.
                    await SendMessageToUWP("DISPLAY", "DISPLAY_STATUS", "SWITCHED_TO_EXTENDED_MODE");
                    await Task.Delay(1000);
                }

                // 5️⃣ Passer les écrans sur 1080p si besoin
                if (DisplayHelper.Force1080pOnAllDisplays())
                {
                    // Force1080pOnAllDisplays is synchronous and returns whether it changed any
                    // display.
                    await SendMessageToUWP("DISPLAY", "DISPLAY_STATUS", "DISPLAY_4K_TO_FULL_HD");
                    await Task.Delay(1000);
                }

                // 6️⃣ Notification UI
                if (displayRefreshRequired)
                {
                    // Sent only when the switcher display was at some point seen alone during the
                    // wait.
                    await SendMessageToUWP("DISPLAY", "DISPLAY_STATUS", "DISPLAY_REFRESH_REQUIRED");
                    await ServicesLogHelper.Log("Message sent DISPLAY_REFRESH_REQUIRED");

                }

                if (applicationExitRequired)
                {
                    await SendMessageToUWP("DISPLAY", "DISPLAY_STATUS", "CHANGED_PRIMARY_SCREEN");
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to the service side as a DISPLAY_STATUS that starts with
                // "ERROR ".
                await SendMessageToUWP("DISPLAY", "DISPLAY_STATUS", "ERROR " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role; the
        /// using block disposes the identity afterwards.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        /// <summary>
        /// Called from the thread pool by SHUTDOWN; the 500 ms delay gives the "OK" reply time to
        /// be sent, Shutdown is then run on the UI dispatcher, and Environment.Exit is used when
        /// there is no Application.
        /// </summary>
        private async Task HandleShutdownAsync()
        {
            try
            {
                // Give time for log or cleanup
                await Task.Delay(500);

                // Gracefully shut down the WPF app
                if (Application.Current != null)
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        Application.Current.Shutdown();
                    });

                else
                    Environment.Exit(0);
            }
            catch (Exception ex)
            {
            }
        }

    }
}
