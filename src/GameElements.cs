/*
 * Provides the UI elements built on GameElement. A container forwards alpha, updates and draws to
 * a list of children. Leaf elements draw filled rectangles, text (plain, on a padded background,
 * word-wrapped, or centred line by line) and pictures (static, cropped, frame-animated sprite
 * sheets and colour-toggled on/off icons). Sizes that depend on content are settled in
 * LoadContent, once the font or texture is available. So constructors store an anchor point and a
 * requested size, and LoadContent turns them into final bounds. Children added after the container
 * is initialized are initialized on insertion; earlier ones are initialized by the container's
 * LoadContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Color = Microsoft.Xna.Framework.Color;

namespace EMMA
{
    internal class GameElementContainer : GameElement
    {
        /// <summary>
        /// Children are updated and drawn in list order.
        /// </summary>
        protected IList<GameElement> children;

        public override float Alpha
        {
            get { return base.Alpha; }
            set {
                base.Alpha = value; 
                // Children for which mustUpdateThisChild returns false keep their own alpha.
                foreach (GameElement child in children)
                    if(mustUpdateThisChild(child))
                        child.Alpha = value;
            }
        }

        public GameElement Get(int idx)
        {
            // Indices at or past the end return null instead of throwing.
            if (children.Count <= idx)
                return null;

            return children[idx];
        }

        public GameElementContainer(Game game) : base(game)
        {
            children = new List<GameElement>();
        }

        public GameElementContainer(Game game, Rectangle bounds) : base(game, bounds)
        {
            children = new List<GameElement>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Only children present at this moment are initialized here; Insert and Add handle
            // later ones.
            foreach (GameElement child in children)
                child.Initialize();
        }

        public void Insert(GameElement newChild, int index)
        {
            children.Insert(index, newChild);

            // Before initialization, the new child waits for the container's LoadContent.
            // Afterwards it is initialized here so its content is loaded before it is first drawn.
            if(initialized)
                newChild.Initialize();
        }

        public virtual void Add(GameElement newChild, int resizeOnY = -1)
        {
            children.Add(newChild);

            if (initialized)
                newChild.Initialize();

            // A non-negative resizeOnY grows the container's height by the child's height plus
            // that gap. For example, a 300-high container adding a 50-high child with resizeOnY 10
            // becomes 360 high.
            if(resizeOnY >= 0)
                Resize(null, bounds.Height + newChild.Bounds.Height + resizeOnY);
        }

        /// <summary>
        /// Hook for subclasses to exclude children from alpha propagation and updates; drawing
        /// still includes every child.
        /// </summary>
        protected virtual bool mustUpdateThisChild(GameElement child)
        {
            return true;
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);

            foreach (GameElement child in children)
            {
                if (mustUpdateThisChild(child))
                {
                    // Alpha is reasserted every frame so children follow fades of the container.
                    // Each child is updated with the container's location as translation.
                    child.Alpha = Alpha;
                    child.Update(gameTime, bounds.Location);
                }
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);

            foreach (GameElement child in children)
                child.Draw(gameTime, spriteBatch);
        }
    }

    internal class RectangleGameElement : GameElement
    {
        Color color;

        public RectangleGameElement(Game game, int x, int y, int width, int height, Color color) : base(game, new Rectangle(x, y, width, height))
        {
            this.color = color;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Configuration.PlainColor is stretched over the bounds and tinted. Multiplying by
            // Alpha fades the colour with the element.
            spriteBatch.Draw(Configuration.PlainColor, bounds, color * Alpha);
        }
    }

    internal class TextGameElement : GameElement
    {
        public string Text { get { return text; } }

        protected string text;
        protected SpriteFont font;
        protected float scale;
        public Color Color;
        protected Vector2 textAnchor;

        public Vector2 Anchor { get { return textAnchor; } }

        /// <summary>
        /// textAnchor is a fraction of the measured size (0 = left/top, 1 = right/bottom) telling
        /// which point of the text sits at position.
        /// </summary>
        public TextGameElement(Game game, string text, Point position, Color color, Vector2? textAnchor = null, float? fontSize = null, SpriteFont font = null) : base(game)
        {
            this.font = font;
            setText(text);
            // Font size defaults to 22 and is turned by Utils.GetFontScale into the scale used
            // both for measuring and for drawing.
            this.scale = Utils.GetFontScale(fontSize ?? 22f);
            this.textAnchor = textAnchor ?? Vector2.Zero;
            this.Color = color;

            // Only the location is known here. The size stays zero until LoadContent measures the
            // text.
            this.bounds = new Rectangle();
            this.bounds.Location = position;
        }

        protected virtual void setText(string newText)
        {
            this.text = newText;
        }

        public override void Move(int? x = null, int? y = null)
        {
            // The anchor offset is subtracted so the given coordinates name the anchor point. With
            // width 200 and anchor X 0.5, Move(x: 100) puts the left edge at 0.
            if(x != null)
                x -= (int)(this.bounds.Size.X * this.textAnchor.X);
            if (y != null)
                y -= (int)(this.bounds.Size.Y * this.textAnchor.Y);
            base.Move(x, y);
        }

        public override void Move(Point newLocation)
        {
            base.Move(newLocation - (this.bounds.Size.ToVector2() * this.textAnchor).ToPoint());
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Falls back to the game's main font when none was given.
            if (font == null)
                font = (this.Game as TheGame).MainFont;
            Vector2 size = font.MeasureString(text);
            this.bounds.Size = new Point((int)(size.X * this.scale), (int)(size.Y * this.scale));
            // Shifts the stored anchor point to the top-left corner. A 120×30 text at (400, 80)
            // with anchor (0.5, 0.5) ends at (340, 65).
            this.bounds.Location -= (bounds.Size.ToVector2() * textAnchor).ToPoint();
            this.location = bounds.Location;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, text, bounds.Location.ToVector2(), Color * Alpha, 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Only the string changes; bounds keep the size measured in LoadContent.
        /// </summary>
        public void ChangeText(string newText)
        {
            this.setText(newText);
        }
    }

    internal class BackgroundTextGameElement : TextGameElement
    {
        public Color BackgroundColor;
        private Point padding;

        public BackgroundTextGameElement(Game game, string text, Point position, Color fgColor, Color bgColor, Point? padding = null, Vector2? textAnchor = null, float? fontsize = null) :
            base(game, text, position, fgColor, textAnchor, fontsize)
        {
            this.BackgroundColor = bgColor;
            this.padding = padding ?? Point.Zero;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // A negative padding is read as the wanted outer size, and padding becomes half the
            // difference. For example, -300 with a 200-wide text gives 50 on each side, 300
            // overall.
            if (padding.X < 0)
                padding.X = (-padding.X - bounds.Width) / 2;

            if (padding.Y < 0)
                padding.Y = (-padding.Y - bounds.Height) / 2;

            // Undoes the base anchor shift, grows the box by the padding on both sides, then
            // re-applies the anchor to the padded size. This keeps the anchor point fixed while
            // the box grows around it.
            bounds.Location += (bounds.Size.ToVector2() * textAnchor).ToPoint();
            bounds.Size += padding * new Point(2, 2);
            bounds.Location -= (bounds.Size.ToVector2() * textAnchor).ToPoint();
            this.location = bounds.Location;
        }

        /// <summary>
        /// Changes only the text's offset inside the box; the background bounds are not recomputed.
        /// </summary>
        public void MoveText(int? x = null, int? y = null)
        {
            Point newPadding = new Point(padding.X, padding.Y);

            if (x != null)
                newPadding.X = (int)x;
            if (y != null)
                newPadding.Y = (int)y;

            padding = newPadding;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, BackgroundColor * Alpha);
            // The text starts at the box's top-left plus the padding.
            spriteBatch.DrawString(font, text, (bounds.Location + padding).ToVector2(), Color * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }

    internal class WrappedTextGameElement : TextGameElement
    {
        protected int maxWidth;

        public WrappedTextGameElement(Game game, string text, Point position, int width, Color color, Vector2? textAnchor = null, SpriteFont font = null, float? fontSize = null ) :
            base(game, text, position, color, textAnchor, fontSize ?? Configuration.GetFontSize("message"), font)
        {
            this.maxWidth = width;
            // The base constructor already called setText while maxWidth was still 0, which kept
            // the raw text. Calling it again now wraps it.
            setText(text);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // Width becomes maxWidth whatever the measured line lengths; height stays the measured
            // wrapped height.
            this.Resize(new Point(maxWidth, bounds.Height));
        }

        protected override void setText(string newText)
        {
            if (maxWidth <= 0)
            { base.setText(newText); return;  }

            // Wrapping is delegated to ConversationScreen.ChoiceMessage, built only to read back
            // its Text. The width handed to it is maxWidth plus Configuration.ToRatio(120).
            this.text = new ConversationScreen.ChoiceMessage(Game, 0, newText, maxWidth + Configuration.ToRatio(120), 0, font).Text;
        }
    }

    internal class CenteredWrappedTextGameElement : WrappedTextGameElement
    {
        private string[] lines;
        private Point[] pos;

        /// <summary>
        /// Smallest line offset, i.e. the left edge of the widest centred line relative to the
        /// element.
        /// </summary>
        public int Leftest { get { return this.pos.Select(pos => pos.X).Min(); } }

        public CenteredWrappedTextGameElement(Game game, string text, Point position, int width, Color color, Vector2? textAnchor = null, SpriteFont font = null, float? fontSize = null) : base(game, text, position, width, color, textAnchor, font, fontSize)
        {
        }

        /// <summary>
        /// The first call comes from the TextGameElement constructor, before scale and maxWidth are
        /// set. So its offsets are zero, and the call from the WrappedTextGameElement constructor
        /// recomputes them.
        /// </summary>
        protected override void setText(string newText)
        {
            base.setText(newText);

            // The font field may still be null before LoadContent, so the main font is used for
            // measuring.
            SpriteFont thisFont = font ?? (this.Game as TheGame).MainFont;

            var pen = Point.Zero;
            lines = this.text.Split('\n');
            pos = new Point[lines.Length];

            for (short i = 0; i < lines.Length; i++)
            {
                var length = thisFont.MeasureString(lines[i]) * this.scale;
                // Each line is centred inside maxWidth; a 200-wide line in a 500 width starts at x
                // 150. Lines stack downward by their measured heights.
                pen.X = (int)(maxWidth / 2 - (length.X / 2));
                pos[i] = pen;

                pen.Y += (int)length.Y;
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Uses the font field, which LoadContent fills from the main font if none was passed.
            for (short i = 0; i < lines.Length; i++)
                spriteBatch.DrawString(font, lines[i], (bounds.Location + pos[i]).ToVector2(), Color * Alpha, 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
        }
    }

    internal class PictureGameElement : GameElement
    {
        /// <summary>
        /// The bounds field holds the anchor point, and drawing passes origin so the image is
        /// shifted by the anchor. This property reports the same shift as a rectangle so hit tests
        /// match what is drawn.
        /// </summary>
        public override Rectangle Bounds => new Rectangle(bounds.Location - (bounds.Size.ToVector2() * anchor).ToPoint(), bounds.Size);

        public Texture2D Texture { get { return texture; } }

        public Color SetColor { set { this.color = value; } }

        public Point SourceSize { get { return this.source.Size; } }

        protected string textureName;
        protected Texture2D texture;

        protected Vector2 anchor;
        protected Vector2 origin;
        protected Color color;
        public float Rotation;
        protected Rectangle source;

        public PictureGameElement(Game game, string textureName, Point position, Point? size = null, Vector2? anchor = null ) : base(game)
        {
            Rotation = 0f;
            this.textureName = textureName;
            bounds = new Rectangle();
            bounds.Location = position;
            location = bounds.Location;
            // A missing size leaves zero dimensions, which LoadContent fills from the source.
            if(size != null)
                bounds.Size = (Point)size;
            this.anchor = anchor ?? Vector2.Zero;
            color = Color.White;
            flipped = SpriteEffects.None;
        }

        /// <summary>
        /// The texture is already given, so LoadContent, which loads only while no texture is set,
        /// keeps it; the name is filled in afterwards.
        /// </summary>
        public PictureGameElement(Game game, Texture2D texture, Point position, Point? size, Vector2? anchor = null) : this(game, (string)null, position, size, anchor)
        {
            this.texture = texture;
            this.textureName = texture.Name;
        }

        protected virtual Rectangle getSource()
        {
            return this.texture.Bounds;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // Loads by name only when no texture was supplied through the texture constructor.
            if(textureName != null && texture == null)
                this.texture = Game.Content.Load<Texture2D>(textureName);

            this.source = getSource();
            // When both sides are non-positive, the element takes the source size. When one side
            // is, that side is derived from the other using the source aspect ratio: a 400×200
            // source with requested height 100 gets width 200. Integer division truncates.
            if (bounds.Size.X <= 0 && bounds.Size.Y <= 0)
                bounds.Size = this.source.Size;
            else if (bounds.Size.X <= 0)
                bounds.Size = new Point(source.Size.X * bounds.Size.Y / source.Size.Y, bounds.Size.Y);
            else if (bounds.Size.Y <= 0)
                bounds.Size = new Point(bounds.Size.X, source.Size.Y * bounds.Size.X / source.Size.X);

            location = bounds.Location;
            // The origin is in source pixels, so SpriteBatch applies it before scaling to the
            // bounds.
            this.origin = this.source.Size.ToVector2() * anchor;
        }

        private SpriteEffects flipped;

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if(this.texture != null)
                spriteBatch.Draw(this.texture, bounds, source, color * Alpha, Rotation, origin, flipped, 0f);
        }

        public void VFlip(bool flip)
        {
            flipped = flip ? SpriteEffects.FlipVertically : SpriteEffects.None;
        }

        /// <summary>
        /// A negative side is derived from the other side and the source aspect ratio, so this
        /// needs source set by LoadContent. Zero sizes pass through unchanged.
        /// </summary>
        public override void Resize(Point size)
        {
            if (size.X < 0)
            {
                size.X = size.Y * this.SourceSize.X / this.SourceSize.Y;
            }
            else if (size.Y < 0)
            {
                size.Y = size.X * this.SourceSize.Y / this.SourceSize.X;
            }
            base.Resize(size);
        }

        public void ChangeTexture(string newTextureName, Rectangle? source = null)
        {
            // Loads through the content manager on every call.
            ChangeTexture(newTextureName, Game.Content.Load<Texture2D>(newTextureName), source);
        }

        public void ChangeTexture(string newTextureName, Texture2D newTexture, Rectangle? source = null)
        {
            this.textureName = newTextureName;
            this.texture = newTexture;
            // Without a new rectangle, the previous source crop is kept. Bounds and origin are not
            // recomputed for the new texture.
            if(source != null)
               this.source = (Rectangle)source;
        }
    }

    internal class SelfiePictureGameElement : PictureGameElement
    {
        public SelfiePictureGameElement(Game game, string textureName, Point position, Point? size = null, Vector2? anchor = null) : base(game, textureName, position, size, anchor)
        {
        }

        public SelfiePictureGameElement(Game game, Texture2D texture, Point position, Point? size = null, Vector2? anchor = null) : base(game, texture, position, size, anchor)
        {
        }

        protected override Rectangle getSource()
        {
            // The crop comes from Utils.GetSourceFor. That runs in LoadContent, after the texture
            // constructor has filled textureName.
            return Utils.GetSourceFor(textureName, Game as TheGame);
        }
    }

    internal class AnimatedPictureGameElement : PictureGameElement
    {
        /// <summary>
        /// "_" names the default animation, which LoadContent builds over every frame of the sheet.
        /// </summary>
        private string currentAnimation = "_";
        private Point frameSize;
        private Rectangle[] frames;
        private Dictionary<string, Tuple<int,int>[]> definitions;
        private double timer;
        private int currentFrame;
        private bool paused;
        
        public AnimatedPictureGameElement(Game game, string textureName, Point position, Point frameSize, Point? size = null, Vector2? anchor = null) : base(game, textureName, position, size, anchor)
        {
            this.frameSize = frameSize;
            this.timer = 0;
            this.currentFrame = 0;
            this.definitions = new Dictionary<string, Tuple<int,int>[]>();
            // Stays paused until LoadContent has built the frame table.
            this.paused = true;
            // By default the animation loops: the end callback rewinds to frame 0 and shows it.
            this.defaultCallback = x => { x.currentFrame = 0; x.source = x.frames[x.definitions[x.currentAnimation][0].Item1]; };
            this.callback = defaultCallback;
        }

        public void AddAnimation(string name, int[] frames, int[] frameDurations)
        {
            // Each entry pairs a frame index with how many milliseconds it stays shown; frames and
            // frameDurations must be the same length.
            this.definitions[name] = new Tuple<int, int>[frames.Length];
            for (int i = 0; i < frames.Length; i++)
                this.definitions[name][i] = new Tuple<int, int>(frames[i], frameDurations[i]);
        }

        public void AddAnimation(string name, int[] frames, int frameDuration)
        {
            // Every frame gets the same duration in milliseconds.
            AddAnimation(name, frames, Enumerable.Repeat(frameDuration, frames.Length).ToArray());
        }

        public delegate void AnimationCallback(AnimatedPictureGameElement x);

        private AnimationCallback callback;
        private AnimationCallback defaultCallback;
        /// <summary>
        /// Unknown names are ignored, callback included. Selecting the animation already running
        /// keeps its current frame and only swaps the callback. Switching to another name reads
        /// frames, so LoadContent must have run.
        /// </summary>
        public void SetCurrentAnimation(string name, AnimationCallback callback)
        {
            if (this.definitions.ContainsKey(name))
            {
                if (name != this.currentAnimation)
                {
                    this.currentAnimation = name;
                    this.currentFrame = 0;
                    this.source = this.frames[this.definitions[this.currentAnimation][this.currentFrame].Item1];
                    this.paused = false;
                }
                this.callback = callback;
            }
        }

        public void SetCurrentAnimation(string name, string next)
        {
            // When name finishes, the callback switches to next, which then loops with the default
            // callback.
            SetCurrentAnimation(name, x => x.SetCurrentAnimation(next));
        }

        public void SetCurrentAnimation(string name)
        {
            SetCurrentAnimation(name, defaultCallback);
        }

        /// <summary>
        /// One frame, not the whole sheet, so that the base LoadContent sizes the element from it.
        /// </summary>
        protected override Rectangle getSource()
        {
            // A negative component counts frames instead of giving pixels: -4 on a 512-wide
            // texture gives 128-pixel frames.
            return new Rectangle(0, 0, frameSize.X < 0 ? texture.Bounds.Width / (-frameSize.X) : frameSize.X, frameSize.Y < 0 ? texture.Bounds.Height / (-frameSize.Y) : frameSize.Y);
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Stores the pixel size so the frame rectangles below use pixels.
            if (frameSize.X < 0)
                frameSize.X = texture.Bounds.Width / (-frameSize.X);
            if(frameSize.Y < 0)
                frameSize.Y = texture.Bounds.Height / (-frameSize.Y);

            // Frames are numbered row by row, left to right. A leftover strip narrower than one
            // frame is dropped by integer division.
            var numHorizontalFrames = texture.Bounds.Width / frameSize.X;
            var numVerticalFrames = texture.Bounds.Height / frameSize.Y;
            this.frames = new Rectangle[numHorizontalFrames * numVerticalFrames];
            definitions["_"] = new Tuple<int, int>[this.frames.Length];
            for (int line = 0; line < numVerticalFrames; line++)
                for (int col = 0; col < numHorizontalFrames; col++)
                {
                    var idx = line * numHorizontalFrames + col;
                    this.frames[idx] = new Rectangle(new Point(col * frameSize.X, line * frameSize.Y), frameSize);
                    // The "_" animation holds each frame for 33 ms.
                    this.definitions["_"][idx] = new Tuple<int, int>(idx, 33);
                }
            // Shows the current frame of the current animation ("_" unless changed) and starts
            // playback.
            this.source = this.frames[this.definitions[this.currentAnimation][this.currentFrame].Item1];
            this.paused = false;

            this.origin = frameSize.ToVector2() * anchor;
        }

        protected void updateFrame(GameTime gameTime)
        {
            if (!paused)
            {
                this.timer += gameTime.ElapsedGameTime.TotalMilliseconds;
                // The timer resets to 0 rather than carrying the excess. At 60 updates per second,
                // a 33 ms frame therefore stays for two updates (about 33.3 ms).
                if (this.timer >= this.definitions[this.currentAnimation][this.currentFrame].Item2)
                {
                    this.timer = 0;
                    this.currentFrame++;
                    // Past the last frame the callback decides what happens next; the default one
                    // rewinds to frame 0.
                    if (this.currentFrame >= this.definitions[this.currentAnimation].Length)
                        this.callback(this);
                    else
                        this.source = this.frames[this.definitions[this.currentAnimation][this.currentFrame].Item1];
                }
            }
        }

        public void Pause()
        {
            // The timer is kept, so Play resumes the current frame where it left off.
            paused = true;
        }

        public void Play()
        {
            paused = false;
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            this.updateFrame(gameTime);
        }
    }

    internal class OnOffPicture : PictureGameElement
    {
        private Color onColor;
        private Color offColor;

        public OnOffPicture(Game game, string textureName, Point position, Color onColor, Color offColor, Point? size = null, Vector2? anchor = null) : base(game, textureName, position, size, anchor)
        {
            this.onColor = onColor;
            this.offColor = offColor;
            // TurnOff is virtual, so subclasses can run their own rule already here.
            this.TurnOff();
        }

        public virtual void TurnOn()
        {
            this.color = this.onColor;
        }

        public virtual void TurnOff()
        {
            this.color = this.offColor;
        }
    }

    internal class LockedOnOffPicture : OnOffPicture
    {
        private bool locked;
        private Color lockedColor;

        public bool IsLocked { get { return locked; } }

        public LockedOnOffPicture(Game game, string textureName, Point position, Color lockedColor, Color onColor, Color offColor, Point? size = null, Vector2? anchor = null) :
            base(game, textureName, position, onColor, offColor, size, anchor)
        {
            this.lockedColor = lockedColor;
            // The base constructor's virtual TurnOff ran while locked was still false and applied
            // offColor; Lock then replaces it with lockedColor.
            this.Lock();
        }

        public void Lock()
        {
            locked = true;
            color = lockedColor;
        }

        public void Unlock()
        {
            locked = false;
            // After unlocking, the picture shows the off colour.
            TurnOff();
        }

        /// <summary>
        /// While locked, on/off requests are ignored and the locked colour stays.
        /// </summary>
        public override void TurnOff()
        {
            if (!locked)
                base.TurnOff();
        }

        public override void TurnOn()
        {
            if (!locked)
                base.TurnOn();
        }
    }
}
