/*
 * Shapes for deserializing the model server's tag listing: a response holding a list of models,
 * each with a name, modification time and size.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElvoVex
{
    public class OllamaTagsResponse
    {
        [JsonProperty("models")]
        public List<OllamaModel> Models { get; set; }
    }

    public class OllamaModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("modified_at")]
        public DateTime ModifiedAt { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
