/*
 * Plain JSON model for a badge. Newtonsoft maps each snake_case key named in JsonProperty onto its
 * property, and the timestamps stay as unparsed strings.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    public class Badge
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
