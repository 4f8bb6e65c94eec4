/*
 * Ad kinds as combinable flags, for example Banner | Rewarded = 5.
 */
using System;

namespace Jalreza.XNA
{
	[Flags]
	public enum AdType
	{
		Banner = 1,
		Fullscreen = 2,
		Rewarded = 4
	}

	public enum Platform
	{
		Android,
		iOS
	}
}
