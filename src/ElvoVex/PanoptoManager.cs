/*
 * Uploads a recorded video file to a lecture video platform. A caller logs on (or supplies a
 * cookie) and then calls uploadFile, which picks the server and target folder and runs four steps
 * in order: create or reuse a session, create an upload record, send the file to cloud storage as
 * a multipart upload, then update the upload record to finish it. The auth cookie and the
 * completion flag live on the instance. The folder and file path are static, so all instances
 * share them.
 */
namespace ElvoVex
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Amazon.S3;
    using Amazon.S3.Model;

    class PanoptoManager
    {
        /// <summary>
        /// Set by logOn or setAuthCookie and passed to every REST call, so one of them must run
        /// before uploadFile.
        /// </summary>
        string adminAuthCookie = "";
        string username = "";
        string userpassword = "";
        bool isuploadcompleted = false;
        int uploadingpercent = 0;
        /// <summary>
        /// Overwritten with the title on every upload; it names newly created sessions and is
        /// passed to CreateUpload.
        /// </summary>
        string sessionName = "velmevex20200221";
        public PanoptoManager(string _configfile)
        {
        
        }

        /// <summary>
        /// Stores the credentials and keeps the cookie returned by PanoptoCommon.LogonAndGetCookie,
        /// which every later request reuses.
        /// </summary>
        public string logOn(string _username, string _userpassword)
        {
            username = _username;
            userpassword = _userpassword;

            adminAuthCookie = PanoptoCommon.LogonAndGetCookie(username, userpassword);

            return adminAuthCookie;
        }

        public void setUploadCompleted(bool _value)
        {
            isuploadcompleted = _value;
        }

        public void setAuthCookie(string _cookie)
        {
            adminAuthCookie = _cookie;
        }

        /// <summary>
        /// Returns a status string instead of throwing: "Empty file path" when no file is given,
        /// otherwise the result of runUpload. An empty _folderId keeps whatever
        /// folder an earlier call set, because folderID is static.
        /// </summary>
        public string uploadFile(string _server, string _filePath = "", string _title = "video file", string _folderId = "", string _sessionID="")
        {
            PanoptoCommon.SetServer(_server);
            if (_folderId != "")
            {
                folderID = _folderId;
            }
            if (!_filePath.Equals(""))
            {
                filePath = _filePath;
                return runUpload(filePath, _title, _sessionID);
            }
            return "Empty file path";
        }


        /// <summary>
        /// Runs every step on the caller's thread and returns only after all of them finish. debug
        /// holds the last step started. On success the result is "Finishing Upload...". On failure
        /// the message names the failing step, then the folder, title and error text, e.g.
        /// "Uploading File... - &lt;folder&gt; - &lt;title&gt; - &lt;error&gt;".
        /// </summary>
        string runUpload(string _filePath, string _title, string _sessionID)
        {

            string debug = "";
            try
            {
                sessionName = _title;

                
                // Cleared first so that isUploadCompleted reports false for the whole run and
                // stays false if any step throws.
                isuploadcompleted = false;

                string _session = "";
                // Without a session ID a new session is created in folderID; otherwise the file is
                // attached to the given session.
                if (_sessionID.Equals("") )
                {
                    debug = "Creating Session...";
                    _session = PanoptoManager.CreateSession(adminAuthCookie, folderID, sessionName);

                }
                else
                {
                    debug = "Session "+_sessionID;
                    _session = _sessionID;
                }

                debug = "Creating Upload Request...";
                PanoptoUpload upload = PanoptoManager.CreateUpload(adminAuthCookie, _session, sessionName);


                debug = "Uploading File...";
                PanoptoManager.UploadSingleFile(upload.UploadTarget, _filePath);


                debug = "Finishing Upload...";
                PanoptoManager.ProcessSession(upload, adminAuthCookie, _session);

                // Reached only after all four steps succeeded.
                isuploadcompleted = true;

                return debug;
            }
            catch (Exception e)
            {
                return debug+" - "+folderID+" - "+ sessionName+" - "+e.Message ;
            }
        }

        public bool isUploadCompleted()
        {
            return isuploadcompleted;
        }

        /// <summary>
        /// Clamps the reported value to at most 100.
        /// </summary>
        public int getUploadPercent()
        {
            if (uploadingpercent < 100) return uploadingpercent;
            else return 100;
        }

        #region Private methods

        /// <summary>
        /// Static, so these values are shared by every instance and persist from one upload to the
        /// next.
        /// </summary>
        static string filePath = "";
       static string userID = "";
        static string userKey = "";
        static string folderID = "";
        

        /// <summary>
        /// POSTs the session as JSON to the "session" endpoint and accepts only an HTTP 201 Created
        /// reply. It returns the new session's Guid as a string.
        /// </summary>
        public static string CreateSession(string authCookie, string parentFolderID, string sessionName)
        {
            string url = "session";

            // Create the session
            PanoptoSession session = new PanoptoSession(sessionName, parentFolderID);

            var requestToCreate = PanoptoCommon.CreateRequest("POST", url, authCookie, PanoptoCommon.SerializeAsJson(session));

            PanoptoSession createdSession = PanoptoCommon.GetResponse<PanoptoSession>(HttpStatusCode.Created, requestToCreate, expectResponse: true);

            return createdSession.ID.ToString();
        }

        /// <summary>
        /// Posts a new upload record for the session to "upload". The returned object carries the
        /// ID and UploadTarget that UploadSingleFile and ProcessSession need.
        /// </summary>
        public static PanoptoUpload CreateUpload(string authCookie, string sessionID, string sessionName)
        {
            PanoptoUpload newUpload = new PanoptoUpload(sessionID: sessionID, sessionName: sessionName);
            return PanoptoCommon.CreateRestObject<PanoptoUpload>(authCookie, "upload", newUpload);
        }

        /// <summary>
        /// Opens a multipart upload at uploadTarget, sends the file in parts of the size below,
        /// then closes the upload with the collected part responses. The UploadId ties the three
        /// calls together, so they must run in this order.
        /// </summary>
        public static void UploadSingleFile(string uploadTarget, string filePath)
        {
            // Opening the file and calculating part sizes
            long partSize = 5242880; // Every part (except the last) in the file must be the same size. Valid part sizes are between 5MB and 5GB, and the last part can be smaller.

            // Creating an S3 client and Opening an S3 multipart upload session
            AmazonS3Client s3Client = PanoptoCommon.CreateS3Client(uploadTarget, "foo", "bar");

            InitiateMultipartUploadResponse uploadResponse = PanoptoCommon.OpenUpload(s3Client, uploadTarget, filePath);

            // Uploading the parts
            List<UploadPartResponse> uploadResponses = PanoptoCommon.UploadParts(s3Client, uploadTarget, filePath, uploadResponse.UploadId, partSize);

            // Closing the multipart upload
            PanoptoCommon.CloseUpload(s3Client, uploadTarget, filePath, uploadResponse.UploadId, uploadResponses);
        }

        /// <summary>
        /// Sends the upload record back with its ID and UploadTarget and with State set to 1. This
        /// is the last step, run after all file parts are closed.
        /// </summary>
        public static void ProcessSession(PanoptoUpload upload, string authCookie, string sessionID)
        {
            PanoptoCommon.UpdateRestObject<PanoptoProcess>(authCookie, "upload", new PanoptoProcess()
            {
                SessionID = sessionID,
                ID = upload.ID,
                UploadTarget = upload.UploadTarget,
                State = 1
            });
        }
        #endregion
    }
}
