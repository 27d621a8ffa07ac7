using Newtonsoft.Json;
using System;

namespace DDFAPIClient.jsonModels
{
    public class TokenInfo
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expires")]
        public int Expires { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("auth_type")]
        public int AuthType { get; set; }

        /// <summary>
        /// Compares Expires with the seconds component of the elapsed time, which is only 0 to 59,
        /// not the total Unix seconds.
        /// </summary>
        public bool TokenValid()
        {
            var t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return !(Expires >= t.Seconds);
        }

        /// <summary>
        /// Example: token "abc" gives "Bearer abc".
        /// </summary>
        public string ToBearerToken() => "Bearer " + Token;
    }
}
