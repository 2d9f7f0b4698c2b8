// Stand-in for the KalturaClient library's enums (Kaltura.Enums) and object types (Kaltura.Types):
// only the members KalturaManager uses, plus the token status the server reports for a new token.
namespace Kaltura.Enums
{
    public enum SessionType
    {
        USER,
    }

    public enum MediaType
    {
        VIDEO,
    }

    public enum UploadTokenStatus
    {
        PENDING,
        PARTIAL_UPLOAD,
        CLOSED,
    }
}

namespace Kaltura.Types
{
    using Kaltura.Enums;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class User
    {
    }

    public class UploadToken
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public UploadTokenStatus Status { get; set; }
    }

    public class MediaEntry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public MediaType MediaType { get; set; }
    }

    public class UploadedFileTokenResource
    {
        public string Token { get; set; }
    }
}
