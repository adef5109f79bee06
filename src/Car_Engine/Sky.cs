/*
 * Draws the sky backdrop. It clears the screen to a blue and stretches a gradient texture over the
 * viewport, shifted by the view's forward Z. When the track's sun is in front of the camera, it
 * also draws a reddish glow and the sun disk at the sun's screen point. The textures are loaded
 * once from the content manager in the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
	public class Sky
	{
		Texture2D Sun, Sun_Oriol, Gradient;
		SpriteBatch SpriteBatch;
		GraphicsDevice GraphicsDevice;
		
		public Sky(SpriteBatch _SpriteBatch, ContentManager _Content)
		{
			Sun = _Content.Load<Texture2D>("Sun");
			Sun_Oriol = _Content.Load<Texture2D>("Sun_Oriol");
			Gradient = _Content.Load<Texture2D>("Gradient");
			
			SpriteBatch = _SpriteBatch;
			GraphicsDevice = SpriteBatch.GraphicsDevice;
		}

		public void Draw(Matrix _View, Track _Track)
		{
			SpriteBatch.GraphicsDevice.Clear(new Color(81, 131, 201));
			// TransformNormal only rotates the sun direction into view space. Its X and Y are then
			// mapped from -1..1 to pixels, with Y flipped because screen Y grows downward; for
			// example, X 0.5 on an 800-pixel width gives 600.
			Vector3 SunPosition = Vector3.TransformNormal(_Track.Options.SunPosition, _View);
			Vector2 Position = new Vector2(SunPosition.X * GraphicsDevice.Viewport.Width / 2 + GraphicsDevice.Viewport.Width / 2,
			                               - SunPosition.Y * GraphicsDevice.Viewport.Height / 2 + GraphicsDevice.Viewport.Height / 2);
			SpriteBatch.Begin();
			// The top edge is min(Forward.Z × height, 0), so the gradient only moves up. For
			// example, Forward.Z -0.25 at a height of 480 gives a top of -120.
			SpriteBatch.Draw(Gradient, new Rectangle(0, Math.Min((int)(_View.Forward.Z * GraphicsDevice.Viewport.Height), 0), GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
			                 new Rectangle(0, 0, Gradient.Width, Gradient.Height), Color.White);
			// Negative view-space Z is in front of the camera. The glow's opacity grows with -Z,
			// capped at 1, and its 40×20 scale stretches it sideways.
			if (SunPosition.Z < 0) {
				SpriteBatch.Draw(Sun_Oriol, Position, new Rectangle(0, 0, Sun_Oriol.Width, Sun_Oriol.Height), Color.Lerp(_Track.Options.SunColor, Color.Red, 0.2f) * 0.7f * Math.Min(-SunPosition.Z, 1), 0, new Vector2(Sun_Oriol.Width, Sun_Oriol.Height) / 2, new Vector2(40, 20), SpriteEffects.None, 0);
				SpriteBatch.Draw(Sun, Position, new Rectangle(0, 0, Sun.Width, Sun.Height), _Track.Options.SunColor, 0, new Vector2(Sun.Width, Sun.Height) / 2, 2, SpriteEffects.None, 0);
			}
			SpriteBatch.End();
		}
	}
}
