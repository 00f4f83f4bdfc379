/*
 * A message body that shows a looping 24-frame animated icon. The icon is sized from the message
 * font, and the parent message is resized to fit it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace EMMA.ConversationScreen
{
	class TypeboxMessagetype : MessageType
	{
		AnimatedPictureGameElement typeboxAnimation;

		public TypeboxMessagetype(Message parent) : base(parent)
		{
			// The icon is the height of a space in the main font, scaled for the message font size
			// and then multiplied by 1.5.
			Single iconSize = ((TheGame)this.parent.Game).MainFont.MeasureString(" ").Y * Utils.GetFontScale(Configuration.GetFontSize("message")) * 1.5f;
		
			typeboxAnimation = new AnimatedPictureGameElement(parent.Game, "pictos/typebox", new Point(padding.X, 0), new Point(64), new Point((Int32)iconSize));
			typeboxAnimation.Initialize();
			typeboxAnimation.AddAnimation("typebox", Enumerable.Range(0, 24).ToArray(), 33);
			typeboxAnimation.SetCurrentAnimation("typebox");
			typeboxAnimation.SetColor = this.parent.ForegroundColor;
			typeboxAnimation.Alpha = this.parent.Alpha;

			// The parent is as wide as the icon plus 1.5 times the horizontal padding, and as tall
			// as the icon.
			this.parent.Resize(new Point(typeboxAnimation.Bounds.Width + (Int32)(padding.X * 1.5f), typeboxAnimation.Bounds.Height));
		}

		// MARK: - GameElement

		public override void Update(GameTime gameTime, Point translation)
		{
			base.Update(gameTime, translation);
			typeboxAnimation.Update(gameTime, parent.Bounds.Location);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			typeboxAnimation.Draw(gameTime, spriteBatch);
		}
	}
}
