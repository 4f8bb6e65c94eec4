using Jalreza.XNA;

namespace FuelAndFury
{
	//the first state: the element "Main"
	public class MainState : GameState
	{
		public MainState(JalrezaGame game) : base(game)
		{
		}

		public override void CreateComponents()
		{
			// the whole state is one element, read from the file named Main
			_mainGroup.Add(new ElementComponent(_game) { ElementFile = "Main" });
		}
	}
}
