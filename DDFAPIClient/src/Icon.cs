/*
 * Models an icon record with its three stored formats, builds new icons from a file for upload,
 * and downloads a chosen format. The uploading constructors base64-encode the file bytes into data
 * and wrap each tag string in a Tag. Downloads build full_url from the base URL set through
 * SourceUrl, the Resource path and Id. They then append a format suffix and return the response
 * buffered in a MemoryStream rewound to 0.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DDFAPIClient.jsonModels
{
    [Resource("/icons")]
    public class Icon : IDDFAPIDataObject
    {
        #region properties

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("filename_png")]
        public string FilenamePng { get; set; }

        [JsonProperty("hash_png")]
        public string HashPng { get; set; }

        [JsonProperty("filename_jpg")]
        public string FilenameJpg { get; set; }

        [JsonProperty("hash_jpg")]
        public string HashJpg { get; set; }

        [JsonProperty("filename_gif")]
        public string FilenameGif { get; set; }

        [JsonProperty("hash_gif")]
        public string HashGif { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; }

        [JsonProperty("icon_originals")]
        public List<IconOriginal> IconOriginals { get; set; }

        #endregion

        private string _sourceUrl;
        public string SourceUrl
        {
            set { _sourceUrl = value; }
        }

        private readonly string _data;
        public string data => _data;
        /// <summary>
        /// Example: base "B" and Id 9 give "B/icons/9". If SourceUrl was never set, the base part
        /// is empty.
        /// </summary>
        private string full_url => _sourceUrl + typeof(Icon).GetAttribute<ResourceAttribute>().Resource + "/" + Id.ToString();

        /// <summary>
        /// Reads the whole stream as base64 into data. The stream is not closed here; the caller
        /// owns it.
        /// </summary>
        public Icon(FileStream iconStream, string[] tags)
        {
            Tags = new List<Tag>();
            _data = Convert.ToBase64String(iconStream.ReadAsBytes());
            // The bytes are already read when this loop runs, so a null tags array throws
            // NullReferenceException only here.
            foreach (var tag in tags)
            {
                Tags.Add(new Tag(tag));
            }
        }

        /// <summary>
        /// Opens the file at iconpath, reads all of it and closes it before building the tags.
        /// FileMode.Open throws if the file does not exist.
        /// </summary>
        public Icon(string iconpath, string[] tags)
        {
            Tags = new List<Tag>();
            using (var iconStream = new FileStream(iconpath, FileMode.Open))
            {
                _data = Convert.ToBase64String(iconStream.ReadAsBytes());
            }
            foreach (var tag in tags)
            {
                Tags.Add(new Tag(tag));
            }
        }

        /// <summary>
        /// Used by Json.NET when deserializing; Tags stays null until the JSON fills it.
        /// </summary>
        public Icon()
        {

        }

        /// <summary>
        /// Runs GetFileMixed with false, so no await happens and GetResult returns an already
        /// finished result.
        /// </summary>
        public Stream GetFile(ImageType type) => GetFileMixed(type, false).GetAwaiter().GetResult();
        public Task<Stream> GetFileAsync(ImageType type) => GetFileMixed(type, true);

        /// <summary>
        /// Chooses the suffix for the requested format; PNG, for example, gives full_url plus
        /// "/png". Any value outside the three enum members throws ArgumentOutOfRangeException
        /// before a request is made.
        /// </summary>
        private async Task<Stream> GetFileMixed(ImageType type, bool asyn)
        {
            var url = full_url;
            switch (type)
            {
                case ImageType.JPG:
                    url += "/jpg";
                    break;
                case ImageType.PNG:
                    url += "/png";
                    break;
                case ImageType.GIF:
                    url += "/gif";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            WebRequest request = WebRequest.Create(url);
            MemoryStream mem = new MemoryStream();
            WebResponse rsp = asyn ? await request.GetResponseAsync() : request.GetResponse();

            // A null response stream returns an empty stream. Otherwise the body is copied and the
            // buffer rewound so reading starts at byte 0.
            using (var str = rsp.GetResponseStream())
            {
                if (str == null) return mem;
                if (asyn)
                    await str.CopyToAsync(mem);
                else
                    str.CopyTo(mem);
            }
            mem.Position = 0;

            return mem;
        }
    }
}
