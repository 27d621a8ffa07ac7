/*
 * Model of a text tag on icons and images. Icon and Image create one per tag string through
 * Tag(string), which leaves Id, UserId and the timestamps at their defaults.
 */
using Newtonsoft.Json;
using RestSharp;

namespace DDFAPIClient.jsonModels
{

    [Resource("/tags")]
    public class Tag : IDDFAPIDataObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
        /// <summary>
        /// Unlike the other models, SourceUrl here is an auto-property with a getter. It has no
        /// JsonProperty, so Json.NET serializes it under its own name.
        /// </summary>
        public string SourceUrl { get; set; }

        public Tag(string tag)
        {
            Text = tag;
        }

        public Tag()
        {

        }
    }
}
