/*
 * Wraps an image resource name in a small class that compares by name and converts explicitly to
 * and from string, mapping null to null in both directions.
 */
using System;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>The image (resource name) shown for a device or group.</summary>
    [Serializable]
    public class DeviceImage : IEquatable<DeviceImage>
    {
        /// <summary>
        /// This is a shared instance, but compare it with Equals and not by reference, because a
        /// deserialized copy is a new object with the same name.
        /// </summary>
        public static readonly DeviceImage DEFAULT = new DeviceImage("default");

        public DeviceImage(string imageName)
        {
            ImageName = imageName;
        }

        public string ImageName { get; private set; }

        public static explicit operator string(DeviceImage image) { return image == null ? null : image.ImageName; }

        public static explicit operator DeviceImage(string imageName) { return imageName == null ? null : new DeviceImage(imageName); }

        public bool Equals(DeviceImage other) { return other != null && ImageName == other.ImageName; }

        public override bool Equals(object obj) { return Equals(obj as DeviceImage); }

        /// <summary>
        /// Hashes the name so that it agrees with Equals; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode() { return ImageName == null ? 0 : ImageName.GetHashCode(); }

        public override string ToString() { return ImageName; }
    }
}
