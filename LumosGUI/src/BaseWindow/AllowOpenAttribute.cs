/*
 * Attribute that attaches an EAllowOpen value to a class; it may appear once per class and is not
 * inherited by subclasses.
 */
using System;

namespace Lumos.GUI.BaseWindow
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class AllowOpenAttribute : Attribute
	{
		private readonly EAllowOpen allowOpen;

		public AllowOpenAttribute(EAllowOpen allowOpen)
		{
			this.allowOpen = allowOpen;
		}

		public EAllowOpen AllowOpen
		{
			get { return allowOpen; }
		}
	}
}
