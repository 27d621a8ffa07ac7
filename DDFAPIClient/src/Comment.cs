/*
 * JSON model of a comment on a DDF. Newtonsoft.Json maps each snake_case API field to a property,
 * and the Resource attribute gives the endpoint path.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    /// <summary>
    /// Comment on a DDF; created through DDFClient.CreateObject, read through DDF.GetComments.
    /// </summary>
    [Resource("/comments")]
    public class Comment : IDDFAPIDataObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("ddf_id")]
        public int DdfId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        private string _sourceUrl;
        public string SourceUrl
        {
            set { _sourceUrl = value; }
        }

        /// <summary>
        /// Leaves Id and UserId at 0 and the timestamps null.
        /// </summary>
        public Comment(int ddfId, string text)
        {
            DdfId = ddfId;
            Text = text;
        }

        /// <summary>
        /// Newtonsoft.Json uses this public parameterless constructor when deserializing, then sets
        /// the properties.
        /// </summary>
        public Comment()
        {

        }
    }
}
