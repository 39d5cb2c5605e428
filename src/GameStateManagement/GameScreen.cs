using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// Where a screen stands in its life on the screen manager.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the screen stack: a menu, a popup or the match itself. The screen manager
    /// updates, draws and feeds input to it, and it fades in and out over its transition times.
    /// </summary>
    public abstract class GameScreen
    {
        /// <summary>
        /// 0 = not shown at all, 1 = fully shown.
        /// </summary>
        float visibility;
        bool isExiting;
        bool otherScreenHasFocus;

        /// <summary>
        /// A popup leaves the screens under it on show instead of covering them.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        public ScreenState ScreenState { get; private set; }

        /// <summary>
        /// How much of the screen shows, 0 to 255; 255 once it has finished transitioning on.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)Math.Round(visibility * 255); }
        }

        /// <summary>
        /// True while the screen is on show and no other screen takes the input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public ScreenManager ScreenManager { get; internal set; }

        /// <summary>
        /// The player whose input this screen takes; null takes any player's.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        /// <summary>
        /// Called when the screen is added to a running screen manager. Screens without content
        /// of their own have nothing to load.
        /// </summary>
        public virtual void LoadContent() { }

        /// <summary>
        /// Called when the screen leaves the screen manager.
        /// </summary>
        public virtual void UnloadContent() { }

        /// <summary>
        /// Moves the transition on or off. An exiting screen removes itself once it is fully off.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!Fade(gameTime, TransitionOffTime, -1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = Fade(gameTime, TransitionOffTime, -1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = Fade(gameTime, TransitionOnTime, 1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Steps the visibility towards shown (direction 1) or hidden (-1); true while still moving.
        /// </summary>
        bool Fade(GameTime gameTime, TimeSpan time, int direction)
        {
            float step = 1;
            if (time > TimeSpan.Zero)
                step = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            visibility = MathHelper.Clamp(visibility + step * direction, 0, 1);
            return direction > 0 ? visibility < 1 : visibility > 0;
        }

        /// <summary>
        /// Input for this screen; called only while it is the top screen with focus. Screens
        /// that take no input keep this one.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        public abstract void Draw(GameTime gameTime);

        /// <summary>
        /// Leaves the screen manager after transitioning off (at once with no off time).
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                isExiting = true;
        }
    }
}
