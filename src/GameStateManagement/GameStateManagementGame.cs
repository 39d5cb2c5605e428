#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;
using Particle3DSample.Network;
using SkinningSample;
using SkinningSample.Graphics;
using SkinningSample.Network;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The host of the game. It opens the 1280x720 window, creates the screen manager and the
    /// singletons that the menus and the match share, and starts on the main menu.
    /// </summary>
    class GameStateManagementGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        ScreenManager screenManager;
        ParticleManager particleManager;

        public GameStateManagementGame()
        {
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
        }

        /// <summary>
        /// The particle systems are components, so they are added before the base call
        /// initializes the components and loads their content.
        /// </summary>
        protected override void Initialize()
        {
            particleManager = new ParticleManager(this, GraphicsDevice, Content);
            base.Initialize();
        }

        /// <summary>
        /// Every singleton that the menus and the selection screen touch exists before the
        /// first screen is added.
        /// </summary>
        protected override void LoadContent()
        {
            GraphicsManager.Instance.initialize(GraphicsDevice, Content, new SpriteBatch(GraphicsDevice));
            particleManager.LoadContent();
            NetworkGameStarter.instance = new NetworkGameStarter();
            NetworkManager.construct();
            AudioManager.getInstance().initialize(Content);

            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new MainMenuScreen(), null);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
            // The network line is drawn over the screens.
            NetworkGameStarter.instance.Draw(gameTime);
        }

        static void Main()
        {
            using (GameStateManagementGame game = new GameStateManagementGame())
            {
                game.Run();
            }
        }
    }
}
