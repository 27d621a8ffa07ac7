/*
 * Models a device record from the API's "/devices" resource together with its vendor. Two
 * constructors build a new device from either a vendor id or a Vendor object.
 */
using Newtonsoft.Json;
using RestSharp;

namespace DDFAPIClient.jsonModels
{
    [Resource("/devices")]
    public class Device : IDDFAPIDataObject
    {
        #region properties

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("vendor_id")]
        public int VendorId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        [JsonProperty("alias_of")]
        public string AliasOf { get; set; }

        [JsonProperty("ddfs2_count")]
        public int Ddfs2Count { get; set; }

        [JsonProperty("ddfs3_count")]
        public int Ddfs3Count { get; set; }

        [JsonProperty("vendor")]
        public Vendor Vendor { get; set; }

        #endregion

        private string _sourceUrl;
        public string SourceUrl
        {
            // Write-only to satisfy IDDFAPIDataObject. DDF's SourceUrl setter pushes its base URL
            // here.
            set { _sourceUrl = value; }
        }

        public Device(string name, int vendor_id)
        {
            Name = name;
            VendorId = vendor_id;
        }

        /// <summary>
        /// Leaves VendorId at 0 and attaches the Vendor object instead.
        /// </summary>
        public Device(string name, Vendor vendor) : this(name, 0)
        {
            Vendor = vendor;
        }

        /// <summary>
        /// The only parameterless constructor, so Json.NET creates instances through it when
        /// deserializing.
        /// </summary>
        public Device()
        {

        }
    }
}
