/*
 * Shared plumbing for the lecture video platform: the server every call goes to, the logon that
 * yields the auth cookie, JSON REST requests under the platform's REST root, and the S3 multipart
 * upload of a file to the upload target the platform hands out. The upload target is a URL
 * "<scheme>://<host>/<bucket>/<key prefix>"; the file goes to "<key prefix>/<file name>".
 */
namespace ElvoVex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using Amazon.S3;
    using Amazon.S3.Model;
    using Newtonsoft.Json;

    static class PanoptoCommon
    {
        /// <summary>
        /// Name of the cookie in which the platform hands out and expects the logon.
        /// </summary>
        const string AuthCookieName = ".ASPXAUTH";

        /// <summary>
        /// Starts from the PanoptoServer setting and is set by SetServer; static, so a logon goes
        /// to the server the last upload named, or to the setting's before any upload.
        /// </summary>
        static string serverUrl = "";

        static PanoptoCommon()
        {
            SetServer(Properties.Settings.Default.PanoptoServer);
        }

        /// <summary>
        /// Takes a host name (reached over https) or a full "scheme://host:port" address.
        /// </summary>
        public static void SetServer(string server)
        {
            serverUrl = server.Contains("://") ? server.TrimEnd('/') : "https://" + server;
        }

        /// <summary>
        /// Posts the credentials as a form to the logon page and returns the auth cookie's value
        /// from the reply. Throws when the logon is refused.
        /// </summary>
        public static string LogonAndGetCookie(string userName, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverUrl + "/Panopto/api/v1/auth/legacyLogin");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.CookieContainer = new CookieContainer();
            WriteBody(request, "username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password));

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Cookie cookie = response.Cookies[AuthCookieName];
                if (cookie == null)
                {
                    throw new WebException("Logon returned no " + AuthCookieName + " cookie");
                }
                return cookie.Value;
            }
        }

        /// <summary>
        /// Builds a request to a REST endpoint carrying the auth cookie and a JSON body.
        /// </summary>
        public static HttpWebRequest CreateRequest(string method, string url, string authCookie, string body)
        {
            Uri uri = new Uri(serverUrl + "/Panopto/PublicAPI/REST/" + url);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Accept = "application/json";
            request.CookieContainer = new CookieContainer();
            request.CookieContainer.Add(new Cookie(AuthCookieName, authCookie, "/", uri.Host));
            request.ContentType = "application/json";
            WriteBody(request, body);
            return request;
        }

        /// <summary>
        /// Sends the request, throws unless the reply has the expected status, and reads the JSON
        /// reply into T when expectResponse is set (default(T) otherwise).
        /// </summary>
        public static T GetResponse<T>(HttpStatusCode expectedStatus, HttpWebRequest request, bool expectResponse = false)
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != expectedStatus)
                {
                    throw new WebException("Expected " + (int)expectedStatus + " but got " + (int)response.StatusCode + " from " + request.RequestUri);
                }
                if (!expectResponse)
                {
                    return default(T);
                }
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
        }

        public static string SerializeAsJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// POSTs the object to the endpoint, expects 201 Created and returns the created object.
        /// </summary>
        public static T CreateRestObject<T>(string authCookie, string url, T value) where T : PanoptoBaseObject
        {
            HttpWebRequest request = CreateRequest("POST", url, authCookie, SerializeAsJson(value));
            return GetResponse<T>(HttpStatusCode.Created, request, expectResponse: true);
        }

        /// <summary>
        /// PUTs the object to "url/ID" and expects 200 OK.
        /// </summary>
        public static void UpdateRestObject<T>(string authCookie, string url, T value) where T : PanoptoBaseObject
        {
            HttpWebRequest request = CreateRequest("PUT", url + "/" + value.ID, authCookie, SerializeAsJson(value));
            GetResponse<T>(HttpStatusCode.OK, request);
        }

        /// <summary>
        /// A client for the storage host of the upload target, addressing buckets by path.
        /// </summary>
        public static AmazonS3Client CreateS3Client(string uploadTarget, string accessKey, string secretKey)
        {
            Uri target = new Uri(uploadTarget);
            AmazonS3Config config = new AmazonS3Config
            {
                ServiceURL = target.GetLeftPart(UriPartial.Authority),
                ForcePathStyle = true,
                AuthenticationRegion = "us-east-1"
            };
            return new AmazonS3Client(accessKey, secretKey, config);
        }

        public static InitiateMultipartUploadResponse OpenUpload(AmazonS3Client client, string uploadTarget, string filePath)
        {
            return client.InitiateMultipartUpload(new InitiateMultipartUploadRequest
            {
                BucketName = GetBucket(uploadTarget),
                Key = GetKey(uploadTarget, filePath)
            });
        }

        /// <summary>
        /// Sends the file in parts of partSize bytes (the last one may be smaller), numbered from 1.
        /// </summary>
        public static List<UploadPartResponse> UploadParts(AmazonS3Client client, string uploadTarget, string filePath, string uploadId, long partSize)
        {
            List<UploadPartResponse> responses = new List<UploadPartResponse>();
            long fileSize = new FileInfo(filePath).Length;
            int partNumber = 1;
            for (long position = 0; position < fileSize; position += partSize)
            {
                responses.Add(client.UploadPart(new UploadPartRequest
                {
                    BucketName = GetBucket(uploadTarget),
                    Key = GetKey(uploadTarget, filePath),
                    UploadId = uploadId,
                    PartNumber = partNumber++,
                    FilePath = filePath,
                    FilePosition = position,
                    PartSize = Math.Min(partSize, fileSize - position)
                }));
            }
            return responses;
        }

        public static CompleteMultipartUploadResponse CloseUpload(AmazonS3Client client, string uploadTarget, string filePath, string uploadId, List<UploadPartResponse> partResponses)
        {
            CompleteMultipartUploadRequest request = new CompleteMultipartUploadRequest
            {
                BucketName = GetBucket(uploadTarget),
                Key = GetKey(uploadTarget, filePath),
                UploadId = uploadId
            };
            request.AddPartETags(partResponses);
            return client.CompleteMultipartUpload(request);
        }

        static void WriteBody(HttpWebRequest request, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        static string GetBucket(string uploadTarget)
        {
            return new Uri(uploadTarget).AbsolutePath.Trim('/').Split('/')[0];
        }

        static string GetKey(string uploadTarget, string filePath)
        {
            string path = new Uri(uploadTarget).AbsolutePath.Trim('/');
            int slash = path.IndexOf('/');
            string prefix = slash < 0 ? "" : path.Substring(slash + 1) + "/";
            return prefix + Path.GetFileName(filePath);
        }
    }
}
