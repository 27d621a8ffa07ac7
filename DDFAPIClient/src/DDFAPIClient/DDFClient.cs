/*
 * Wraps a REST API reached over HTTP or HTTPS through RestSharp, reading lists and single objects,
 * creating objects and sending mail. Each public operation has a blocking and an async form. Both
 * call one private "Mixed" method whose bool picks Execute or awaited ExecuteAsync, and the
 * blocking form waits with GetAwaiter().GetResult(). Reads are GET requests to the path in the
 * type's ResourceAttribute; the objects are stamped with the base URL and cached in memory. Writes
 * POST JSON with a bearer token fetched on first use from /token and reused while valid, and every
 * response goes through CheckResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Web;
using DDFAPIClient.jsonModels;
using RestSharp;
using RestSharp.Extensions;
using ServicePointManager = System.Net.ServicePointManager;

namespace DDFAPIClient
{
    public class DDFClient
    {
        private const string TokenRessources = "/token";
        private const string MailRessource = "/mail";

        private readonly RestClient _client;
        /// <summary>
        /// Stays null until the first write or mail. It is refetched whenever TokenValid reports
        /// false.
        /// </summary>
        private TokenInfo _token;
        /// <summary>
        /// May be null. It is needed only when a token must be fetched, and AddLoginInfo can supply
        /// it later.
        /// </summary>
        private LoginInfo _login;

        /// <summary>
        /// Holds two kinds of entries: objects keyed by short type name plus id (for example
        /// "Device42"), and a marker keyed by the type's full name, stored as true, meaning the
        /// whole unfiltered list was fetched.
        /// </summary>
        private readonly MemoryCache cache;
        /// <summary>
        /// One policy is shared by every insert, and its absolute deadline is computed once in the
        /// constructor. All entries therefore expire two hours after the client was built, not two
        /// hours after they were added.
        /// </summary>
        private readonly CacheItemPolicy cachePolicy;

        public readonly List<Symefen3Version> Symefen3Versions;


        public DDFClient(string baseUrl, LoginInfo login)
        {
            _login = login;

            Uri url = new Uri(baseUrl);

            if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
            {
                throw new UriFormatException(
                    $"Check if your base_url is a valid http or https Site!\r\nCurrent UriScheme: {url.Scheme}");
            }

            _client = new RestClient(url);
            // ServicePointManager is static, so this sets TLS 1.2 for the whole process, not just
            // this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            cache = new MemoryCache("ddfapiclient");
            cachePolicy = new CacheItemPolicy {AbsoluteExpiration = new DateTimeOffset(DateTime.Now + TimeSpan.FromHours(2))};
        }

        public DDFClient(string baseUrl) : this(baseUrl, null)
        {

        }

        /// <summary>
        /// Replaces the credentials, but a token already held keeps being used until it stops being
        /// valid.
        /// </summary>
        public void AddLoginInfo(LoginInfo login)
        {
            _login = login;
        }

        public static bool IsAvailable(string url)
        {
            return IsAvailableMixed(url, false).GetAwaiter().GetResult();
        }

        public static Task<bool> IsAvailableAsync(string url)
        {
            return IsAvailableMixed(url, true);
        }

        /// <summary>
        /// Returns true only for a 200 response. Any exception, including WebRequest's WebException
        /// for error statuses or a timeout, yields false. A bad scheme throws before the try block,
        /// so it is not turned into false.
        /// </summary>
        private static async Task<bool> IsAvailableMixed(string url, bool asyn)
        {
            Uri link = new Uri(url);

            if (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps)
            {
                throw new UriFormatException(
                    $"Check if your base_url is a valid http or https Site!\r\nCurrent UriScheme: {link.Scheme}");
            }

            WebResponse response = null;

            try
            {
                WebRequest request = WebRequest.Create(link);
                request.Timeout = 2000;
                response = asyn ? await request.GetResponseAsync() : request.GetResponse();

                // Another success code such as 204 still gives false.
                return ((HttpWebResponse) response).StatusCode == HttpStatusCode.OK ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                response?.Close();
            }
        }

        public IEnumerable<T> GetDataList<T>(bool fromCache = false, Dictionary<string, string> filters = null) where T : IDDFAPIDataObject
        {
            return GetDataListMixed<T>(false, fromCache, filters).GetAwaiter().GetResult();
        }

        public Task<IEnumerable<T>> GetDataListAsync<T>(bool fromCache = false, Dictionary<string, string> filters = null) where T : IDDFAPIDataObject
        {
            return GetDataListMixed<T>(true, fromCache, filters);
        }

        private async Task<IEnumerable<T>> GetDataListMixed<T>(bool asyn, bool fromCache = false, Dictionary<string, string> filters = null)
            where T : IDDFAPIDataObject
        {
            // The cache serves a list only after the whole unfiltered list was fetched.
            if (fromCache && filters == null && cache.Contains(typeof(T).FullName))
            {
                // Marker entries hold a bool, so the "is T" test excludes them and leaves only
                // cached objects whose key contains the type name. If none match, the code falls
                // through to a fresh request.
                IEnumerable<KeyValuePair<string, object>> result =
                    cache.Where(p => p.Key.Contains(typeof(T).Name) && p.Value is T);

                if (result.Any())
                {
                    List<T> convertedResult = new List<T>();

                    foreach (KeyValuePair<string, object> keyValuePair in result)
                    {
                        convertedResult.Add((T) keyValuePair.Value);
                    }

                    return convertedResult;
                }
            }

            // Types without this attribute have no endpoint, so the request is never built.
            ResourceAttribute attr = typeof(T).GetAttribute<ResourceAttribute>();
            if (attr == null)
            {
                throw new ArgumentNullException(typeof(T) + " does not contain a RessourceAttribute");
            }

            // RootElement tells the deserializer to read the list from the response's "data"
            // element.
            RestRequest request = new RestRequest
            {
                RootElement = "data",
                Method = Method.GET,
                Resource = attr.Resource
            };

            if (filters != null)
            {
                foreach (KeyValuePair<string, string> pair in filters)
                {
                    // Filters go into the query string. Filtered results are cached per object,
                    // but the full-list marker is not set, so a filtered fetch never makes a later
                    // cached read look complete.
                    request.AddParameter(pair.Key, pair.Value, ParameterType.QueryString);
                }
            }

            IRestResponse<List<T>> response = asyn
                ? await _client.ExecuteAsync<List<T>>(request)
                : _client.Execute<List<T>>(request);

            CheckResponse(response, HttpStatusCode.OK);

            foreach (T item in response.Data)
            {
                item.SourceUrl = _client.BaseUrl.ToString();
            }


            foreach (T item in response.Data)
            {
                // AddOrGetExisting leaves an earlier entry with the same key in place. The
                // returned list still holds the freshly fetched objects, while the cache keeps the
                // older copy.
                cache.AddOrGetExisting(new CacheItem($"{typeof(T).Name}{item.Id}", item), cachePolicy);
            }

            if (filters == null)
                cache.Set(typeof(T).FullName, true, cachePolicy);

            return response.Data;
        }

        public T GetDataSingle<T>(int id) where T : IDDFAPIDataObject
        {
            return GetDataSingleMixed<T>(id, false).GetAwaiter().GetResult();
        }

        public Task<T> GetDataSingleAsync<T>(int id) where T : IDDFAPIDataObject
        {
            return GetDataSingleMixed<T>(id, true);
        }

        private async Task<T> GetDataSingleMixed<T>(int id, bool asyn) where T : IDDFAPIDataObject
        {
            // Single reads use any cached object of that key, whether it came from a list fetch or
            // an earlier single fetch; the full-list marker is not needed.
            CacheItem cachedDataObject = cache.GetCacheItem($"{typeof(T).Name}{id}");

            if (cachedDataObject != null)
            {
                return (T) cachedDataObject.Value;
            }

            ResourceAttribute attr = typeof(T).GetAttribute<ResourceAttribute>();

            RestRequest request = new RestRequest
            {
                RootElement = "data",
                Method = Method.GET
            };

            if (attr == null)
            {
                throw new ArgumentNullException(typeof(T) + " does not contain a RessourceAttribute");
            }

            // With the resource "/devices" and id 5, the path becomes "/devices/5". The answer is
            // still deserialized as a list, and its first element is returned and cached.
            request.Resource = $"{attr.Resource}/{id}";
            IRestResponse<List<T>> response = asyn ? await _client.ExecuteAsync<List<T>>(request) 
                : _client.Execute<List<T>>(request);

            CheckResponse(response, HttpStatusCode.OK);

            foreach (T item in response.Data)
            {
                item.SourceUrl = _client.BaseUrl.ToString();
            }


            cache.AddOrGetExisting(new CacheItem($"{typeof(T).Name}{response.Data[0].Id}", response.Data[0]), cachePolicy);
            return response.Data[0];
        }
        

        public int CreateObject(IDDFAPIDataObject apiobject)
        {
            return CreateObjectMixed(apiobject, false).GetAwaiter().GetResult();
        }

        public Task<int> CreateObjectAsync(IDDFAPIDataObject apiobject)
        {
            return CreateObjectMixed(apiobject, true);
        }


        private async Task<int> CreateObjectMixed(IDDFAPIDataObject apiobject, bool asyn)
        {
            string ressource = apiobject.GetType().GetAttribute<ResourceAttribute>().Resource;

            int retVal = 0;

            // A resource not listed in any case sends no request and returns 0.
            switch (ressource)
            {
                case "/ddfs":

                    DDF upload_ddf = apiobject as DDF;

                    // Uses the default fromCache false, so every DDF upload fetches the full
                    // device list first to match by name.
                    IEnumerable<Device> devices = asyn ? await GetDataListAsync<Device>() : GetDataList<Device>();

                    // If DeviceId is 0 and no device has the same name, the device is created
                    // first, which also uploads its vendor. If DeviceId is 0 and a match exists,
                    // its id is reused. A nonzero DeviceId is kept as given.
                    if (upload_ddf.DeviceId == 0 && devices.Count(c => c.Name == upload_ddf.Device.Name) == 0)
                    {
                        upload_ddf.DeviceId = asyn ? await CreateObjectAsync(upload_ddf.Device) : CreateObject(upload_ddf.Device);
                    }
                    else if (upload_ddf.DeviceId == 0)
                    {
                        upload_ddf.DeviceId = devices.First(c => c.Name == upload_ddf.Device.Name).Id;
                    }


                    foreach (IconType icon in upload_ddf.Icons)
                    {
                        if (icon.Icon.Id == 0)
                        {
                            // The new id is written back onto the icon object itself, so the DDF
                            // body serialized afterwards carries it.
                            icon.Icon.Id = asyn ? await CreateObjectAsync(icon.Icon) : CreateObject(icon.Icon);
                        }
                    }

                    if (upload_ddf.Image != null)
                    {
                        if (upload_ddf.Image.Id == 0)
                        {
                            // For the image only ImageId on the DDF is set; Image.Id stays 0.
                            upload_ddf.ImageId = asyn ? await CreateObjectAsync(upload_ddf.Image) : CreateObject(upload_ddf.Image);
                        }
                    }
                    
                    retVal = asyn ? await UploadDataAsync(upload_ddf) : UploadData(upload_ddf);
                    break;

                case "/devices":

                    Device upload_device = apiobject as Device;

                    if (upload_device.Vendor != null)
                    {
                        // Unlike icons and images, the vendor is uploaded whenever it is present,
                        // with no check of an existing id.
                        upload_device.VendorId = asyn ? await CreateObjectAsync(upload_device.Vendor) : CreateObject(upload_device.Vendor);
                        
                    }
                    
                    retVal = asyn ? await UploadDataAsync(upload_device) : UploadData(upload_device);
                    break;

                case "/icons":
                case "/tags":
                case "/comments":
                case "/images":
                case "/vendors":
                    retVal = asyn ? await UploadDataAsync(apiobject) : UploadData(apiobject);
                    break;
            }

            return retVal;
        }

        public void SendMail(Mail mail)
        {
            SendMailMixed(mail, false).GetAwaiter().GetResult();
        }

        public Task SendMailAsync(Mail mail)
        {
            return SendMailMixed(mail, true);
        }

        private async Task SendMailMixed(Mail mail, bool asyn)
        {
            // The mail endpoint answers 200, not 201, so CheckResponse is called with OK.
            RestRequest request = new RestRequest(MailRessource, Method.POST);
            request.AddJsonBody(mail);

            if (_token == null || !_token.TokenValid())
            {
                _token = asyn ? await GetTokenAsync() : GetToken();
            }

            request.AddHeader("Authorization", _token.ToBearerToken());

            IRestResponse response = asyn ? await _client.ExecuteAsync(request) : _client.Execute(request);

            CheckResponse(response, HttpStatusCode.OK);
        }

        /// <summary>
        /// A transport failure rethrows RestSharp's stored exception. A completed request with
        /// another status throws HttpException carrying the numeric code and the body; for example,
        /// expecting 201 and receiving 200 throws.
        /// </summary>
        private void CheckResponse(IRestResponse response, HttpStatusCode expectedHttpStatus)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw response.ErrorException;
            }

            if (response.StatusCode != expectedHttpStatus)
            {
                throw new HttpException(
                    $"Unexpected HTTP-Status.\r\nHTTP-Statuscode: {(int) response.StatusCode} - {response.StatusCode}\r\n {response.Content}");
            }
        }


        private TokenInfo GetToken()
        {
            return GetTokenMixed(false).GetAwaiter().GetResult();
        }
        private Task<TokenInfo> GetTokenAsync()
        {
            return GetTokenMixed(true);
        }

        /// <summary>
        /// POSTs the login as JSON to /token and reads the TokenInfo from the "data" element.
        /// Without login info it throws before any request is made.
        /// </summary>
        private async Task<TokenInfo> GetTokenMixed(bool asyn)
        {
            if (_login == null)
            {
                throw new ArgumentNullException("LoginInfo", "DDFClient does not contain Login-Information.");
            }

            RestRequest request = new RestRequest
            {
                Resource = TokenRessources,
                Method = Method.POST,
                RootElement = "data"
            };

            request.AddJsonBody(_login);

            IRestResponse<TokenInfo> response = asyn ? await _client.ExecuteAsync<TokenInfo>(request) 
                : _client.Execute<TokenInfo>(request);

            CheckResponse(response, HttpStatusCode.OK);

            return response.Data;
        }



        private int UploadData(IDDFAPIDataObject apiobject)
        {
            return UploadDataMixed(apiobject, false).GetAwaiter().GetResult();
        }

        private Task<int> UploadDataAsync(IDDFAPIDataObject apiobject)
        {
            return UploadDataMixed(apiobject, true);
        }

        private async Task<int> UploadDataMixed(IDDFAPIDataObject apiobject, bool asyn)
        {
            string ressource = apiobject.GetType().GetAttribute<ResourceAttribute>().Resource;

            RestRequest request = new RestRequest(ressource, Method.POST);
            request.AddJsonBody(apiobject);

            if (_token == null || !_token.TokenValid())
            {
                _token = asyn ? await GetTokenAsync() : GetToken();
            }

            request.AddHeader("Authorization", _token.ToBearerToken());

            IRestResponse response = asyn ? await _client.ExecuteAsync(request) : _client.Execute(request);

            CheckResponse(response, HttpStatusCode.Created);

            return int.Parse((response.Headers.First(c => c?.Name == "Location").Value as string).Split('/').Last());
        }
    }
}
