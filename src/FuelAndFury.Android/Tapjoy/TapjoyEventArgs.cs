/*
 * Carries the currency amount reported by a CurrencyEarned event.
 */
using System;

namespace Jalreza.XNA
{
	public class TapjoyEventArgs : EventArgs
	{
		public int Amount { get; set; }
	}
}
