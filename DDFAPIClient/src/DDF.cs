/*
 * Models one DDF record from the API and fetches its related data over HTTP. Json.NET fills the
 * properties, including the nested Device, Image, Icons, Parent and Children objects. The
 * SourceUrl setter then stores the base address and pushes it down to those nested objects. The
 * full_url property joins that base, the class's Resource path and Id, so SourceUrl and Id must be
 * set before any fetch. Each fetch goes through getDataMixed, which buffers the whole response in
 * a MemoryStream; the synchronous wrappers wait on that same task.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace DDFAPIClient.jsonModels
{
    /// <summary>
    /// Read at run time by full_url through GetAttribute, so changing this path changes every
    /// request URL this class builds.
    /// </summary>
    [Resource("/ddfs")]
    public class DDF : IDDFAPIDataObject
    {
        /// <summary>
        /// Set only through SourceUrl. Until then full_url starts with the resource path and has no
        /// host part.
        /// </summary>
        private string source;

        #region properties

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("device_id")]
        public int DeviceId { get; set; }

        [JsonProperty("symefen_type")]
        public int SymefenType { get; set; }

        [JsonProperty("symefen_version")]
        public string SymefenVersion { get; set; }

        [JsonProperty("ddf_version")]
        public string DdfVersion { get; set; }

        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("license")]
        public string License { get; set; }

        [JsonProperty("parent_id")]
        public int ParentId { get; set; }

        [JsonProperty("parent_type")]
        public string ParentType { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Nullable because a DDF may have no image. The constructors copy image?.Id here, so a
        /// null image leaves it null.
        /// </summary>
        [JsonProperty("image_id")]
        public int? ImageId { get; set; }

        [JsonProperty("image_type")]
        public string ImageType { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        [JsonProperty("ratings_good_count")]
        public int RatingsGoodCount { get; set; }

        [JsonProperty("ratings_bad_count")]
        public int RatingsBadCount { get; set; }

        [JsonProperty("comments_count")]
        public int CommentsCount { get; set; }

        [JsonProperty("updates_count")]
        public int UpdatesCount { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("nice_filename")]
        public string NiceFilename { get; set; }

        [JsonProperty("badges")]
        public List<Badge> Badges { get; set; }

        [JsonProperty("image")]
        public Image Image { get; set; }

        [JsonProperty("icons")]
        public List<IconType> Icons { get; set; }

        [JsonProperty("device")]
        public Device Device { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("parent")]
        public DDF Parent { get; set; }

        /// <summary>
        /// Children hold the same type, so DDFs form a tree. SourceUrl propagates down into
        /// Children but not up to Parent.
        /// </summary>
        [JsonProperty("children")]
        public List<DDF> Children { get; set; }
        #endregion
        /// <summary>
        /// Write-only. It stores the base URL and hands it to Device, Image, each icon's Icon and
        /// each child DDF, so downloads made from nested objects use the same host. Any null object
        /// or list is skipped.
        /// </summary>
        public string SourceUrl
        {
            set
            {
                source = value;
                if (Device != null) Device.SourceUrl = value;
                if (Image != null) Image.SourceUrl = value;
                if (Icons != null)
                {
                    // Requires every IconType in the list to have a non-null Icon; a null one
                    // throws NullReferenceException here.
                    Icons.ForEach(c => c.Icon.SourceUrl = value);
                }
                if (Children != null)
                {
                    // Each child runs this same setter, so the URL reaches the whole subtree; a
                    // grandchild gets it two levels down.
                    Children.ForEach(c => c.SourceUrl = value);
                }
            }
        }

        /// <summary>
        /// Example: source "B" and Id 42 give "B/ddfs/42". The attribute lookup runs again on every
        /// access.
        /// </summary>
        private string full_url => source + typeof(DDF).GetAttribute<ResourceAttribute>().Resource + "/" + Id.ToString();

        /// <summary>
        /// Set only by the uploading constructors. An instance Json.NET builds through the
        /// parameterless constructor leaves it null.
        /// </summary>
        private readonly string _xml;
        public string xml => _xml;
        /// <summary>
        /// Projects each icon's Icon.Id in list order, so icons with ids 3 and 7 give [3, 7]. It
        /// throws if Icons is null; the uploading constructors prevent that by defaulting to an
        /// empty list.
        /// </summary>
        public int[] icon_ids
        {
            get
            {
                var a = new int[Icons.Count];
                for (var i = 0; i < Icons.Count; i++)
                {
                    a[i] = Icons[i].Icon.Id;
                }
                return a;
            }
        }

        /// <summary>
        /// Builds a DDF for upload from a device id. Version 2 forces Mode to null whatever mode is
        /// passed, and any other version keeps it. ImageId follows the image's Id, or stays null
        /// when there is no image.
        /// </summary>
        public DDF(int device_id, int version, string xml, string filename, string comment = "",
            string author = "", string licence = "", string mode = "",
            List<IconType> icons = null, Image image = null)
        {
            DeviceId = device_id;
            SymefenType = version;
            if (version == 2)
                Mode = null;
            else
                Mode = mode;
            Comment = comment;
            Author = author;
            License = licence;

            _xml = xml;
            Filename = filename;

            Icons = icons ?? new List<IconType>();
            Image = image;
            ImageId = image?.Id;
        }

        /// <summary>
        /// Same as the id-based constructor, except DeviceId stays 0 and the Device object is
        /// attached instead.
        /// </summary>
        public DDF(Device device, int version, string xml, string filename, string comment = "",
            string author = "", string licence = "", string mode = "",
            List<IconType> icons = null, Image image = null)
            : this(0, version, xml, filename, comment, author, licence, mode, icons, image)
        {
            Device = device;
        }

        /// <summary>
        /// Used by Json.NET when deserializing. Every property stays at its default, so Icons is
        /// null until the JSON fills it.
        /// </summary>
        public DDF()
        {

        }

        /// <summary>
        /// Downloads from full_url plus "/zip". The returned MemoryStream is rewound to 0 and
        /// belongs to the caller.
        /// </summary>
        public Stream GetZip() => getData(full_url + "/zip");

        public Task<Stream> GetZipAsync() => getDataAsync(full_url + "/zip");

        /// <summary>
        /// Same download path as GetZip, with "/file" as the suffix.
        /// </summary>
        public Stream GetXml() => getData(full_url + "/file");

        public Task<Stream> GetXmlAsync() => getDataAsync(full_url + "/file");

        /// <summary>
        /// Passes false, so no await is reached inside and the task has already finished by the
        /// time GetResult is called.
        /// </summary>
        public IEnumerable<Comment> GetComments() => GetCommentsMixed(false).GetAwaiter().GetResult();
        /// <summary>
        /// Passes true, so the request is awaited instead of blocking the caller.
        /// </summary>
        public Task<IEnumerable<Comment>> GetCommentsAsync() => GetCommentsMixed(true);

        /// <summary>
        /// Returns an empty list without any request when CommentsCount is below 1. Otherwise it
        /// downloads "/comments", loads the JSON object and turns each element of its "data" array
        /// into a Comment. A response without "data" makes jObj["data"] null and throws.
        /// </summary>
        private async Task<IEnumerable<Comment>> GetCommentsMixed(bool asyn)
        {
            var comments = new List<Comment>();
            if (CommentsCount < 1)
                return comments;

            // Either branch yields a buffered stream, and the using blocks below dispose it.
            Stream s = asyn ? await getDataAsync(full_url + "/comments") : getData(full_url + "/comments");
            using (var sr = new StreamReader(s))
            using (var json = new JsonTextReader(sr))
            {
                var jObj = JObject.Load(json);
                // ToList copies the children first. Each item is then written back to text and
                // parsed again as a Comment.
                foreach (var item in jObj["data"].Children().ToList())
                    comments.Add(JsonConvert.DeserializeObject<Comment>(item.ToString()));
            }

            return comments;
        }

        private Stream getData(string url)
        {
            return getDataMixed(url, false).GetAwaiter().GetResult();
        }

        private Task<Stream> getDataAsync(string url)
        {
            return getDataMixed(url, true);
        }

        /// <summary>
        /// Shared downloader. It sends a default GET through WebRequest, copies the body into
        /// memory and rewinds it. With asyn false no await runs, so the returned task has already
        /// finished. A non-success HTTP status makes GetResponse throw WebException.
        /// </summary>
        private async Task<Stream> getDataMixed(string url ,bool asyn)
        {
            WebRequest request = WebRequest.Create(url);
            MemoryStream mem = new MemoryStream();
            WebResponse rsp = asyn ? await request.GetResponseAsync() : request.GetResponse();

            using (var str = rsp.GetResponseStream())
            {
                // A null response stream yields an empty MemoryStream at position 0.
                if (str == null) return mem;
                if (asyn)
                    await str.CopyToAsync(mem);
                else
                    str.CopyTo(mem);
            }
            // Rewinds after the copy so the caller reads from the start; without this, reads would
            // return nothing.
            mem.Position = 0;

            return mem;
        }
    }
}
