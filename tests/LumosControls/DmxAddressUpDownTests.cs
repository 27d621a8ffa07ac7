using LumosControls.Controls;
using org.symefen.lumos.Kernel.Devices;
using Xunit;

namespace Lumos.Tests.LumosControls
{
	public class DmxAddressUpDownTests
	{
		private class TestUpDown : DmxAddressUpDown
		{
			public void Type(string text)
			{
				Text = text;
				ValidateEditText();
			}
		}

		[Fact]
		public void TypedUniverseAddressBecomesTheStartAddress()
		{
			// NewDevice2 reads the start address of new devices from Value.
			using (var upDown = new TestUpDown()) {
				upDown.Type("2.1");
				Assert.Equal(513, upDown.Value.Value);
				Assert.Equal("2.1", upDown.Text);
				upDown.Type("17");
				Assert.Equal(17, upDown.Value.Value);
				Assert.Equal("17", upDown.Text);
				// text that is no address keeps the last one
				upDown.Type("x");
				Assert.Equal(17, upDown.Value.Value);
				upDown.Value = DMXAddress.FromInt(600);
				Assert.Equal(600, upDown.Value.Value);
			}
		}
	}
}
