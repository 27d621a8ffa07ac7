using System;
using LumosLIB.Kernel.Scene.Fanning;

namespace LumosControls.Controls
{
	/// <summary>The numeric fanned value a control was changed to.</summary>
	public class NumericFannedEventArgs : EventArgs
	{
		public NumericFannedEventArgs(NumericFannedValue value)
		{
			Value = value;
		}

		public NumericFannedValue Value { get; private set; }
	}
}
