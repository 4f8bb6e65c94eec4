using Jalreza.XNA;

namespace FuelAndFury
{
	//names the app's sprite sheets, Assets/Data/Sheet.bin
	public class FuelAndFuryContentLoader : ContentLoader
	{
		public FuelAndFuryContentLoader(JalrezaGame game) : base(game)
		{
			// each entry is a sheet name with no folder or extension
			_sheetsToLoad.Add("Sheet");
		}
	}
}
