/*
 * Loads binary content from the app's bundled Android assets by appending .bin to the name and
 * combining it with the loader's Directory.
 */
using System;
using Jalreza.Core;
using System.IO;
using Android.Content;
using Android.Content.Res;

namespace BattlePillars.Droid
{
	public class AndroidBinaryLoader : Jalreza.Core.Conversion.BinaryLoader
	{
		public AndroidBinaryLoader (Object game) : base(game)
		{
		}

		protected override Stream GetStream(string file)
		{
			return Microsoft.Xna.Framework.Game.Activity.Assets.Open(Path.Combine(Directory, file+".bin"));
        }
	}
}
