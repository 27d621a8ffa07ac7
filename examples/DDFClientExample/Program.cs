// Example of the DDF library client: log in, create a DDF with its device and vendor, list and filter, download the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DDFAPIClient;
using DDFAPIClient.jsonModels;

namespace DDFClientExample
{
    public static class Program
    {
        /// <summary>DDFClientExample.exe base-URL username password</summary>
        public static int Main(string[] args)
        {
            // All three arguments are needed. A missing one prints the usage and exits with 1
            // before any request.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: DDFClientExample.exe http://127.0.0.1:<port>/ username password");
                return 1;
            }
            string url = args[0];
            // IsAvailable is only reported; the example carries on even when it is false.
            Console.WriteLine("library available: " + DDFClient.IsAvailable(url));

            // The login uses the forum account type with the given user name and password.
            var client = new DDFClient(url, new LoginInfo(args[1], args[2], AccountType.SYMEFENForum));
            var device = new Device("PAR 56 RGB", new Vendor("Example Lights"));
            string xml = "<?xml version=\"1.0\"?>\n<device type=\"fixture\" dmxaddresscount=\"3\"><information><model>PAR 56 RGB</model></information></device>\n";
            var upload = new DDF(device, 3, xml, "par56_rgb.xml", "3 channel mode", "example", "CC-BY", "3ch");
            // CreateObject returns the new DDF's id, which GetDataSingle uses below to fetch the
            // same DDF back.
            int id = client.CreateObject(upload);
            Console.WriteLine($"created DDF {id} (device {upload.DeviceId}, vendor {device.VendorId})");

            foreach (DDF ddf in client.GetDataList<DDF>())
                Console.WriteLine($"  DDF {ddf.Id}: {ddf.Device.Vendor.name} {ddf.Device.Name} [{ddf.Mode}] {ddf.NiceFilename}");
            // The filter limits the device list to the DDF's vendor, passing the vendor id as a
            // string.
            var filter = new Dictionary<string, string> { { "vendor_id", device.VendorId.ToString() } };
            Console.WriteLine("devices of the vendor: " + string.Join(", ", client.GetDataList<Device>(false, filter).Select(d => d.Name)));

            DDF created = client.GetDataSingle<DDF>(id);
            // The downloaded file's text is read to the end and printed under its Filename.
            using (var reader = new StreamReader(created.GetXml()))
                Console.WriteLine("downloaded " + created.Filename + ":\n" + reader.ReadToEnd());
            return 0;
        }
    }
}
