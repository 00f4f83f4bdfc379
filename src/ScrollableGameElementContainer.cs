/*
 * Scrolls a container's children vertically. HandleInput turns a mostly vertical drag into a
 * direct move of translation.Y, and a flick into a velocity that falls linearly to zero. scrollTo
 * eases the scroll toward a target. Update applies the scrollTo animation, then the velocity for
 * the elapsed time, then the clamp, so HandleInput and scrollTo only set state that Update uses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
	class ScrollableGameElementContainer : GameElementContainer
	{
		protected Point translation;
		private float velocity;
		private Interpolator deceleration;
		private Interpolator scrollToInterpolator;
		private int nClamps;
		/// <summary>
		/// After this many consecutive clamped updates the fling is stopped rather than left
		/// pushing against the limit.
		/// </summary>
		private static int clampThreshold = 5;
		public Point Translation { get { return translation; } }
		/// <summary>
		/// clamp uses maxYTranslation as the lower bound and minYTranslation as the upper, so
		/// content that scrolls upward might use -500 and 0; with both at 0, nothing scrolls.
		/// </summary>
		protected virtual int minYTranslation { get { return 0; } }
		protected virtual int maxYTranslation { get { return 0; } }
		public ScrollableGameElementContainer(Game game, Rectangle bounds) : base(game, bounds)
		{
			translation = Point.Zero;
			velocity = 0;
			nClamps = 0;
		}
		public override void Update(GameTime gameTime, Point translation)
		{
			if (scrollToInterpolator != null)
			{
				scrollToInterpolator.Update(gameTime);
				this.translation.Y = (int)scrollToInterpolator.Value;
				if (scrollToInterpolator.IsDone)
				{
					scrollToInterpolator = null;
				}
			}
			if (deceleration != null)
			{
				deceleration.Update(gameTime);
				velocity = deceleration.Value;
				if (deceleration.IsDone)
				{
					deceleration = null;
				}
			}
			// Velocity is in pixels per second, and the cast truncates, so a velocity of 50 over
			// 0.016 seconds moves 0 pixels.
			this.translation.Y += (int)(velocity * (float)gameTime.ElapsedGameTime.TotalSeconds);
			clamp();
			base.Update(gameTime, translation);
		}
		public void UpdateChildren(GameTime gameTime)
		{
			Point offset = bounds.Location + translation;
			foreach (GameElement element in children)
			{
				element.Update(gameTime, offset);
			}
		}
		public override void HandleInput(TouchManager touchManager)
		{
			// Any touch-down on the container stops a running fling and resets the clamp count.
			if (touchManager.IsTouchDownOn(bounds))
			{
				cancel();
			}
			foreach (GestureSample gesture in touchManager.Gestures(GestureType.Flick))
			{
				// A flick counts only while a touch is down on the container, and its vertical
				// velocity becomes the start of the deceleration.
				if (touchManager.IsTouchDownOn(bounds))
				{
					scrollToInterpolator = null;
					deceleration = new LinearInterpolator(
						gesture.Delta.Y,
						0,
						decelerationTime(gesture.Delta.Y)
					);
					touchManager.ConsumeGestures();
					break;
				}
			}
			foreach (GestureSample gesture in touchManager.Gestures(GestureType.FreeDrag, bounds))
			{
				// Mostly horizontal drags are left for other handlers.
				if (Math.Abs(gesture.Delta.Y) > Math.Abs(gesture.Delta.X))
				{
					scrollToInterpolator = null;
					translation.Y = (int)(translation.Y + gesture.Delta.Y);
					touchManager.ConsumeGestures();
					break;
				}
			}
		}
		private void cancel()
		{
			velocity = 0;
			deceleration = null;
			nClamps = 0;
		}
		protected void clamp()
		{
			float unclamped = translation.Y;
			translation.Y = MathHelper.Clamp(translation.Y, maxYTranslation, minYTranslation);
			if (unclamped != translation.Y)
			{
				++nClamps;
				if (nClamps >= clampThreshold)
				{
					cancel();
				}
			}
			else
			{
				nClamps = 0;
			}
		}
		private float decelerationTime(float from)
		{
			// A flick of 3000 pixels per second decelerates over 3000 / 6000 * 500 = 250.
			return Math.Abs(from) / 6000 * 500;
		}
		/// <summary>
		/// The duration grows with the distance relative to viewport height: moving 400 on an
		/// 800-high viewport gives 400 * 1000 / 800 = 500, using integer division.
		/// </summary>
		protected void scrollTo(int to)
		{
			scrollToInterpolator = new CubicOutInterpolator(translation.Y, to,
					(Math.Abs(to - translation.Y) * 1000) / ((TheGame)Game).Viewport.Height);
		}
	}
}
