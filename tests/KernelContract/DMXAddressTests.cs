/*
 * Pins the text forms of DMXAddress: "universe.channel" and absolute numbers name the same address
 * at 512 channels per universe, invalid text is refused, and address lists keep their order.
 */
using System.Linq;
using org.symefen.lumos.Kernel.Devices;
using Xunit;

namespace Lumos.Tests.KernelContract
{
    public class DMXAddressTests
    {
        [Fact]
        public void UniverseAndAbsoluteFormsNameTheSameAddress()
        {
            var a = DMXAddress.FromStringSingle("2.1");
            // Traced: (2 - 1) * 512 + 1 = 513.
            Assert.Equal(513, a.Value);
            Assert.True(a.IsUniverseBased);
            Assert.Equal("513", a.ToString("A"));
            Assert.Equal("2.1", DMXAddress.FromInt(513).ToString("U"));
            Assert.Equal(a, DMXAddress.FromStringSingle("513"));
        }

        /// <summary>
        /// Rejected: 0 is below the first channel, 513 is past the 512 channels of a universe,
        /// universe 17 is out of range, and text that is not a number fails.
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("1.513")]
        [InlineData("17.1")]
        [InlineData("abc")]
        [InlineData("")]
        public void OutOfRangeOrMalformedTextIsRejected(string text)
        {
            DMXAddress a;
            Assert.False(DMXAddress.TryFromStringSingle(text, out a));
        }

        [Fact]
        public void SeveralStartAddressesAreReadInOrder()
        {
            DMXAddress a;
            Assert.True(DMXAddress.TryFromString("1.10, 600", out a));
            Assert.Equal(new[] { 10, 600 }, a.Adresses.ToArray());
            // 600 - 512 = 88, so 600 is written as channel 88 of universe 2.
            Assert.Equal("1.10,2.88", a.ToString("U"));
            Assert.False(DMXAddress.TryFromString("1,x", out a));
        }

        [Fact]
        public void SplitGivesZeroBasedUniverseAndOneBasedChannel()
        {
            int universe, value;
            // 1024 is the last channel of the second universe: universe index 1, channel 512.
            DMXAddress.SplitAddressInAddressAndUniverse(1024, out universe, out value);
            Assert.Equal(1, universe);
            Assert.Equal(512, value);
        }
    }
}
