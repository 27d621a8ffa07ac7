/*
 * Models an image record, builds new images from a file for upload, and downloads a chosen format
 * the same way Icon does. The file also holds the ImageType enum that selects the format and the
 * ImageOriginal model. Unlike Icon's stream constructor, this one closes the stream it is given,
 * and the path constructor delegates to it. Downloads append a format suffix to full_url and
 * return the whole response in a rewound MemoryStream.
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
    [Resource("/images")]
    public class Image : IDDFAPIDataObject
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

        [JsonProperty("image_originals")]
        public List<ImageOriginal> ImageOriginals { get; set; }

        #endregion

        private string _sourceUrl;
        public string SourceUrl
        {
            set { _sourceUrl = value; }
        }

        private readonly string _data;
        public string Data => _data;
        /// <summary>
        /// Example: base "B" and Id 9 give "B/images/9". If SourceUrl was never set, the base part
        /// is empty.
        /// </summary>
        private string full_url => _sourceUrl + typeof(Image).GetAttribute<ResourceAttribute>().Resource + "/" + Id.ToString();

        /// <summary>
        /// Reads all bytes as base64 and then closes the stream, so the caller must not use it
        /// afterwards. Tags are wrapped as Tag objects in array order, and a null array throws.
        /// </summary>
        public Image(FileStream imageStream, string[] tags)
        {
            _data = Convert.ToBase64String(imageStream.ReadAsBytes());
            imageStream.Close();
            Tags = new List<Tag>();
            foreach (var tag in tags)
            {
                Tags.Add(new Tag(tag));
            }
        }

        /// <summary>
        /// Opens the file and passes the stream to the stream constructor, which closes it.
        /// FileMode.Open throws if the file is missing.
        /// </summary>
        public Image(string imagePath, string[] tags) : this(new FileStream(imagePath, FileMode.Open), tags)
        {

        }

        /// <summary>
        /// Used by Json.NET when deserializing; Tags stays null until the JSON fills it.
        /// </summary>
        public Image()
        {

        }

        /// <summary>
        /// Runs GetFileMixed with false, so no await happens and GetResult returns an already
        /// finished result.
        /// </summary>
        public Stream GetFile(ImageType type) => GetFileMixed(type, false).GetAwaiter().GetResult();
        public Task<Stream> GetFileAsync(ImageType type) => GetFileMixed(type, true);

        /// <summary>
        /// Picks "/jpg", "/png" or "/gif" from the format. Any other enum value throws
        /// ArgumentOutOfRangeException before a request is made.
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

            using (var str = rsp.GetResponseStream())
            {
                // A null response stream returns an empty MemoryStream.
                if (str == null) return mem;
                if (asyn)
                    await str.CopyToAsync(mem);
                else
                    str.CopyTo(mem);
            }
            // Rewinds after the copy so the caller reads from byte 0.
            mem.Position = 0;

            return mem;
        }
    }

    /// <summary>
    /// Chooses the download format. Declared in the order JPG, PNG, GIF, the members have values 0,
    /// 1 and 2.
    /// </summary>
    public enum ImageType
    {
        JPG,
        PNG,
        GIF
    }

    /// <summary>
    /// Plain model of one original upload behind an Image. ImageId is kept as a string here, while
    /// Id and UserId are ints.
    /// </summary>
    public class ImageOriginal
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("image_id")]
        public string ImageId { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("mime_type")]
        public string MimeType { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
