/*
 * JSON model of an icon's original upload, mapped from snake_case API fields. It has no Resource
 * attribute of its own and is held in Icon.IconOriginals.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    /// <summary>
    /// Original upload of an icon, the counterpart of ImageOriginal.
    /// </summary>
    public class IconOriginal
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Unlike the int Id fields, IconId is a string; Newtonsoft.Json accepts either a JSON
        /// number or a JSON string for it.
        /// </summary>
        [JsonProperty("icon_id")]
        public string IconId { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("mime_type")]
        public string MimeType { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
