/*
 * Base class for the screens held by ScreenManager. The manager calls Initialize when a screen is
 * added and LoadContent once the manager is initialized. Each frame it calls Update and Draw, and
 * it calls HandleInputs only on the screen that has input focus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EMMA
{
	abstract class Screen
	{
		public ScreenManager Manager { get; set; }
		public Screen() { }
		// Méthode de base des écrans
		public virtual void Initialize(ScreenManager screenManager)
		{
			Manager = screenManager;
		}
		public abstract void LoadContent();
		public abstract void UnloadContent();
		public abstract void Update(GameTime gameTime);
		public virtual void UpdateLanguage() { }
		public abstract void HandleInputs(GameTime gameTime, TouchManager touchManager);
		public abstract void Draw(GameTime gameTime);
		/// <summary>
		/// Removal is deferred: the manager unloads and drops the screen during its next Update.
		/// </summary>
		public virtual void Close()
		{
			Manager.RemoveScreen(this);
		}
		public virtual void ToBackground() { }
		public virtual void ToForeground() { }
		public virtual void GainFocus() { }
		public virtual void LoseFocus() { }
	}
}
