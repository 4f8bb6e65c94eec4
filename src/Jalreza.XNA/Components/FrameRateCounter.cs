/*
 * Measures frames per second by counting Draw calls and, once a second of game time has built up
 * in Update, showing that count as white text over a black copy shifted two screen units, which
 * forms a drop shadow.
 */
using Jalreza.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Jalreza.XNA
{
	public class FrameRateCounter : DrawableGameComponent
	{
		ContentLoader _content;
		SpriteBatch _spriteBatch;
		SpriteFont _spriteFont;

		TimeSpan elapsedTime = TimeSpan.Zero;
		TimeSpan oneSecond = TimeSpan.FromSeconds(1);

		int _frameRate;
		int _frameCounter;

		Vector2 _positionFront;
		Vector2 _positionBack;

		public FrameRateCounter(JalrezaGame game)
			: base(game)
		{
			_content = game.Services.GetService<ContentLoader>();
			_spriteBatch = game.Services.GetService<SpriteBatch>();
			_spriteFont = _content.LoadFont(game.Font, Jalreza.Core.FontSize.Small, false);

			_positionFront = new Vector2(new ScreenUnit(32), new ScreenUnit(32));
			_positionBack = new Vector2(new ScreenUnit(34), new ScreenUnit(34));
		}

		public override void Update(GameTime gameTime)
		{
			if(!Enabled) return;

			elapsedTime += gameTime.ElapsedGameTime;

			if(elapsedTime > oneSecond)
			{
				// Subtracting rather than zeroing keeps the overshoot; for example, 1.02 s
				// accumulated leaves 0.02 s toward the next second.
				elapsedTime -= oneSecond;
				_frameRate = _frameCounter;
				_frameCounter = 0;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if(!Enabled) return;

			_frameCounter++;

			var fps = string.Format("FPS: {0}", _frameRate);

			// The black copy is drawn first so the white text lands on top of it.
			_spriteBatch.DrawString(_spriteFont, fps, _positionBack, Color.Black);
			_spriteBatch.DrawString(_spriteFont, fps, _positionFront, Color.White);
		}
	}
}
