// Stand-in for the KalturaClient library's request builders (Kaltura.Request) and services
// (Kaltura.Services): each builder is one call to the server through Client.Call. Execute runs it in
// the background and hands the result or the error to the completion handler;
// ExecuteAndWaitForResponse returns the result or throws the error.
using System;
using System.IO;
using System.Threading.Tasks;
using Kaltura.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kaltura.Request
{
    public class RequestBuilder<T>
    {
        private readonly string service;
        private readonly string action;
        private readonly JObject parameters;
        private readonly Stream file;
        private OnCompletedHandler<T> onCompletion;

        internal RequestBuilder(string service, string action, JObject parameters = null, Stream file = null)
        {
            this.service = service;
            this.action = action;
            this.parameters = parameters ?? new JObject();
            this.file = file;
        }

        protected virtual JObject GetParameters()
        {
            return parameters;
        }

        public RequestBuilder<T> SetCompletion(OnCompletedHandler<T> handler)
        {
            onCompletion = handler;
            return this;
        }

        public T ExecuteAndWaitForResponse(Client client)
        {
            JToken result = client.Call(service, action, GetParameters(), file);
            return result.ToObject<T>();
        }

        public void Execute(Client client)
        {
            Task.Run(() =>
            {
                T response = default(T);
                Exception error = null;
                try
                {
                    response = ExecuteAndWaitForResponse(client);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                lock (client.CompletionLock)
                {
                    onCompletion?.Invoke(response, error);
                }
            });
        }
    }

    public class UserLoginByLoginIdRequestBuilder : RequestBuilder<string>
    {
        public UserLoginByLoginIdRequestBuilder()
            : base("user", "loginByLoginId")
        {
        }

        public string LoginId { get; set; }
        public string Password { get; set; }
        public int PartnerId { get; set; }

        protected override JObject GetParameters()
        {
            return new JObject { ["loginId"] = LoginId, ["password"] = Password, ["partnerId"] = PartnerId };
        }
    }
}

namespace Kaltura.Services
{
    using Kaltura.Request;
    using Newtonsoft.Json.Serialization;

    internal static class Arguments
    {
        private static readonly JsonSerializer camelCase = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

        internal static JObject Json(object value)
        {
            return JObject.FromObject(value, camelCase);
        }
    }

    public static class UploadTokenService
    {
        public static RequestBuilder<UploadToken> Add(UploadToken uploadToken)
        {
            return new RequestBuilder<UploadToken>("uploadtoken", "add", new JObject { ["uploadToken"] = Arguments.Json(uploadToken) });
        }

        public static RequestBuilder<UploadToken> Upload(string uploadTokenId, Stream fileData, bool resume, bool finalChunk, long resumeAt = -1)
        {
            var parameters = new JObject { ["uploadTokenId"] = uploadTokenId, ["resume"] = resume, ["finalChunk"] = finalChunk, ["resumeAt"] = resumeAt };
            return new RequestBuilder<UploadToken>("uploadtoken", "upload", parameters, fileData);
        }
    }

    public static class MediaService
    {
        public static RequestBuilder<MediaEntry> Add(MediaEntry entry)
        {
            return new RequestBuilder<MediaEntry>("media", "add", new JObject { ["entry"] = Arguments.Json(entry) });
        }

        public static RequestBuilder<MediaEntry> AddContent(string entryId, UploadedFileTokenResource resource)
        {
            return new RequestBuilder<MediaEntry>("media", "addContent", new JObject { ["entryId"] = entryId, ["resource"] = Arguments.Json(resource) });
        }
    }
}
