/*
 * Animates a single float over time. An Interpolator subclass advances by each frame's elapsed
 * milliseconds and maps the elapsed fraction through its curve. An Animation adds itself to the
 * game's components, optionally waits out a delay, drives its interpolator every frame and hands
 * each value to a setter callback. It removes itself once the interpolator finishes. An abstract
 * media player contract is declared alongside.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using System;

namespace EMMA
{
    /// <summary>
    /// Holds the start/end pair and a duration in milliseconds. Subclasses supply only the curve in
    /// doTheMath, which Update calls only while elapsedTime is still below time.
    /// </summary>
    internal abstract class Interpolator
    {
        public bool IsDone { get; internal set; }
        public float Value { get; internal set; }
        public float ElapsedTime { get { return elapsedTime; } }

        protected Tuple<float, float> limits;

        protected float time;
        protected float elapsedTime;


        public Interpolator(float start, float end, float time)
        {
            this.limits = new Tuple<float, float>(start,  end);
            this.Value = limits.Item1;
            this.time = time;
            this.elapsedTime = 0f;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!IsDone)
            {
                this.elapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // A duration of zero or less finishes on the first update, so doTheMath never
                // divides by it. Overshoot is clamped: with time 300 and 16.7 ms frames, the 18th
                // update reaches about 300.6, stores 300 and reports exactly the end value.
                if (this.elapsedTime >= this.time || this.time <= 0f)
                {
                    this.elapsedTime = this.time;

                    IsDone = true;
                    Value = limits.Item2;
                }
                else
                    this.Value = doTheMath();
            }
        }

        protected abstract float doTheMath();
    }

    internal class LinearInterpolator : Interpolator
    {
        public LinearInterpolator(float start, float end, float time) : base(start, end, time)
        {
        }

        protected override float doTheMath()
        {
            return MathHelper.LerpPrecise(limits.Item1, limits.Item2, this.elapsedTime / time);
        }
    }

    /// <summary>
    /// Only the curve changes; the constructor and update logic come from the base classes.
    /// </summary>
    internal class CubicOutInterpolator : LinearInterpolator
    {
        public CubicOutInterpolator(float start, float end, float time) : base(start, end, time)
        {
        }

        protected override float doTheMath()
        {
            var x = this.elapsedTime / time;
            // Shifting the fraction to x-1 makes x³+1 run from 0 at the start to 1 at the end,
            // fast first and then slowing. At half time x is -0.5, which gives 0.875 of the
            // distance.
            x--;
            return (limits.Item2 - limits.Item1) * (x * x * x + 1) + limits.Item1;
        }
    }

    internal class QuarticInInterpolator : Interpolator
    {
        public QuarticInInterpolator(float start, float end, float time) : base(start, end, time)
        {
        }

        protected override float doTheMath()
        {
            var t = this.elapsedTime / time;
            // Slow start: at half time t⁴ is 0.0625, so the value has covered only about 6% of the
            // range.
            return (limits.Item2 - limits.Item1) * (t * t * t * t) + limits.Item1;
        }
    }

    internal class Animation : GameComponent
    {
        public delegate void Setter(float value, bool isDone);
        public bool IsDone { get { return this.interpolator.IsDone; } }
        public float Value { get { return this.interpolator.Value; } }

        private Interpolator interpolator;
       
        private Setter set;
        private float delay;
        private float elapsedTime;

        public Animation(Game game, Setter setter, Interpolator interpolator, float delay = 0f) : base(game)
        {
            this.interpolator = interpolator;
            this.set = setter;
            // The setter receives the start value immediately, before any update. Adding the
            // component to Game.Components is what makes the framework call Update each frame.
            this.set(this.Value, this.IsDone);
            Game.Components.Add(this);
            this.delay = delay;
            this.elapsedTime = 0f;
        }

        public override void Update(GameTime gameTime)
        {
            // The delay is in milliseconds, like the interpolator's duration. While it runs, the
            // setter keeps receiving the start value.
            if (this.elapsedTime < this.delay)
            {
                // The frame that ends the delay is not given to the interpolator.
                this.elapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
            {
                interpolator.Update(gameTime);
            }
            set(this.Value, this.IsDone);
            
            // The setter has already received the final value with isDone true, so removing the
            // component here ends the animation cleanly.
            if (IsDone)
                Cancel();
        }

        /// <summary>
        /// Calling this early stops updates at once; the setter then never gets a call with isDone
        /// true.
        /// </summary>
        public void Cancel()
        {
            Game.Components.Remove(this);
        }
    }

    internal abstract class MediaPlayer
    {
        /// <summary>
        /// Volume can only be written; there is no getter in this contract.
        /// </summary>
        public abstract float Volume { set; }
        public abstract bool Looping { get; set; }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();

        public abstract bool IsPlaying { get; }
        public abstract int Duration { get; }
        public abstract int CurrentPosition { get; }

        public abstract void SeekTo(int position);
        public abstract void Dispose();
    }
}
