using System;

namespace LumosLIB.Kernel.Devices
{
    /// <summary>Where a device definition (DDF) comes from.</summary>
    public enum EDDFSource
    {
        /// <summary>Shipped with the program.</summary>
        INSTALLED,
        /// <summary>Installed into the project.</summary>
        PROJECTINSTALLED,
        /// <summary>Added by the user.</summary>
        USER
    }

    /// <summary>A device type that can be created: the data of its device definition.</summary>
    [Serializable]
    public class DeviceMetadata
    {
        public DeviceMetadata(string vendor, string model, string mode, int dmxAddressCount, string xmlFile, EDDFSource source, string comment = null)
        {
            Vendor = vendor;
            Model = model;
            Mode = mode;
            DMXAddressCount = dmxAddressCount;
            XmlFile = xmlFile;
            DDFSource = source;
            Comment = comment;
        }

        public string Vendor { get; private set; }
        public string Model { get; private set; }
        public string Mode { get; private set; }
        public string Comment { get; private set; }
        public int DMXAddressCount { get; private set; }
        /// <summary>File of the device definition.</summary>
        public string XmlFile { get; private set; }
        public EDDFSource DDFSource { get; private set; }
        /// <summary>True if the device type is a sub device (part of another device).</summary>
        public bool SubDevice { get; set; }

        /// <summary>"Vendor Model (Mode)".</summary>
        public string ToDisplayString()
        {
            return string.IsNullOrEmpty(Mode) ? Vendor + " " + Model : Vendor + " " + Model + " (" + Mode + ")";
        }

        /// <summary>The data as lines "label: value"; <paramref name="translate"/> translates the labels.</summary>
        public string ToDisplayString(Func<string, string> translate)
        {
            Func<string, string> t = translate ?? (c => c);
            var sb = new System.Text.StringBuilder();
            Action<string, object> line = (label, value) =>
            {
                if (value != null && value.ToString().Length > 0)
                    sb.Append(t(label)).Append(": ").Append(value).Append(Environment.NewLine);
            };
            line("Vendor", Vendor);
            line("Model", Model);
            line("Mode", Mode);
            line("DMX Channels", DMXAddressCount);
            line("Source", DDFSource);
            line("File", XmlFile);
            line("Comment", Comment);
            return sb.ToString().TrimEnd();
        }

        public override string ToString()
        {
            return ToDisplayString();
        }
    }
}
