/*
 * Minimal user reference embedded in a DDF, with only the id and the username.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    public class User
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
