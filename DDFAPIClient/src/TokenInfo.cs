/*
 * Holds an API access token and its expiry, checks the expiry against current UTC time, and
 * formats the token as a Bearer header value.
 */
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
        /// True while Expires (Unix seconds) lies ahead of now.
        /// </summary>
        public bool TokenValid()
        {
            // Elapsed seconds since the Unix epoch. With Expires 1000 and 999.5 seconds elapsed,
            // the cast gives 999 and the token counts as valid.
            var t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return Expires > (long)t.TotalSeconds;
        }

        public string ToBearerToken() => "Bearer " + Token;
    }
}
