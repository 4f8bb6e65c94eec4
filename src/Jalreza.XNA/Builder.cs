using Jalreza.Core;

namespace Jalreza.XNA
{
	//creates and sets up the components of an ElementComponent's children
	public class Builder
	{
		protected JalrezaGame _game;

		public Builder(JalrezaGame game)
		{
			_game = game;
		}

		public SpriteComponent CreateSpriteComponent(Sprite sprite, ElementComponent parent, bool ignoreAnimation)
		{
			var spriteComponent = new SpriteComponent(_game, sprite, parent) { IgnoreAnimation = ignoreAnimation };
			// every factory runs Setup before returning, so callers get a component that is ready
			// to draw
			spriteComponent.Setup();
			return spriteComponent;
		}

		//the child's Element is loaded from its ElementFile when it is set up
		public ElementComponent CreateElementComponent(ChildElement childElement, ElementComponent parent)
		{
			// these properties have to be set before Setup, which reads them
			var elementComponent = new ElementComponent(_game)
			{
				ChildElement = childElement,
				ParentElement = parent,
				ElementFile = childElement.ElementFile
			};
			elementComponent.Setup();
			return elementComponent;
		}

		public TextObjectComponent CreateTextComponent(TextObject textObject, ElementComponent parent)
		{
			// Setup reads TextObject, and the geometry it works out depends on ParentElement, so
			// both are set first
			var textComponent = new TextObjectComponent(_game) { TextObject = textObject, ParentElement = parent };
			textComponent.Setup();
			return textComponent;
		}
	}
}
