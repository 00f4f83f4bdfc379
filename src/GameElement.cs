using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
    /// <summary>
    /// A game element
    /// </summary>
    class GameElement : DrawableGameComponent
    {
        #region Fields

        // Fields
        protected Rectangle bounds;
        private float alpha;
        protected Point location;
        protected bool initialized;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the element's bounds 
        /// </summary>
        public virtual Rectangle Bounds { get { return bounds; } }

        /// <summary>
        /// Gets a value indicating the body's top location 
        /// </summary>
        public virtual int Top { get { return Bounds.Top; } }

        /// <summary>
        /// Gets a value indicating the body's right location 
        /// </summary>
        public virtual int Right { get { return Bounds.Right; } }

        /// <summary>
        /// Gets a value indicating the body's bottom location 
        /// </summary>
        public virtual int Bottom { get { return Bounds.Bottom; } }

        /// <summary>
        /// Gets a value indicating the body's left location 
        /// </summary>
        public virtual int Left { get { return Bounds.Left; } }

        /// <summary>
        /// The element's alpha value
        /// </summary>
        public virtual float Alpha { get { return alpha; } set { alpha = value; } }

        /// <summary>
        /// Gets a value indicating the body's location
        /// May differ from the bounds' location, which also includes the parent's translation
        /// </summary>
        public Point Location
        {
            get { return location; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">The game to attach this element to</param>
        public GameElement(Game game)
            : base(game)
        {
            // Setup
            alpha = 1;
            initialized = false;
        }

        /// <summary>
        /// Secondary constructor that takes in a given position and size
        /// </summary>
        /// <param name="game">The game to attach this element to</param>
        /// <param name="bounds">The element's position and size</param>
        public GameElement(Game game, Rectangle bounds)
            : this(game)
        {
            // Define fields
            this.bounds = bounds;
            // Location keeps the untranslated position; bounds receives location plus the parent's
            // translation on every update.
            this.location = this.bounds.Location;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialization method
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            initialized = true;
        }

        /// <summary>
        /// Loads component content
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Update loop. Callse the overridden update method with no change in position from the parent
        /// </summary>
        /// <param name="gameTime">The game's elapsed time</param>
        public override void Update(GameTime gameTime)
        {
            // Without a parent, the translation is zero and bounds follow location directly.
            Update(gameTime, Point.Zero);
        }

        /// <summary>
        /// Update loop with the added enhancement that a translation from the element's parent can be passed to the element. This generally comes
        /// in to effect when the element is attached to a parent (eg moving background)
        /// </summary>
        /// <param name="gameTime">The game's elapsed time</param>
        /// <param name="translation">The translation to apply to this element</param>
        public virtual void Update(GameTime gameTime, Point translation)
        {
            // Bounds move only here, so Move and MoveBy take effect on Bounds, Top, Left and the
            // other edges only after the next update.
            bounds.Location = location + translation;
        }

        /// <summary>
        /// Moves the element to a new point on the axis specified
        /// </summary>
        /// <param name="x">The new X location</param>
        /// <param name="y">The new Y location</param>
        public virtual void Move(int? x = null, int? y = null)
        {
            // Determine the new point
            Point newLocation = new Point(this.location.X, this.location.Y);
            // Change the corresponding value
            if (x != null) newLocation.X = x.Value;
            // Omitted axes keep their current value, so Move(y: 10) changes only Y.
            if (y != null) newLocation.Y = y.Value;

            // Move the element
            this.location = newLocation;
        }

        /// <summary>
        /// Moves the element to a new point
        /// </summary>
        /// <param name="newLocation">The new position of the element</param>
        public virtual void Move(Point newLocation)
        {
            this.location = newLocation;
        }

        /// <summary>
        /// Moves the element by a given amount
        /// </summary>
        /// <param name="amount">The amount by which to move the element</param>
        public virtual void MoveBy(Point amount)
        {
            // The shift applies to the untranslated location, e.g. (5, 5) moved by (2, -1) becomes
            // (7, 4).
            this.location += amount;
        }

        /// <summary>
        /// Resizes the element directly to a given size
        /// </summary>
        /// <param name="size">The new size of the element</param>
        public virtual void Resize(Point size)
        {
            // Unlike moves, a resize changes bounds at once, and the next update does not undo it
            // since it only sets the location.
            this.bounds.Size = size;
        }

        /// <summary>
        /// Resizes the element, changing only the size's corresponding component(s)
        /// </summary>
        /// <param name="x">The new X scalar</param>
        /// <param name="y">The new Y scalar</param>
        public virtual void Resize(int? x = null, int? y = null)
        {
            // Omitted axes keep the current size, so Resize(x: 20) keeps the height.
            Point newSize = this.bounds.Size;
            if (x != null) newSize.X = x.Value;
            if (y != null) newSize.Y = y.Value;
            Resize(newSize);
        }

        /// <summary>
        /// Draw method, passes in a spriteBatch
        /// </summary>
        /// <param name="gameTime">The game's elapsed time</param>
        /// <param name="spriteBatch">The driver</param>
        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {

        }

        /// <summary>
        /// Disposes of content
        /// </summary>
        /// <param name="disposing">Whether managed resources are being disposed</param>
        protected override void Dispose(bool disposing)
        {
            // Content is unloaded before the base disposal, so subclasses releasing resources in
            // UnloadContent also release them on disposal. The finalizer (disposing false) does
            // neither, as MonoGame's base disposal unloads content too: the game objects that
            // unloading reaches may already be gone, or belong to another screen.
            if (!disposing)
                return;
            UnloadContent();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles input
        /// </summary>
        /// <param name="touchManager">The touch manager</param>
        public virtual void HandleInput(TouchManager touchManager)
        {

        }

        #endregion
    }
}
