using System;

namespace FTD2XX_NET
{
    /// <summary>
    /// Basic Information for FTDI Devices
    /// </summary>
    [Serializable]
    public class FTDIDeviceMetadata
    {
        /// <summary>
        /// Device Serial
        /// </summary>
        public readonly string Serial;
        /// <summary>
        /// Cleaned copy of Serial with CR and LF removed and whitespace trimmed; null or empty
        /// input is kept as is.
        /// </summary>
        public readonly string _serialClean;
        /// <summary>
        /// Device Description
        /// </summary>
        public readonly string Description;
        public readonly string _descriptionClean;
        /// <summary>
        /// Location ID of Device
        /// </summary>
        public readonly uint LocationID;
        /// <summary>
        /// Whether the device is occupied
        /// </summary>
        public readonly bool Open;


        /// <summary>
        /// Initialize the FTDIDeviceMetadata
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="description"></param>
        /// <param name="locactionId"></param>
        /// <param name="open"></param>
        public FTDIDeviceMetadata(string serial, string description, uint locactionId, bool open)
        {
            Serial = serial;
            // Both raw and cleaned forms are kept so ToString can print the cleaned one while
            // Serial still matches what the device reported.
            _serialClean = CleanString(serial);
            Description = description;
            _descriptionClean = CleanString(description);
            LocationID = locactionId;
            Open = open;
        }

        /// <summary>
        /// Printable Version.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Falls back from serial to description to location ID, so a device with blank strings
            // still gets a printable label.
            if (string.IsNullOrEmpty(_serialClean))
            {
                if (string.IsNullOrEmpty(_descriptionClean))
                    return LocationID.ToString();
                return _descriptionClean + " [" + LocationID + "]";
            }
            return _descriptionClean + " [" + _serialClean + "]";
        }

        /// <summary>
        /// Clean a String provided by the device interface
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string CleanString(string str)
        {
            // Null and empty pass through unchanged, so callers must still handle a null result.
            return string.IsNullOrEmpty(str) ? str : str.Replace("\n", string.Empty).Replace("\r", string.Empty).Trim();
        }
    }
}
