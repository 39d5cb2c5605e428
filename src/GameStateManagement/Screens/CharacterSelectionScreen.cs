using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Particle3DSample.Network;
using SkinningSample;
using SkinningSample.Graphics;
using SkinningSample.Network;

namespace GameStateManagement.Screens
{
    /// <summary>
    /// Each player highlights one of three characters; the highlighted model is loaded on a
    /// background thread and drawn live, and the game starts once the required selections are made.
    /// </summary>
    internal class CharacterSelectionScreen : MenuScreenTwoPlayers
    {
        /// <summary>
        /// start the network connection @matchmaking screen
        /// </summary>
        public static bool startNetwork;
        /// <summary>
        /// content Manager
        /// </summary>
        ContentManager content;
        /// <summary>
        /// background
        /// </summary>
        Texture2D SelectionScreenTexture;
        /// <summary>
        /// background reminding the user to wait for the AI
        /// </summary>
        Texture2D pressStartBackground;
        /// <summary>
        /// characters selected
        /// </summary>
        Texture2D[] buttonSelectedTextures;
        /// <summary>
        /// help for each of the players
        /// </summary>
        Texture2D[] GuideButtonTextures;
        /// <summary>
        /// positions for highlighting characters for each of the players
        /// </summary>
        Vector2[] buttonPositionsP1, buttonPositionsP2;
        /// <summary>
        /// characters world transformation
        /// </summary>
        Matrix[] WorldCharacters;
        
        /// <summary>
        /// weird hardcoded rotation for displaying the characters
        /// </summary>
        float rotationZ;
        /// <summary>
        /// weird hardcoded rotation for displaying the characters
        /// </summary>
        float rotation2Z;
        /// <summary>
        /// weird hardcoded rotation for displaying the characters
        /// </summary>
        float rotationX = 1.3236215f;
        /// <summary>
        /// weird hardcoded rotation for displaying the characters
        /// </summary>
        float rotation2X = -0.88968635f;
        /// <summary>
        /// instance so we can reference from the main menu
        /// </summary>
        public static CharacterSelectionScreen instance;
        /// <summary>
        /// onlineGame?
        /// </summary>
        public static bool OnlineGame;
        /// <summary>
        /// characters loaded?
        /// </summary>
        bool[] isLoaded;
        /// <summary>
        /// ready to load the game
        /// </summary>
        Boolean loadGame;
        /// <summary>
        /// to highlight
        /// </summary>
        int[] showedCharacter;       
        /// <summary>
        /// character to load
        /// </summary>
        Character[] highlightedChar;
        /// <summary>
        /// random
        /// </summary>
        Random r;
        /// <summary>
        /// locks for loading and drawing each player's character
        /// </summary>
        static object[] locker = new object[2];

        /// <summary>
        /// constructor
        /// </summary>
        public CharacterSelectionScreen(string menuTitle)
            : base(menuTitle)
        {
            r = new Random();

            //by default not online game
            OnlineGame = false;
            MenuScreenTwoPlayers.twoPlayers = false;
            // The locks are static and are replaced whenever a screen is constructed; loader
            // threads from an earlier screen may still hold the old objects.
            locker[0] = new object();
            locker[1] = new object();
            
             buttonPositionsP1 = new Vector2[3];
             buttonPositionsP2 = new Vector2[3];

            //position on the background where to display the highlighted character - P1
             buttonPositionsP1[0] = new Vector2(180, 161);
             buttonPositionsP1[1] = new Vector2(180, 273);
             buttonPositionsP1[2] = new Vector2(180, 381);

             //position on the background where to display the highlighted character - P2
             buttonPositionsP2[0] = new Vector2(1035, 162);
             buttonPositionsP2[1] = new Vector2(1035, 273);
             buttonPositionsP2[2] = new Vector2(1035, 383);


             loadGame = false;
             isLoaded = new bool[2];
            menuEntries = new List<MenuEntry>();
            
            showedCharacter = new int[2];
            // Set to -1 so the first processHighlighted call always differs from the stored index
            // and starts a load.
            showedCharacter[0] = -1; showedCharacter[1] = -1;
            highlightedChar = new Character[2];
            
            WorldCharacters = new Matrix[2];
            // Index 0 is the left, first-player model and index 1 the right one; LoadCharacter
            // overwrites these for some characters.
            WorldCharacters[0] = Matrix.CreateRotationX(rotationX);
            WorldCharacters[1] = Matrix.CreateRotationX(rotation2X);
            MenuEntryTwoPlayers ogroEntry = new MenuEntryTwoPlayers("ogro");
            MenuEntryTwoPlayers tioEntry = new MenuEntryTwoPlayers("tio");
            MenuEntryTwoPlayers tiaEntry = new MenuEntryTwoPlayers("tia");

            // All three handlers only call playerSelected; the character is taken from the entry
            // text in LoadCharacter.
            ogroEntry.Selected += OgroSelected;
            tioEntry.Selected += TioSelected;
            tiaEntry.Selected += TiaSelected;
            
            // The order here decides the menu index, so buttonPositions and the botonPersonaje
            // textures 0 to 2 must follow tio, tia, ogro.
            menuEntries.Add(tioEntry);
            menuEntries.Add(tiaEntry);
            menuEntries.Add(ogroEntry);
            

            
            processHighlighted(selectedEntry, 0);
            MenuScreenTwoPlayers.player2Block = false;

            instance = this;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            SelectionScreenTexture = content.Load<Texture2D>("personajemenu");
            
            GraphicsManager.Instance.setCamera(false);
            GuideButtonTextures = new Texture2D[4];
            GuideButtonTextures[0] = content.Load<Texture2D>("xboxControllerButtonGuideOne");
            GuideButtonTextures[1] = content.Load<Texture2D>("xboxControllerButtonGuideTwo");
            // The array is indexed by the PlayerIndex value in Draw.
            GuideButtonTextures[2] = content.Load<Texture2D>("xboxControllerButtonGuideThree");
            GuideButtonTextures[3] = content.Load<Texture2D>("xboxControllerButtonGuideFour");
            buttonSelectedTextures = new Texture2D[3];

            for (int i = 0; i < 3; i++)
            {
                buttonSelectedTextures[i] = content.Load<Texture2D>("botonPersonaje" + i);
            }

            pressStartBackground = content.Load<Texture2D>("press_START");
            player2Block = false;
            // This must run after the screen has a ControllingPlayer, so it happens here and not
            // in the constructor.
            NetworkGameStarter.instance.ControllingPlayer = ControllingPlayer;
        }

        /// <summary>
        /// callback function @event
        /// </summary>
        void OgroSelected(object sender, PlayerIndexEventArgs e)
        {
            playerSelected(e.PlayerIndex);
        }

        /// <summary>
        /// callback function @event
        /// </summary>
        void TioSelected(object sender, PlayerIndexEventArgs e)
        {
            playerSelected(e.PlayerIndex);
        }

        /// <summary>
        /// callback function @event
        /// </summary>
        void TiaSelected(object sender, PlayerIndexEventArgs e)
        {
            playerSelected(e.PlayerIndex);
        }

        /// <summary>
        /// check if it's some of the player who already selected a character -> start the game
        /// </summary>
        void playerSelected(PlayerIndex p)
        {
            // The same controller can set both flags only when it is also secondPlayer in
            // two-player mode.
            if (p == ControllingPlayer)
            {
                selectionMade[0] = true;
                (menuEntries[selectedEntry] as MenuEntryTwoPlayers).isSelectedByP1 = true;
            }

            if (twoPlayers)
                if (p == secondPlayer)
                {
                    selectionMade[1] = true;
                    (menuEntries[selectedEntryPlayer2] as MenuEntryTwoPlayers).isSelectedByP2 = true;
                }


            checkGameStart();
        }

        /// <summary>
        /// check if we can start the game
        /// </summary>
        void checkGameStart()
        {
            if (selectionMade[0])
            {
                // Local two-player needs both selections; a single local player starts at once,
                // and online play waits for selectionMade[1] set from outside this screen.
                if ((twoPlayers && selectionMade[1] && !OnlineGame))
                    gameStart();

                if ((!twoPlayers && !OnlineGame && !twoPlayers))
                    gameStart();

                if (OnlineGame && selectionMade[1] && !twoPlayers)
                    gameStart();
            }
        }
        /// <summary>
        /// set player2 for single player model
        /// </summary>
        void gameStart()
        {
            if (!twoPlayers && !OnlineGame)
            {
                // Against the computer the opponent's character is random and is loaded through
                // the same path as a highlighted one.
                int selected = r.Next(0, 3);
                processHighlighted(selected,1);
            }
            // Only sets a flag; HandleInput does the actual load once both models have finished
            // loading on their threads.
            loadGame = true;
        }

        /// <summary>
        /// loads the game with the characters
        /// </summary>
        protected void LoadGame()
        {
            //for the human player - or players - it assigns the human controller
            highlightedChar[0].assignHumanController(ControllingPlayer.Value);
            // The second slot gets human input only in local two-player; online it gets neither a
            // human nor an AI controller here.
            if (twoPlayers)
                highlightedChar[1].assignHumanController(secondPlayer);

            //for the other player it sets the AIController
            if (!twoPlayers && !OnlineGame)
                highlightedChar[1].setAIController(new AICharacter(highlightedChar[1], highlightedChar[0]));

            //initialize GameManager variables and send the characters loaded
            GameManager gm = GameManager.Instance;
            gm.players = highlightedChar;
            if (OnlineGame) {
                // The session and its reader and writer are handed from the matchmaking helper to
                // the in-game network manager before GameplayScreen starts.
                // Each online match gets a new manager, with nothing of the previous match.
                NetworkManager.construct();
                NetworkManager.instance.networkSession= NetworkGameStarter.instance.networkSession;
                NetworkManager.instance.packetReader = NetworkGameStarter.instance.packetReader;
                NetworkManager.instance.packetWriter = NetworkGameStarter.instance.packetWriter;
            }
            if (!OnlineGame)
                NetworkGameStarter.instance.initialize(false);
            gm.initialize();

            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen(OnlineGame));
            
        }

        /// <summary>
        /// input from controller listener
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (OnlineGame)
            {
                // Polled every frame because the opponent's online selection arrives without local
                // input.
                checkGameStart();
            }
            /*process the input from the xbox controllers - call to base
             * to know which is the highlighted character for each of the players*/
            base.HandleInput(input);

            /*if loading game, characters loaded and a selection has been done
             * in 2playermode it cant load until both players have selected a character*/
            if (loadGame && isLoaded[0] && isLoaded[1])
                if (!OnlineGame || NetworkGameStarter.instance.loadingNetworkGame)
                {
                    // Blocks further second-player menu input so selections cannot change while
                    // the game loads.
                    player2Block = true;
                    LoadGame();
                }
            
            // Called every frame, but a load starts only when the highlighted index changes.
            processHighlighted(selectedEntry, 0);
            
            if (twoPlayers)
            {
                processHighlighted(selectedEntryPlayer2, 1);
            }
        }

        /// <summary>
        /// check if the character is to be loaded
        /// </summary>
        public void processHighlighted(int highLighted,int playerNumber)
        {
            //if it has not been loaded
            if (highLighted != showedCharacter[playerNumber])
            {
                //update current character and load character
                showedCharacter[playerNumber] = highLighted; 
                // Each change starts a new thread, so several loads for the same player can be
                // queued on the lock; LoadCharacter skips those no longer highlighted.
                new Thread(() => { LoadCharacter(highLighted,playerNumber); }).Start();
            }
        }

        /// <summary>
        /// load the highlighted character
        /// </summary>
        /// <param name="highLighted">highlighted character</param>
        /// <param name="playerNumber">which player is this def for</param>
        protected void LoadCharacter(int highLighted,int playerNumber)
        {
            lock (locker[playerNumber])
            {
                // A later highlight has queued its own load, which may already have run.
                if (highLighted != showedCharacter[playerNumber])
                    return;
                // Draw skips a player while this flag is false, so it has to be set before the old
                // character is dropped.
                isLoaded[playerNumber] = false;
                highlightedChar[playerNumber] = null;
                //load it
                string charName = (MenuEntries[highLighted] as MenuEntryTwoPlayers).originalText;
                highlightedChar[playerNumber] = new Character(charName, playerNumber);
                highlightedChar[playerNumber].active = false;
                // Set before the per-character adjustments below, so a frame can draw the model
                // before its position and transform are final.
                isLoaded[playerNumber] = true;

                //ajust position so it is on the center of the screen and act accordingly
                if (playerNumber == 0)
                {
                    if (charName == "tia")
                    {
                        highlightedChar[playerNumber].position.X += 10;
                    }

                    if (charName == "ogro")
                    {
                        // Overrides the default transform for the first player; the other
                        // characters fall back to the plain X rotation.
                        WorldCharacters[playerNumber] = Matrix.CreateRotationY(0.3f) * Matrix.CreateRotationX(-0.3f) * Matrix.CreateRotationZ(-0.1f) * Matrix.CreateRotationY(MathHelper.ToRadians(-90)) * Matrix.CreateScale(0.9f);
                        highlightedChar[playerNumber].position.X -= 7;
                    }
                    else
                    {
                        WorldCharacters[0] = Matrix.CreateRotationX(rotationX);
                    }
                }
                if (playerNumber == 1)
                {
                    if (charName == "tia")
                    {
                        highlightedChar[playerNumber].position.Y += 5;
                        WorldCharacters[1] = Matrix.CreateScale(0.85f) * Matrix.CreateRotationX(rotation2X);
                    }
                    else
                        WorldCharacters[1] = Matrix.CreateRotationX(rotation2X);

                    // The second-player model is moved to a fixed spot on the right of the scene,
                    // after which ogro gets a further X shift.
                    highlightedChar[playerNumber].position.X = -5.743876f;
                    highlightedChar[playerNumber].position.Z = 4.069942f;

                    if (charName == "ogro")
                    {
                        WorldCharacters[playerNumber] = Matrix.CreateRotationY(2.2f) * Matrix.CreateRotationX(0.1f) * Matrix.CreateRotationZ(-0f) * Matrix.CreateRotationY(MathHelper.ToRadians(-90)) * Matrix.CreateScale(0.95f);
                        highlightedChar[playerNumber].position.X -= 5;
                    }

                }
            }
        }

        /// <summary>
        /// draw loaded Characters
        /// </summary>
        /// <param name="gameTime">gameTime</param>
        public override void Draw(GameTime gameTime)
        {
            NetworkGameStarter ngs = NetworkGameStarter.instance;
            if (startNetwork)
            {
                startNetwork = false;
                NetworkGameStarter.instance.initialize(true);
                
            }

            // Losing the connection silently turns the screen back into an offline one.
            if (!ngs.connected)
                OnlineGame = false;
            

            GamePadState gp = GamePad.GetState(GameManager.controllingPlayer.Value);
            GraphicsManager.Instance.ingame = false;
            // Online the second slot holds the opponent's character, so two models are drawn even
            // without a second local player.
            int numPlayers = twoPlayers || OnlineGame ? 2 : 1; 

            //fade when transitioning
            if (TransitionAlpha == 255)
            {
                GraphicsManager.Instance.Update(gameTime);
                GraphicsManager.Instance.startShadowMap();

                //create shadowmap  -> different technique than actual render
                for (int i = 0; i < numPlayers; i++)
                    if (highlightedChar[i] != null && isLoaded[i])
                        lock (locker[i])
                        {
                            // Updated under the same lock the loader holds, so a model is never
                            // animated while it is being replaced.
                            highlightedChar[i].update(gameTime);
                            GraphicsManager.Instance.DrawCharacter(highlightedChar[i],"CreateShadowMap", WorldCharacters[i] * highlightedChar[i].charTransform);
                        }

                GraphicsManager.Instance.finishShadowMap();

                //draws the background
                GraphicsManager.Instance.DrawBackground(SelectionScreenTexture, TransitionAlpha);
                GraphicsManager.Instance.device.BlendState = BlendState.Opaque;
                GraphicsManager.Instance.device.DepthStencilState = DepthStencilState.Default;


                //draws the loaded character
                if (TransitionAlpha == 255)
                    for (int i = 0; i < numPlayers; i++)
                    {
                        // Read once, as the loader thread may drop it at any moment. This pass
                        // does not wait on the loader's lock: a load waits for this thread.
                        Character shown = highlightedChar[i];
                        if (isLoaded[i] && shown != null)
                        {
                            GraphicsManager.Instance.DrawCharacter(shown,"DrawWithShadowMap", WorldCharacters[i] * shown.charTransform);
                        }
                    }

                SpriteBatch sb = GraphicsManager.Instance.spriteBatch;
                sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                sb.Draw(GuideButtonTextures[(int)ControllingPlayer.Value], new Vector2(90, 525), Color.White);

                drawGlowingButton(buttonPositionsP1[selectedEntry], buttonSelectedTextures[selectedEntry], gameTime, sb, selectionMade[0]);
                if (twoPlayers)
                {
                    sb.Draw(GuideButtonTextures[(int)secondPlayer], new Vector2(1072, 525), Color.White);
                    drawGlowingButton(buttonPositionsP2[selectedEntryPlayer2], buttonSelectedTextures[selectedEntryPlayer2], gameTime, sb, selectionMade[1]);
                }
                else if(!OnlineGame) { 
                    sb.Draw(pressStartBackground, new Vector2(821, 250), Color.White);
                }
                sb.End();
                
            }
            else
            {
                
                GraphicsManager.Instance.DrawBackground(SelectionScreenTexture, TransitionAlpha);
            }
            GraphicsManager.Instance.ingame = true;

        }


        private void drawGlowingButton(Vector2 position, Texture2D tex, GameTime gameTime, SpriteBatch spriteBatch, bool selected)
        {
            Color color = Color.White;
            double seconds = gameTime.TotalGameTime.TotalSeconds;
            // The value swings between 0.4 and 2.0 at 6 radians per second, so the button pulses
            // about once a second; alpha above 1 is clamped by Color.
            float glowVal = (float)Math.Sin(seconds * 6) * 0.8f + 1.2f;
            if (!selected)
                color = new Color(color.R, color.G, color.B, glowVal);

            spriteBatch.Draw(tex, position, color);

        }

        /// <summary>
        /// cancel selection if some of the two players has already selected a character
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            int player = -1;
            if (playerIndex == ControllingPlayer)
                player = 0;

            if (twoPlayers && playerIndex == secondPlayer)
                player = 1;
            if (player != -1)
            {
                // The first cancel only clears a selection, and a second cancel with nothing
                // selected leaves the screen and resets the network state.
                if (selectionMade[player])
                {
                    selectionMade[player] = false;
                    // The game no longer starts when the pending loads finish.
                    loadGame = false;
                    if (player == 0)
                        (menuEntries[selectedEntry] as MenuEntryTwoPlayers).isSelectedByP1 = false;
                    else
                        (menuEntries[selectedEntryPlayer2] as MenuEntryTwoPlayers).isSelectedByP2 = false;
                }
                else
                {
                    
                        OnlineGame = false;

                        NetworkGameStarter.instance.initialize(false);
                    
                    ExitScreen();
                }
            }
        }

    }
}
