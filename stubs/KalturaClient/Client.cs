// Stand-in for the KalturaClient library's client (namespace Kaltura): the configuration with the
// service URL, the client that makes sessions (KS) and sends each request as an HTTP call, and the
// completion handler type. Wire format (our own, shared with stubs/KalturaServer/server.py):
// POST {ServiceUrl}/api_v3/service/{service}/action/{action}?params={JSON with "ks" and the
// arguments}, body = the file bytes of an upload (else empty); the reply is the result as JSON, or
// a non-2xx status with {"code": ..., "message": ...}, which comes back as an exception.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Kaltura.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kaltura
{
    public delegate void OnCompletedHandler<T>(T response, Exception error);

    public class Configuration
    {
        public string ServiceUrl { get; set; }
    }

    public class Client
    {
        private readonly Configuration config;

        /// <summary>Completion handlers of this client run one at a time under this lock.</summary>
        internal readonly object CompletionLock = new object();

        public Client(Configuration config)
        {
            this.config = config;
        }

        public string KS { get; set; }

        /// <summary>
        /// A session is base64(JSON of partner id, user id, type, expiry, nonce) + "." +
        /// hex(HMAC-SHA256(admin secret, that base64 text)), so the server can check it.
        /// </summary>
        public string GenerateSession(int partnerId, string adminSecret, string userId, SessionType type, int expiry)
        {
            var fields = new JObject
            {
                ["partnerId"] = partnerId,
                ["userId"] = userId,
                ["type"] = type.ToString(),
                ["expiry"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expiry,
                ["nonce"] = Guid.NewGuid().ToString("N"),
            };
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(fields.ToString(Formatting.None)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(adminSecret ?? "")))
            {
                byte[] sig = hmac.ComputeHash(Encoding.ASCII.GetBytes(payload));
                return payload + "." + BitConverter.ToString(sig).Replace("-", "").ToLowerInvariant();
            }
        }

        internal JToken Call(string service, string action, JObject parameters, Stream file)
        {
            parameters["ks"] = KS;
            string url = config.ServiceUrl.TrimEnd('/') + "/api_v3/service/" + service + "/action/" + action
                + "?params=" + Uri.EscapeDataString(parameters.ToString(Formatting.None));
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            byte[] body = new byte[0];
            if (file != null)
            {
                var buffer = new MemoryStream();
                file.CopyTo(buffer);
                body = buffer.ToArray();
            }
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return JToken.Parse(reader.ReadToEnd());
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    var error = JObject.Parse(reader.ReadToEnd());
                    throw new Exception(error["code"] + ": " + error["message"], ex);
                }
            }
        }
    }
}
