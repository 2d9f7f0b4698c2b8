/*
 * Uploads a local video file to a Kaltura server through the Kaltura client. logOn stores
 * credentials, normalizes the URL and opens a session. uploadFile then fires two asynchronous
 * requests: one creates an upload token and the other creates a video media entry. Whichever
 * completion handler runs second attaches the token to the entry, and the token handler sends the
 * file. Progress, completion and error state live in fields that callers poll through the getters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kaltura;
using Kaltura.Enums;
using Kaltura.Request;
using Kaltura.Services;
using Kaltura.Types;

namespace ElvoVex
{
    internal class KalturaManager
    {
        protected Client client;
        protected User user;
        protected string id;
        private int partner_id = 0;
        private string admin_secret = "YOUR_ADMIN_SECRET";
        private string service_url = "https://kmc.kaltura.com";
        private string user_id = "";
        private string user_password = "";

        private string fname = "";
        private string mediaName = "";

        private int uploadingpercent;
        private bool uploadcompleted;
        private bool uploaderror;
        private UploadToken token;
        private MediaEntry entry;
        private FileStream fileStream;
        private int lastOffset;
        private long fileSize;
        private int code;
        private int maxUploadThreads = 4;
        private List<ChunkUpload> uploads = new List<ChunkUpload>();
        private string errorMessage = "";

        /// <summary>
        /// A URL containing the matched host resets the partner id and secret to the class
        /// defaults; logOn later overwrites both.
        /// </summary>
        public KalturaManager(string _platformurl)
        {
            service_url = _platformurl;
            if (service_url.Contains("media.customer.example"))
            {
                admin_secret = "YOUR_ADMIN_SECRET";
                partner_id = 0;
            }
        }

        /// <summary>
        /// Builds a new Client for service_url and gives it a USER session made from the partner id
        /// and admin secret, valid for 24 * 3600 = 86400 seconds. The ServicePointManager settings
        /// are process-wide, so every HTTP call in the application uses TLS 1.2 after this runs.
        /// </summary>
        private string openSession()
        {
            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                Configuration config = new Configuration();
                config.ServiceUrl = service_url;
                client = new Client(config);
                string ks = client.GenerateSession(partner_id, admin_secret, user_id, SessionType.USER, 24 * 3600);
                client.KS = ks;
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                return "ERROR";
            }
        }

        private void loadConfig()
        {
        }

        public string logOn(string server, string _user_id, string _user_password, string _partnerid, string _adminsecret)
        {
            try
            {
                user_id = _user_id;
                user_password = _user_password;
                partner_id = Convert.ToInt32(_partnerid);
                admin_secret = _adminsecret;

                if (!server.Equals(""))
                {
                    if (server.StartsWith("https://"))
                    {
                        service_url = server;
                    }
                    else
                    {
                        service_url = "https://" + server;
                    }

                }

                if (!openSession().Equals("SUCCESS"))
                {
                    return "ERROR";
                }

                if (user_id.Equals(""))
                {
                    return "ERROR";
                }

                // A password triggers a login-by-id call whose result is not kept, and the client
                // keeps the session made above. Without a password, that session alone is used.
                if (!user_password.Equals(""))
                {
                    UserLoginByLoginIdRequestBuilder login = new UserLoginByLoginIdRequestBuilder
                    {
                        LoginId = user_id,
                        Password = user_password,
                        PartnerId = partner_id
                    };
                    login.ExecuteAndWaitForResponse(client);
                    return "SUCCESS";
                }
                return "SUCCESS";
            }
            catch (Exception ex)
            { //Log it or just ignore it.        
                return ex.ToString();
            }
        }

        /// <summary>
        /// Returns SUCCESS once both requests are issued, not when the upload ends. Callers poll
        /// isUploadCompleted, getUploadPercent and GetErrorMessage. The percent, the completed and
        /// error flags and the previous upload's token and entry are reset here; a missing file
        /// throws from Length and comes back as error text.
        /// </summary>
        public string uploadFile(string filename, string title = "Velmevex video")
        {
            try
            {
                errorMessage = "";
                fname = filename;
                mediaName = title;

                var upload = new UploadToken
                {
                    FileName = fname
                };

                FileInfo fileInfo = new FileInfo(fname);
                upload.FileSize = fileInfo.Length;
                uploadingpercent = 0;
                uploadcompleted = false;
                uploaderror = false;
                token = null;
                this.entry = null;
                UploadTokenService.Add(upload).SetCompletion(OnUploadTokenAddComplete).Execute(client);

                // This local entry is separate from the entry field, which only OnMediaAddComplete
                // sets from the server's reply.
                MediaEntry entry = new MediaEntry();
                entry.Name = mediaName;
                entry.MediaType = MediaType.VIDEO;
                MediaService.Add(entry).SetCompletion(OnMediaAddComplete).Execute(client);
                return "SUCCESS";
            }

            catch (Exception e)
            {
                errorMessage = fname + " error " + e.Message;
                return errorMessage;
            }
        }


        /// <summary>
        /// Either add handler may finish first. Each stores its result and calls AddContent only if
        /// the other's result is already stored, so the token is attached once both exist.
        /// </summary>
        public void OnMediaAddComplete(MediaEntry mediaEntry, Exception error)
        {
            if (error != null)
            {
                errorMessage = "ERROR: Failed chunk upload: " + error.Message;
                code = -1;
                uploaderror = true;
                return;
            }
            entry = mediaEntry;
            if (token != null)
            {
                AddContent();
            }
        }

        /// <summary>
        /// After storing the token, opens the file for shared reading and sends the whole stream in
        /// one upload request; that request's completion marks the upload complete. fileSize is set
        /// here for the chunk handlers.
        /// </summary>
        public void OnUploadTokenAddComplete(UploadToken uploadToken, Exception error)
        {

            if (error != null)
            {
                errorMessage = "ERROR: Failed chunk upload: " + error.Message;
                code = -1;
                uploaderror = true;
                return;
            }

            token = uploadToken;
            if (entry != null)
            {
                AddContent();
            }

            fileStream = new FileStream(fname,
                 FileMode.Open, FileAccess.Read, FileShare.Read);
            // File length is rounded down to a multiple of CHUNK_SIZE. For example, a
            // 2,500,000-byte file leaves 452,000 over, so fileSize is 2,048,000.
            fileSize = fileStream.Length - (fileStream.Length % ChunkUpload.CHUNK_SIZE);

            UploadTokenService.Upload(token.Id, fileStream, false, true).SetCompletion(OnComplete).Execute(client);


        }

        public void OnComplete(UploadToken uploadToken, Exception error)
        {
            fileStream.Close();
            if (error != null)
            {
                errorMessage = "ERROR: Failed chunk upload: " + error.Message;
                code = -1;
                uploaderror = true;
                return;
            }
            uploadingpercent = 100;
            uploadcompleted = true;
        }

        /// <summary>
        /// Starts up to maxUploadThreads chunk uploads at successive lastOffset values, stopping
        /// once a further chunk would reach fileSize. With fileSize 2,048,000 and lastOffset 0,
        /// only the chunk at offset 0 starts, and lastOffset and the percent become 1,024,000 and
        /// 50.
        /// </summary>
        public void OnFirstChunkComplete(UploadToken uploadToken, Exception error)
        {
            if (error != null)
            {
                Console.WriteLine("ERROR: Failed chunk upload: " + error.Message);
                code = -1;
                uploaderror = true;
                return;
            }
            for (var i = 0; i < maxUploadThreads; i++)
            {
                long offset = lastOffset;
                if (offset + ChunkUpload.CHUNK_SIZE < fileSize)
                {
                    lastOffset += ChunkUpload.CHUNK_SIZE;
                    uploadingpercent = (int)(lastOffset / (double)fileSize * 100);
                    ChunkUpload upload = new ChunkUpload(OnChunkComplete, client, token.Id, fileStream, offset);
                    uploads.Add(upload);
                }
            }
        }

        /// <summary>
        /// Each finished chunk schedules the next one if any remain, keeping the number in flight
        /// steady. Otherwise it returns early while scheduled chunks are still running, so the last
        /// one to finish sends the final chunk at lastOffset with the final flag set.
        /// </summary>
        public void OnChunkComplete(UploadToken uploadToken, Exception error)
        {
            if (error != null)
            {
                Console.WriteLine("ERROR: Failed chunk upload: " + error.Message);
                code = -1;
                uploaderror = true;
                return;
            }
            if (uploadToken.Status == UploadTokenStatus.PARTIAL_UPLOAD)
            {
                if (lastOffset + ChunkUpload.CHUNK_SIZE < fileSize)
                {
                    long offset = lastOffset;
                    lastOffset += ChunkUpload.CHUNK_SIZE;
                    uploadingpercent = (int)(lastOffset / (double)fileSize * 100);
                    ChunkUpload upload = new ChunkUpload(OnChunkComplete, client, token.Id, fileStream, offset);
                    uploads.Add(upload);
                }
                else
                {
                    foreach (ChunkUpload upload in uploads)
                    {
                        if (!upload.IsDone())
                        {
                            return;
                        }
                    }

                    new ChunkUpload(OnLastChunkComplete, client, token.Id, fileStream, lastOffset, true, true);
                }
            }
        }
        public void OnLastChunkComplete(UploadToken uploadToken, Exception error)
        {
            if (error != null)
            {
                Console.WriteLine("ERROR: Failed chunk upload: " + error.Message);
                code = -1;
                uploaderror = true;
                return;
            }
            if (uploadToken.Status == UploadTokenStatus.CLOSED)
            {
                uploadcompleted = true;
            }

        }

        /// <summary>
        /// Needs both token and entry set; the two add handlers only call it once both are.
        /// </summary>
        private void AddContent()
        {
            UploadedFileTokenResource resource = new UploadedFileTokenResource();
            resource.Token = token.Id;
            MediaService.AddContent(entry.Id, resource).SetCompletion(OnContentAddError).Execute(client);
        }
        /// <summary>
        /// Completion handler for attaching the upload to the entry. A failure is reported like a
        /// failed upload.
        /// </summary>
        public void OnContentAddError(MediaEntry mediaEntry, Exception error)
        {
            if (error != null)
            {
                errorMessage = "ERROR: Failed chunk upload: " + error.Message;
                code = -1;
                uploaderror = true;
            }

        }

        public void initSession()
        {

        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
        public void setUploadCompleted(bool _value)
        {
            uploadcompleted = _value;
        }
        public bool isUploadCompleted()
        {
            return uploadcompleted;
        }
        public int getUploadPercent()
        {
            if (uploadingpercent >= 100)
            {
                return 100;
            }
            return uploadingpercent;
        }

        public string GetErrorMessage()
        {
            return errorMessage;
        }

    }

    /// <summary>
    /// Sends one CHUNK_SIZE piece of the shared file stream as its own upload request and passes
    /// the result to the given handler.
    /// </summary>
    internal class ChunkUpload
    {
        public const int CHUNK_SIZE = 1024000;
        private Stream chunkFile;
        private OnCompletedHandler<UploadToken> handler;
        private Boolean done = false;

        public ChunkUpload(OnCompletedHandler<UploadToken> handler, Client client, string tokenId, FileStream fileStream, long offset, bool resume = true, bool finalChunk = false)
        {
            this.handler = handler;
            // Seeks the shared stream, copies CHUNK_SIZE bytes into a buffer this chunk owns and
            // starts the upload at once. Later seeks by other chunks therefore cannot change what
            // it sends.
            byte[] bytes = new byte[CHUNK_SIZE];
            fileStream.Seek(offset, SeekOrigin.Begin);
            fileStream.Read(bytes, 0, CHUNK_SIZE);
            chunkFile = new MemoryStream(bytes);
            UploadTokenService.Upload(tokenId, chunkFile, resume, finalChunk, offset).SetCompletion(OnComplete).Execute(client);
        }

        /// <summary>
        /// done is set before the handler runs, so the handler's IsDone scan already counts this
        /// chunk as finished.
        /// </summary>
        public void OnComplete(UploadToken uploadToken, Exception error)
        {
            done = true;
            chunkFile.Close();
            handler(uploadToken, error);
        }

        public Boolean IsDone()
        {
            return done;
        }


    }
}
