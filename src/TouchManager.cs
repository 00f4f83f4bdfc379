using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
	/**
	 * Wrapper of TouchPanel
	 */
	class TouchManager : GameComponent
	{
		/**
		 * Register all gestures
		 * Wrapper of TouchPanel
		 */
		protected List<GestureSample> gestures;

		TouchCollection touchPanelState;
		bool wasTouchDown;
		public virtual TouchCollection State { get { return touchPanelState; } }

		public TouchManager(Game game) : base(game)
		{
			gestures = new List<GestureSample>();
			wasTouchDown = false;
		}

		#region Update and Draw
		/// <summary>
		/// Gestures live one frame: cleared and refilled from TouchPanel every update.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			touchPanelState = TouchPanel.GetState();
			gestures.Clear();

			while (TouchPanel.IsGestureAvailable)
				gestures.Add(TouchPanel.ReadGesture());
		}

		/**
		 * Save wasTouchDown state for the last frame
		 * (called postupdate by a screen manager)
		 */
		public virtual void PostUpdate(GameTime gameTime)
		{
			// Must run after all screens have read touches, or WasTouchDown would equal
			// IsTouchDown within the frame.
			wasTouchDown = IsTouchDown;
		}
		#endregion

		#region Getter
		public virtual bool IsTouchDown { get { return touchPanelState.Count > 0; } }

		public bool WasTouchDown { get { return wasTouchDown; } }

		public virtual bool IsTouchDownOn(Rectangle bounds)
		{
			return touchPanelState.Where((touchLocation) =>
			{
				// It means that the player touch the current block
				return bounds.Contains(touchLocation.Position);
			}).Count() > 0;
		}

		/// <summary>
		/// Only the first matching tap counts; with mustConsume it is removed so no other element
		/// gets it the same frame.
		/// </summary>
		public virtual bool IsTapped(Rectangle bounds, Rectangle? verification = null, bool mustConsume = true)
		{
			foreach (GestureSample gesture in Gestures(GestureType.Tap, bounds))
			{
				if (verification != null && !verification.Value.Contains(gesture.Position))
						continue;

				if (mustConsume)
					ConsumeGesture(gesture);
				return true;
			}

			return false;
		}

		public bool IsTapped(GameElement element, Rectangle? verification = null, bool mustConsume = true)
		{
			return IsTapped(element.Bounds, verification, mustConsume);
		}

		/**
		 * Get all gestures
		 */
		public List<GestureSample> Gestures() { return gestures; }

		/**
		 * Get gestures that are of a type
		 */
		public List<GestureSample> Gestures(GestureType type)
		{
			// HasFlag also matches types that include the given flag.
			return gestures.Where((gesture) => gesture.GestureType.HasFlag(type)).ToList();
		}

		/**
		 * Get gestures that are in bounds
		 */
		public List<GestureSample> Gestures(Rectangle bounds)
		{
			return gestures.Where((gesture) => bounds.Contains(gesture.Position)).ToList();
		}

		/**
		 * Get gestures that are on bounds and of this type
		 */
		public List<GestureSample> Gestures(GestureType type, Rectangle bounds)
		{
			// Intersect uses equality, so identical gesture samples are merged into one.
			return Gestures(type).Intersect(Gestures(bounds)).ToList();
		}
		#endregion

		public void ConsumeGesture(GestureSample gesture)
		{
			// Removes one equal sample; an absent one is ignored.
			if (gestures.Contains(gesture))
				gestures.Remove(gesture);
		}

		public void ConsumeGestures()
		{
			gestures.Clear();
		}
	}
}
