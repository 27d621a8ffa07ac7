/*
 * Drives the DDF library client through a LibraryServer on loopback. The constructor adds the user
 * demo with password secret before starting the server, and creates a temporary folder; Dispose
 * disposes the server and deletes that folder. Most tests create vendors, devices, definitions,
 * icons, images, comments or mail through the client, then read them back through the client's own
 * getters. Some assertions also inspect the server's Requests log and Mails list, so they fix how
 * many HTTP calls the client makes, such as one POST /token per client or none for a cached list.
 * xUnit builds a new instance for each test, so no server, user or folder carries over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DDFAPIClient;
using DDFAPIClient.jsonModels;
using DDFServer;
using Xunit;

namespace Lumos.Tests.DDFClient
{
    // Each test runs the client against its own DDFServer stand-in on a free loopback port.
    public class DDFClientTests : IDisposable
    {
        /// <summary>
        /// The exact text uploaded as every definition's file here; the download test reads GetXml
        /// to the end and compares it with this string.
        /// </summary>
        private const string Xml = "<?xml version=\"1.0\"?>\n<device type=\"fixture\"><information><model>PAR 56</model></information></device>\n";
        /// <summary>
        /// Starts with the PNG file signature and adds four more bytes; the icon download test
        /// expects exactly these twelve bytes back.
        /// </summary>
        private static readonly byte[] Png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };

        /// <summary>
        /// Field initializers run before the constructor body, so _url is already set when the
        /// server is built from it.
        /// </summary>
        private readonly string _url = LibraryServer.FreeLoopbackUrl();
        private readonly LibraryServer _server;
        /// <summary>
        /// A GUID in the name gives each test instance its own folder; Dispose deletes it
        /// recursively along with icon.png and image.png.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ddfclient-" + Guid.NewGuid().ToString("N"));

        public DDFClientTests()
        {
            _server = new LibraryServer(_url);
            _server.AddUser("demo", "secret");
            _server.Start();
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The global:: prefix is needed because this code sits in namespace Lumos.Tests.DDFClient,
        /// where a bare DDFClient names that namespace rather than the client class. The default
        /// password matches the one registered in the constructor; any other gives a 401.
        /// </summary>
        private global::DDFAPIClient.DDFClient Client(string password = "secret")
        {
            return new global::DDFAPIClient.DDFClient(_url, new LoginInfo("demo", password, AccountType.SYMEFENForum));
        }

        /// <summary>
        /// The stream is closed when this method returns, so whatever Icon needs from the file has
        /// to be read in its constructor. The tag par is what the CreateObject test later reads
        /// back from the stored icon.
        /// </summary>
        private Icon PngIcon()
        {
            string path = Path.Combine(_dir, "icon.png");
            File.WriteAllBytes(path, Png);
            using (var stream = new FileStream(path, FileMode.Open))
                return new Icon(stream, new[] { "par" });
        }

        /// <summary>
        /// Every argument except the device and icons is fixed, so all definitions made here share
        /// the same XML, file name and mode 3ch, which GetDataSingle is checked against.
        /// </summary>
        private DDF NewDdf(Device device, List<IconType> icons = null)
        {
            return new DDF(device, 3, Xml, "par56.xml", "first try", "tester", "CC-BY", "3ch", icons);
        }

        [Fact]
        public void IsAvailableTellsARunningLibraryFromAnEmptyPort()
        {
            // A second free URL has nothing listening, so it gives false rather than an exception;
            // an ftp URL is rejected with UriFormatException instead of returning false.
            Assert.True(global::DDFAPIClient.DDFClient.IsAvailable(_url));
            Assert.False(global::DDFAPIClient.DDFClient.IsAvailable(LibraryServer.FreeLoopbackUrl()));
            Assert.Throws<UriFormatException>(() => global::DDFAPIClient.DDFClient.IsAvailable("ftp://127.0.0.1/"));
        }

        [Fact]
        public void GetDataListFiltersOnTheServerAndLaterServesFromTheCache()
        {
            var client = Client();
            client.CreateObject(new Vendor("Alpha"));
            client.CreateObject(new Vendor("Beta"));

            var filter = new Dictionary<string, string> { { "name", "Beta" } };
            var filtered = client.GetDataList<Vendor>(false, filter);
            Assert.Equal(new[] { "Beta" }, filtered.Select(v => v.name));

            // only a whole unfiltered list is served from the cache, and never for a filter
            Assert.Equal(new[] { "Alpha", "Beta" }, client.GetDataList<Vendor>(true).Select(v => v.name).OrderBy(n => n));
            Assert.Equal(new[] { "Beta" }, client.GetDataList<Vendor>(true, filter).Select(v => v.name));
            // The request count taken after the first cached call must be unchanged after the
            // second one, which shows that call was answered without contacting the server.
            int requests = _server.Requests.Count;
            Assert.Equal(new[] { "Alpha", "Beta" }, client.GetDataList<Vendor>(true).Select(v => v.name).OrderBy(n => n));
            Assert.Equal(requests, _server.Requests.Count);
            // Unlike the calls above there is no OrderBy here, so the list has to arrive with
            // Alpha before Beta, the order they were created in.
            Assert.Equal(new[] { "Alpha", "Beta" }, client.GetDataList<Vendor>().Select(v => v.name));
        }

        [Fact]
        public void GetDataSingleReturnsTheDdfWithDeviceAndVendorAndFailsOnAnUnknownId()
        {
            var client = Client();
            // CreateObject returns the new id of the definition; its nested device and vendor are
            // uploaded in the same call.
            int id = client.CreateObject(NewDdf(new Device("PAR 56", new Vendor("Example Lights"))));

            DDF ddf = client.GetDataSingle<DDF>(id);
            Assert.Equal(id, ddf.Id);
            Assert.Equal("3ch", ddf.Mode);
            Assert.Equal("PAR 56", ddf.Device.Name);
            Assert.Equal("Example Lights", ddf.Device.Vendor.name);

            // Only one definition exists, so id + 100 is unknown to the server; the exception
            // message has to carry the HTTP status 404.
            Exception e = Assert.ThrowsAny<Exception>(() => client.GetDataSingle<DDF>(id + 100));
            Assert.Contains("404", e.Message);
        }

        [Fact]
        public void CreateObjectUploadsVendorDeviceAndIconsFirstAndReusesAKnownDevice()
        {
            var client = Client();
            var first = NewDdf(new Device("PAR 56", new Vendor("Example Lights")), new List<IconType> { new IconType(PngIcon()) });
            int id = client.CreateObject(first);
            // Built from the same device name with 0 as its second argument; the later Single
            // check shows no second device is created for it.
            int second = client.CreateObject(NewDdf(new Device("PAR 56", 0)));
            // first.DeviceId is usable here only because CreateObject(first) wrote the uploaded
            // device's id back into that object.
            int third = client.CreateObject(new DDF(first.DeviceId, 3, Xml, "par56.xml", mode: "5ch"));

            // The icon's id is likewise written back into the object passed to CreateObject.
            Assert.NotEqual(0, first.Icons[0].Icon.Id);
            Device device = Assert.Single(client.GetDataList<Device>());
            Assert.Equal("Example Lights", device.Vendor.name);
            // Three definitions so far point at the single device, so its count is 3; the image
            // upload below runs after this check.
            Assert.Equal(3, device.Ddfs3Count);
            DDF stored = client.GetDataSingle<DDF>(id);
            Assert.Equal(first.Icons[0].Icon.Id, stored.Icons.Single().Icon.Id);
            Assert.Equal("par", stored.Icons[0].Icon.Tags.Single().Text);
            Assert.Equal(device.Id, client.GetDataSingle<DDF>(second).DeviceId);
            Assert.Equal("5ch", client.GetDataSingle<DDF>(third).Mode);

            // a new image is uploaded first and the definition points at it; the blocking call
            // also returns on a thread whose context runs nothing meanwhile (a busy UI thread)
            var withImage = Task.Factory.StartNew(() =>
            {
                // BusyContext drops every posted callback, so if CreateObject waited for a
                // continuation captured on this context it would never return and the 10 s Wait
                // below would fail.
                SynchronizationContext.SetSynchronizationContext(new BusyContext());
                string path = Path.Combine(_dir, "image.png");
                File.WriteAllBytes(path, Png);
                return client.CreateObject(new DDF(first.DeviceId, 3, Xml, "par56.xml", mode: "img", image: new Image(new FileStream(path, FileMode.Open), new string[0])));
            }, TaskCreationOptions.LongRunning);
            Assert.True(withImage.Wait(10000), "CreateObject does not return");
            // The ?? 0 turns a null ImageId into 0, so a definition stored without an image fails
            // NotEqual.
            Assert.NotEqual(0, client.GetDataSingle<DDF>(withImage.Result).ImageId ?? 0);
        }

        private class BusyContext : SynchronizationContext
        {
            /// <summary>
            /// Post discards the callback instead of queuing it; Send is not overridden, so the
            /// base class still runs it inline.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void UploadsFetchOneTokenAndKeepItWhileValid()
        {
            // A client built without login info is refused with ArgumentNullException when it
            // uploads; a wrong password reaches the server and comes back with 401 in the message.
            Assert.Throws<ArgumentNullException>(() => new global::DDFAPIClient.DDFClient(_url).CreateObject(new Vendor("Alpha")));
            Exception e = Assert.ThrowsAny<Exception>(() => Client("wrong").CreateObject(new Vendor("Alpha")));
            Assert.Contains("401", e.Message);

            // Token requests are counted after the failed logins above, so only the new client's
            // requests add to the total: two uploads by one client must add exactly one POST
            // /token.
            int logins = _server.Requests.Count(r => r == "POST /token");
            var client = Client();
            client.CreateObject(new Vendor("Alpha"));
            client.CreateObject(new Vendor("Beta"));
            Assert.Equal(logins + 1, _server.Requests.Count(r => r == "POST /token"));
        }

        [Fact]
        public void SendMailDeliversSenderSubjectAndText()
        {
            Client().SendMail(new Mail("me@example.org", "Missing fixture", "Please add the PAR 64."));

            var mail = Assert.Single(_server.Mails);
            Assert.Equal("me@example.org", (string)mail["from"]);
            Assert.Equal("Missing fixture", (string)mail["subject"]);
            Assert.Equal("Please add the PAR 64.", (string)mail["text"]);
            // demo is the only user added in the constructor, and the mail is expected to carry it
            // as user id 1.
            Assert.Equal(1, (int)mail["user_id"]);
        }

        [Fact]
        public void DownloadsGiveTheUploadedFileZipAndIcon()
        {
            var client = Client();
            int id = client.CreateObject(NewDdf(new Device("PAR 56", new Vendor("Example Lights")), new List<IconType> { new IconType(PngIcon()) }));
            DDF ddf = client.GetDataSingle<DDF>(id);

            // GetXml returns the uploaded file itself; reading it to the end must give Xml
            // unchanged.
            using (var reader = new StreamReader(ddf.GetXml()))
                Assert.Equal(Xml, reader.ReadToEnd());
            var zip = new MemoryStream();
            // Result blocks until the zip download finishes; a ZIP archive begins with the bytes
            // PK, which is all that is checked.
            ddf.GetZipAsync().Result.CopyTo(zip);
            Assert.Equal("PK", Encoding.ASCII.GetString(zip.ToArray(), 0, 2));
            var icon = new MemoryStream();
            ddf.Icons[0].Icon.GetFile(ImageType.PNG).CopyTo(icon);
            // The icon fetched as PNG must equal the twelve bytes written by PngIcon, so it is
            // stored and served unconverted.
            Assert.Equal(Png, icon.ToArray());
        }

        [Fact]
        public void CommentsCreatedForADdfComeBackFromIt()
        {
            var client = Client();
            int id = client.CreateObject(NewDdf(new Device("PAR 56", new Vendor("Example Lights"))));
            // A freshly created definition has no comments, so the single comment found below can
            // only come from the CreateObject call in between.
            Assert.Empty(client.GetDataSingle<DDF>(id).GetComments());

            client.CreateObject(new Comment(id, "Works with firmware 2"));

            // A new client reads the definition, so the comment cannot come from anything the
            // first client cached.
            DDF ddf = Client().GetDataSingle<DDF>(id);
            Comment comment = Assert.Single(ddf.GetComments());
            Assert.Equal("Works with firmware 2", comment.Text);
            Assert.Equal(id, comment.DdfId);
        }
    }
}
