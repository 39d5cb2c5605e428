using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Holds the stack of screens. Each frame it reads the input once, updates every screen from
    /// the top down, gives the input to the top screen that has focus, and draws the screens
    /// that are not hidden from the bottom up.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// The one screen manager, for code that has no screen to reach it through.
        /// </summary>
        public static ScreenManager instance;

        List<GameScreen> screens = new List<GameScreen>();
        InputState input = new InputState();
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D blankTexture;
        bool contentLoaded;

        public ScreenManager(Game game)
            : base(game)
        {
            instance = this;
        }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// The font the menus are written in.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("menufont");
            blankTexture = Game.Content.Load<Texture2D>("blank");
            contentLoaded = true;

            foreach (GameScreen screen in screens)
                screen.LoadContent();
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
                screen.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            input.Update();

            // A window in the background gives no screen the focus.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            GameScreen[] stack = screens.ToArray();
            for (int i = stack.Length - 1; i >= 0; i--)
            {
                GameScreen screen = stack[i];
                // Skips a screen that one above it removed during this frame.
                if (!screens.Contains(screen))
                    continue;

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens.ToArray())
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
        }

        /// <summary>
        /// Puts a screen on top, taking the given player's input (null: any player's).
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;

            if (contentLoaded)
                screen.LoadContent();

            screens.Add(screen);
        }

        /// <summary>
        /// Takes a screen off at once; ExitScreen is the way to let it transition off first.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (screens.Remove(screen) && contentLoaded)
                screen.UnloadContent();
        }

        /// <summary>
        /// The screens from the bottom up, as a copy.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Darkens everything drawn so far; alpha 0 leaves it, 255 makes it black.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, alpha));
            spriteBatch.End();
        }
    }
}
