using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EMMA
{
	/// <summary>
	/// Holds screens in draw order, a stack for input focus, and an optional stack of screens that
	/// pause the others.
	/// </summary>
	class ScreenManager : DrawableGameComponent
	{
		public delegate void ForEachScreenDelegate(Screen screen);
		public SpriteBatch SpriteBatch;
		/// <summary>
		/// maskWriteStencil writes 0 to the stencil wherever a mask is drawn; maskTestStencil draws only where 1 &lt;=
		/// stencil, i.e. where it is still 1 after the clear.
		/// </summary>
		private DepthStencilState maskWriteStencil, maskTestStencil;
		/// <summary>
		/// Turns off colour writes so that mask sprites change only the stencil.
		/// </summary>
		private BlendState maskBlendState;
		/// <summary>
		/// The alpha test drops transparent mask pixels so they leave the stencil untouched.
		/// </summary>
		private AlphaTestEffect maskEffect;
		public TouchManager TouchManager;
		private IList<Screen> screens;
		private Stack<Screen> screenStack;
		private Stack<Screen> sendInputToThisScreen;
		private IList<Tuple<Screen, Screen>> screensToAdd;
		private IList<Screen> screensFlaggedForRemove;
		private Screen onlyUpdateThis;
		public Rectangle Viewport { get { return ((TheGame)Game).Viewport; } }
		private bool isInitialized;
		private bool updateInputs;
		public ScreenManager(Game game) : base(game)
		{
			TouchManager = newTouchManager();
			updateInputs = false;
			screens = new List<Screen>();
			screenStack = new Stack<Screen>();
			sendInputToThisScreen = new Stack<Screen>();
			screensToAdd = new List<Tuple<Screen, Screen>>();
			screensFlaggedForRemove = new List<Screen>();
			onlyUpdateThis = null;
		}
		protected virtual TouchManager newTouchManager()
		{
			return new TouchManager(Game);
		}
		public override void Initialize()
		{
			base.Initialize();
			isInitialized = true;
			updateInputs = true;
		}
		public void ResetSpriteBatch()
		{
			if (SpriteBatch != null)
			{
				SpriteBatch.Dispose();
			}
			SpriteBatch = new SpriteBatch(GraphicsDevice);
		}
		protected override void LoadContent()
		{
			ResetSpriteBatch();
			maskWriteStencil = new DepthStencilState()
			{
				StencilEnable = true,
				StencilFunction = CompareFunction.Always,
				StencilPass = StencilOperation.Replace,
				ReferenceStencil = 0,
				DepthBufferEnable = false
			};
			maskTestStencil = new DepthStencilState()
			{
				StencilEnable = true,
				StencilFunction = CompareFunction.LessEqual,
				StencilPass = StencilOperation.Keep,
				ReferenceStencil = 1,
				DepthBufferEnable = false
			};
			maskBlendState = new BlendState()
			{
				ColorWriteChannels = ColorWriteChannels.None
			};
			// Bottom and Top are swapped to get a y-down projection that matches SpriteBatch
			// coordinates.
			maskEffect = new AlphaTestEffect(GraphicsDevice) { Projection = Matrix.CreateOrthographicOffCenter(
				Viewport.Left,
				Viewport.Right,
				Viewport.Bottom,
				Viewport.Top, 0, 1
			) };
			ForEachScreen(delegate(Screen screen)
			{
				screen.LoadContent();
			});
			// Screens added before Initialize are still waiting for the next Update to be listed.
			foreach (Tuple<Screen, Screen> data in screensToAdd)
			{
				data.Item1.LoadContent();
			}
		}
		protected override void UnloadContent()
		{
			ForEachScreen(delegate(Screen screen)
			{
				screen.UnloadContent();
			});
		}
		/// <summary>
		/// Réinitialiser le comportement de mise à jour des écrans
		/// </summary>
		public void SetUpdateToEverything()
		{
			onlyUpdateThis = null;
			// Clearing the stack as well stops a later removal from bringing back an old
			// paused-only screen.
			screenStack.Clear();
		}
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (updateInputs)
			{
				TouchManager.Update(gameTime);
			}
			if (onlyUpdateThis == null)
			{
				ForEachScreen(delegate(Screen screen)
				{
					screen.Update(gameTime);
				});
			}
			else
			{
				onlyUpdateThis.Update(gameTime);
			}
			if (updateInputs && sendInputToThisScreen.Count > 0)
			{
				// Only the screen on top of the focus stack receives input each frame.
				sendInputToThisScreen.Peek().HandleInputs(gameTime, TouchManager);
			}
			// Adds and removals are applied after updating and drawing so screens can add or close
			// screens while the list is being iterated.
			foreach (Tuple<Screen, Screen> data in screensToAdd)
			{
				if (data.Item2 == null)
				{
					screens.Add(data.Item1);
				}
				else
				{
					// Item2 is the anchor; the new screen goes just in front of it, so it is drawn
					// earlier and appears behind it.
					screens.Insert(screens.IndexOf(data.Item2), data.Item1);
				}
			}
			screensToAdd.Clear();
			foreach (Screen screen in screensFlaggedForRemove)
			{
				realRemoveScreen(screen);
			}
			screensFlaggedForRemove.Clear();
			if (updateInputs)
			{
				TouchManager.PostUpdate(gameTime);
			}
		}
		public override void Draw(GameTime gameTime)
		{
			// The stencil is cleared to 1 so maskTestStencil passes everywhere until a mask writes 0.
			GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, Color.White, 0, 1);
			BeginSpriteBatch(SpriteBatch);
			ForEachScreen(delegate(Screen screen)
			{
				screen.Draw(gameTime);
			});
			EndSpriteBatch(SpriteBatch);
		}
		/// <summary>
		/// Réinitialiser le masque de profondeur à (0, 1)
		/// </summary>
		public void ResetMask()
		{
			SpriteBatch.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Transparent, 0, 1);
		}
		/// <summary>
		/// Ajouter un écran au gestionnaire d'écrans
		/// </summary>
		/// <param name="screen">Écran à ajouter</param>
		/// <param name="pauseOtherScreen">emposer que le nouvel écran soit le seul à être mis à jour</param>
		public void AddScreen(Screen screen, bool mustSendInputs = true, bool pauseOtherScreen = false)
		{
			screen.Initialize(this);
			if (isInitialized)
			{
				// Before Initialize, content is loaded later by LoadContent for all screens
				// together.
				screen.LoadContent();
			}
			screensToAdd.Add(new Tuple<Screen, Screen>(screen, null));
			if (mustSendInputs)
			{
				if (sendInputToThisScreen.Count > 0)
				{
					// The screen that had focus is told it lost focus; the new screen gets no
					// GainFocus call.
					sendInputToThisScreen.Peek().LoseFocus();
				}
				sendInputToThisScreen.Push(screen);
			}
			if (pauseOtherScreen)
			{
				screenStack.Push(screen);
				onlyUpdateThis = screen;
			}
		}
		/// <summary>
		/// Ajouter un écran avant un autre écran dans le gestionnaire d'écrans
		/// </summary>
		/// <param name="screen">Écran à ajouter</param>
		/// <param name="before">Ancre de l'écran à ajouter</param>
		public void AddScreen(Screen screen, Screen before, bool init = true)
		{
			// The anchor has to be in the committed list already; otherwise the request is
			// silently ignored.
			if (screens.Contains(before))
			{
				if (init)
				{
					screen.Initialize(this);
					if (isInitialized)
					{
						screen.LoadContent();
					}
				}
				screensToAdd.Add(new Tuple<Screen, Screen>(screen, before));
			}
		}
		/// <summary>
		/// Retirer un écran du gestionnaire d'écrans
		/// </summary>
		/// <param name="screen">Écran à retirer</param>
		public void RemoveScreen(Screen screen)
		{
			// Marking a screen twice in one frame would unload its content twice.
			if (!screensFlaggedForRemove.Contains(screen))
			{
				screensFlaggedForRemove.Add(screen);
			}
		}
		public void RemoveAllScreens()
		{
			ForEachScreen(delegate(Screen screen)
			{
				RemoveScreen(screen);
			});
		}
		private void realRemoveScreen(Screen screen)
		{
			if (screens.Contains(screen))
			{
				if (isInitialized)
				{
					screen.UnloadContent();
				}
				if (onlyUpdateThis == screen)
				{
					if (screenStack.Count > 0)
					{
						// The pop removes this screen's own entry; the peek below gives the
						// previous paused-only screen, whose entry stays for its own removal.
						screenStack.Pop();
					}
					while (screenStack.Count > 0 && !screens.Contains(screenStack.Peek()))
						screenStack.Pop();
					if (screenStack.Count > 0)
					{
						onlyUpdateThis = screenStack.Peek();
					}
					else
					{
						onlyUpdateThis = null;
					}
				}
				screens.Remove(screen);
				// Donner le focus à un autre écran si nécessaire
				if (sendInputToThisScreen.Contains(screen))
				{
					Stack<Screen> stack = new Stack<Screen>();
					// Takes the screen out from anywhere in the focus stack while keeping the
					// order of the rest.
					while (sendInputToThisScreen.Count > 0)
					{
						Screen current = sendInputToThisScreen.Pop();
						if (current != screen)
						{
							stack.Push(current);
						}
					}
					while (stack.Count > 0)
					{
						sendInputToThisScreen.Push(stack.Pop());
					}
					// If no focus is left, the last screen in draw order, the topmost one, takes
					// it.
					if (sendInputToThisScreen.Count <= 0 && screens.Count > 0)
					{
						sendInputToThisScreen.Push(screens.Last());
					}
					if (sendInputToThisScreen.Count > 0)
					{
						sendInputToThisScreen.Peek().GainFocus();
					}
				}
			}
		}
		/// <summary>
		/// Appeler une méthode sur tous les écrans
		/// </summary>
		/// <param name="action">Méthode à appeler</param>
		public void ForEachScreen(ForEachScreenDelegate action)
		{
			foreach (Screen screen in screens)
			{
				action(screen);
			}
		}
		public void ToBackground()
		{
			ForEachScreen(delegate(Screen screen)
			{
				screen.ToBackground();
			});
		}
		public void ToForeground()
		{
			ForEachScreen(delegate(Screen screen)
			{
				screen.ToForeground();
			});
		}
		/// <summary>
		/// Utilisé au lieu de SpriteBatch.Begin()
		/// Gestion des masques
		/// </summary>
		public void BeginSpriteBatch(SpriteBatch spriteBatch, BlendState blendState = null, bool isMask = false)
		{
			// Masks go through the alpha-test effect with colour writes off; normal drawing is
			// clipped by the stencil.
			if (isMask)
			{
				spriteBatch.Begin(
					SpriteSortMode.Immediate,
					maskBlendState,
					null,
					maskWriteStencil,
					null,
					maskEffect
				);
			}
			else
			{
				spriteBatch.Begin(
					SpriteSortMode.Immediate,
					blendState ?? BlendState.AlphaBlend,
					null,
					maskTestStencil,
					null
				);
			}
		}
		/// <summary>
		/// Utilisé au lieu de SpriteBatch.End()
		/// Gestion des masques
		/// </summary>
		public void EndSpriteBatch(SpriteBatch spriteBatch)
		{
			spriteBatch.End();
		}
		public bool HasFocus(Screen screen)
		{
			return sendInputToThisScreen.Count > 0 && sendInputToThisScreen.Peek() == screen;
		}
		public virtual DisplayOrientation GetDisplayOrientation()
		{
			return Game.GraphicsDevice.PresentationParameters.DisplayOrientation;
		}
	}
}
