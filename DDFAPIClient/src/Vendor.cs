/*
 * Models a vendor record from the API's "/vendors" resource. A constructor builds a new vendor
 * from a name alone.
 */
using Newtonsoft.Json;
using RestSharp;

namespace DDFAPIClient.jsonModels
{
    [Resource("/vendors")]
    public class Vendor : IDDFAPIDataObject
    {
        #region properties

        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// The C# name is lower-case, so the constructor must write this.name to tell the property
        /// apart from its parameter.
        /// </summary>
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("is_checked")]
        public bool IsChecked { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
        [JsonProperty("alias_of")]
        public string AliasOf { get; set; }
        [JsonProperty("devices_count")]
        public int devices_count { get; set; }

        #endregion

        private string _sourceUrl;
        public string SourceUrl
        {
            // Write-only to satisfy IDDFAPIDataObject. It only stores the base URL.
            set { _sourceUrl = value; }
        }

        public Vendor(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The only parameterless constructor, so Json.NET creates instances through it when
        /// deserializing.
        /// </summary>
        public Vendor()
        {

        }
    }
}
