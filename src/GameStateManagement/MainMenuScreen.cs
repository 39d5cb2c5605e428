/*
 * Shows the main menu as a full-screen image with four entries, moved through with left and right,
 * and pushes the matching screen when an entry is chosen. The constructor adds the entries in a
 * fixed order, and LoadContent fills the highlight texture and position arrays in that same order,
 * so Draw can pair entry i with texture i and position i. LoadContent also starts the menu music.
 * In trial mode a purchase image is drawn, and the Options entry opens the marketplace instead of
 * the options screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinningSample.Graphics;
using SkinningSample;
using GameStateManagement.Screens;
#endregion
namespace GameStateManagement
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    internal class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Screen-local content manager, created on the first LoadContent and reused if LoadContent
        /// runs again.
        /// </summary>
        ContentManager content;
        Texture2D MainMenuTexture;
        Texture2D purchaseTex;
        /// <summary>
        /// One highlight image per entry index, drawn only over the selected entry.
        /// </summary>
        Texture2D[] buttonSelectedTextures;

        #region Initialization
        /// <summary>
        /// Length of the texture and position arrays; it must be at least the number of menu
        /// entries, because Draw indexes both arrays by entry index.
        /// </summary>
        private const int TOTAL_BUTTONS = 4;
        Vector2[] buttonPositions;
        public MainMenuScreen()
            : base("Main Menu")
        {
            menuEntries = new List<MenuEntry>();
            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuEntry("Play Game");
            MenuEntry optionsMenuEntry = new MenuEntry("Options");
            MenuEntry creditsMenuEntry = new MenuEntry("Credits");
            MenuEntry helpMenuEntry = new MenuEntry("Help");
            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            // The order of these adds fixes each entry's index: 0 play, 1 options, 2 help, 3
            // credits, matching the arrays built in LoadContent.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Left and right move the selection and stop at the ends instead of wrapping: with
            // four entries, Right at index 3 stays at 3, and Left at 0 stays at 0.
            if (input.IsMenuLeft(ControllingPlayer))
            {
                selectedEntry--;
                if (selectedEntry < 0)
                    selectedEntry = 0; //no wrap around
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = menuEntries.Count - 1;  //no wrap around
            }

            // Select is tested before cancel, so a frame that reports both only selects; the
            // player index that comes back is handed on to the chosen handler.
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex)) 
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            // The arrays are rebuilt on each load; index 2 reuses the texture at index 1, so the
            // options and help highlights share one image.
            buttonPositions = new Vector2[TOTAL_BUTTONS];
            buttonSelectedTextures=new Texture2D[TOTAL_BUTTONS];
            MainMenuTexture = content.Load<Texture2D>("principalmenu");


            buttonSelectedTextures[0] = content.Load<Texture2D>("botonovaladoderechaencima");
            buttonSelectedTextures[1] = content.Load<Texture2D>("botoncuadradoencima");
            buttonSelectedTextures[2] = buttonSelectedTextures[1];
            buttonSelectedTextures[3] = content.Load<Texture2D>("botonovaladoizquierdaencima");
            purchaseTex = content.Load<Texture2D>("purchase");

            // Top-left pixel position of each highlight, in the same index order as the textures.
            buttonPositions[0] = new Vector2(281, 169);
            buttonPositions[1] = new Vector2(484, 397);
            buttonPositions[2] = new Vector2(750, 397);
            buttonPositions[3] = new Vector2(865, 87);
            AudioManager.getInstance().startMenuMusic();
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the main menu screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the main menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The background is drawn through GraphicsManager with the transition alpha, apart
            // from this screen's own sprite batch pass below.
            GraphicsManager.Instance.DrawBackground(MainMenuTexture, TransitionAlpha);
            
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // The purchase image is tinted grey by TransitionAlpha, so it fades in and out along
            // with the screen.
            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(purchaseTex, new Vector2(455f, 513f), new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            }
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only the selected entry is drawn, and only while this screen is active, so the
                // highlight disappears when another screen covers this one.
                bool isSelected = IsActive && (i == selectedEntry);

                
                if (isSelected)
                {
                    Color finalColor = Color.White;

                    double time = gameTime.TotalGameTime.TotalSeconds;

                    // sin(6t) repeats about every 1.05 seconds; scaled by 0.8 and raised by 1.2 it
                    // swings from 0.4 to 2.0. With byte channels and a float alpha, Color's float
                    // constructor is used and clamps each channel to 1, so the highlight stays
                    // white and fully opaque while the value is above 1 and fades only near the
                    // bottom of the swing.
                    float pulsate = (float)Math.Sin(time * 6) *0.8f + 1.2f;
                    finalColor = new Color(finalColor.R, finalColor.G, finalColor.B, pulsate);
                    spriteBatch.Draw(buttonSelectedTextures[i], buttonPositions[i], finalColor);
                }
            }

            spriteBatch.End();
        }


        #endregion
        #region Event Handlers
        /// <summary>
        /// The static start flag and the controlling pad are set before the character selection
        /// screen is built, so both are already in place when its constructor runs.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            CharacterSelectionScreen.startNetwork = true;
            GameManager.controllingPlayer = e.PlayerIndex;
            ScreenManager.AddScreen(new CharacterSelectionScreen("Character Selection"), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // In trial mode Options opens the marketplace instead; any exception from that call is
            // caught and ignored, so the menu stays open.
            if (Guide.IsTrialMode)
            {
                try
                {
                    Guide.ShowMarketplace(e.PlayerIndex);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
            }
        }
        /// <summary>
        /// Event handler for when the Help menu entry is selected.
        /// </summary>
        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new Particle3DSample.Screens.HelpScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new Particle3DSample.Screens.CreditsScreen(), e.PlayerIndex);
        }
        /// <summary>
        /// Cancelling the main menu does nothing.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }
        #endregion

    }
}
