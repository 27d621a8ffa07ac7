using System;
using System.Globalization;
using org.symefen.lumos.Kernel.Devices;

namespace LumosControls.Controls
{
	/// <summary>
	/// An up-down box for a DMX start address. The text takes an absolute address ("513") or
	/// universe.channel ("2.1"); the arrows step the absolute address, and the text keeps the form
	/// last typed.
	/// </summary>
	public class DmxAddressUpDown : LumosNumericUpDown
	{
		private bool universeBased;

		public DmxAddressUpDown()
		{
			Minimum = 1;
			Maximum = DMXAddress.MaxAddress;
			base.Value = 1;
		}

		public new DMXAddress Value
		{
			get { return DMXAddress.FromInt((int)Math.Max(1m, base.Value)); }
			set
			{
				universeBased = value.IsUniverseBased ?? universeBased;
				int address = Math.Max(1, value.Value);
				base.Value = Math.Max(Minimum, Math.Min(Maximum, address));
				UpdateEditText();
			}
		}

		protected override void ValidateEditText()
		{
			DMXAddress typed;
			if (DMXAddress.TryFromStringSingle(Text, out typed)) {
				universeBased = typed.IsUniverseBased ?? false;
				base.Value = Math.Max(Minimum, Math.Min(Maximum, typed.Value));
			}
			UserEdit = false;
			UpdateEditText();
		}

		protected override void UpdateEditText()
		{
			int address = (int)base.Value;
			Text = universeBased && address >= 1
				? DMXAddress.FromInt(address).ToString("U")
				: address.ToString(CultureInfo.InvariantCulture);
		}
	}
}
