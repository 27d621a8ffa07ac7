/*
 * Model of one user's rating of a DDF, linked by DdfId and UserId. The value arrives under the key
 * "rating" and is kept as a string in UserRating.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    public class Rating
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("ddf_id")]
        public int DdfId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("rating")]
        public string UserRating { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
