/*
 * Drives the screen framework and its menus, handing hand-built InputStates straight to the top
 * screen and running frames only where a transition must advance. Input and Pad build one frame's
 * keyboard or gamepad state, Press delivers it, and Until runs frames with a short sleep until a
 * condition holds. Tests that change trial mode or the static options save them first and restore
 * them in a finally block, because those values are shared with every later test in the
 * collection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameStateManagement;
using GameStateManagement.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Particle3DSample.Screens;
using SkinningSample;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The screen framework and the menus and the two-player selection base,
    /// driven through the ScreenManager with InputStates handed to the top screen.
    /// </summary>
    [Collection("Game")]
    public class ScreensTests
    {
        readonly GameFixture game;

        public ScreensTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The keys go only into slot 0, so they count as player one's keyboard.
        /// </summary>
        static InputState Input(params Keys[] keys)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(keys);
            return input;
        }

        /// <summary>
        /// Both sticks and both triggers are at zero and only the given button is held, in the slot
        /// of the given player.
        /// </summary>
        static InputState Pad(PlayerIndex player, Buttons button)
        {
            InputState input = new InputState();
            input.CurrentGamePadStates[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            return input;
        }

        /// <summary>
        /// The last screen in GetScreens is the one drawn on top and given input.
        /// </summary>
        GameScreen TopScreen { get { return game.Screens.GetScreens().Last(); } }

        /// <summary>
        /// Hands one frame's key presses to the top screen.
        /// </summary>
        void Press(params Keys[] keys)
        {
            // HandleInput runs without a frame, so transitions do not advance; tests call
            // game.Frames when they need them to.
            TopScreen.HandleInput(Input(keys));
        }

        /// <summary>
        /// Frames until the condition holds, also waiting on the clock for the loader threads (30 s).
        /// </summary>
        void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Failing the assertion ends a stalled test instead of looping forever.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "condition not reached");
                game.Frames(1);
                // The sleep gives the loader threads time to run between frames.
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void MainMenuMovesLeftAndRightAndSelectOpensTheEntry()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenuScreen menu = game.Top<MainMenuScreen>();
                Press(Keys.Right);
                Press(Keys.Right);
                Press(Keys.Right);
                // Three Rights from entry 0 reach entry 3, and one Left brings it back to 2.
                Assert.Equal(3, menu.selectedEntry);
                Press(Keys.Left);
                Assert.Equal(2, menu.selectedEntry);
                // Entry 2 opens the help screen on top of the main menu.
                Press(Keys.Enter);
                Assert.IsType<HelpScreen>(TopScreen);
            });
        }

        [Fact]
        public void MainMenuStopsAtBothEndsAndIgnoresCancel()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenuScreen menu = game.Top<MainMenuScreen>();
                // Left on entry 0 stays at 0, and five Rights stop at 3, the last entry.
                Press(Keys.Left);
                Assert.Equal(0, menu.selectedEntry);
                for (int i = 0; i < 5; i++)
                    Press(Keys.Right);
                Assert.Equal(3, menu.selectedEntry);
                // Escape is ignored: after a frame the same menu is on top and still Active.
                Press(Keys.Escape);
                game.Frames(1);
                Assert.Same(menu, TopScreen);
                Assert.Equal(ScreenState.Active, menu.ScreenState);
            });
        }

        [Fact]
        public void HelpOpensOverTheMainMenuAndLeavesAfterItsTransition()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenuScreen menu = game.Top<MainMenuScreen>();
                menu.selectedEntry = 2;
                Press(Keys.Enter);
                // 31 frames let the help screen finish transitioning on, after which the menu
                // beneath is Hidden.
                game.Frames(31);
                HelpScreen help = game.Top<HelpScreen>();
                Assert.Equal(ScreenState.Active, help.ScreenState);
                Assert.Equal(ScreenState.Hidden, menu.ScreenState);

                Press(Keys.Escape);
                // 10 frames into the exit the help screen is still TransitionOff; 21 more frames
                // remove it, and the menu becomes active again.
                game.Frames(10);
                Assert.Equal(ScreenState.TransitionOff, help.ScreenState);
                game.Frames(21);
                Assert.DoesNotContain(help, game.Screens.GetScreens());
                Assert.Same(menu, TopScreen);
                Assert.True(menu.IsActive);
            });
        }

        [Fact]
        public void CreditsClosesOnSelectAndOnCancel()
        {
            game.Run(() =>
            {
                game.Reset();
                // Entry 3 opens credits; the loop opens it twice, closing it once with Enter and
                // once with Escape, and waits 31 frames each time.
                game.Top<MainMenuScreen>().selectedEntry = 3;
                foreach (Keys key in new[] { Keys.Enter, Keys.Escape })
                {
                    Press(Keys.Enter);
                    Assert.IsType<CreditsScreen>(TopScreen);
                    Press(key);
                    game.Frames(31);
                    Assert.IsType<MainMenuScreen>(TopScreen);
                }
            });
        }

        [Fact]
        public void OptionsInTrialShowsTheMarketplaceAndTheMainMenuStays()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenuScreen menu = game.Top<MainMenuScreen>();
                menu.selectedEntry = 1;
                // With trial mode on, the options entry shows the marketplace to player one and
                // pushes no screen.
                Press(Keys.Enter);
                Assert.Equal(PlayerIndex.One, Guide.MarketplaceShownTo);
                Assert.Same(menu, TopScreen);
            });
        }

        [Fact]
        public void OptionsWithoutTrialToggleStepDifficultyAndGoBack()
        {
            // The three option statics are saved here and restored in the finally block, since the
            // steps below change them.
            bool vibration = OptionsMenuScreen.vibrationActive, networking = OptionsMenuScreen.networkingActive;
            int difficulty = OptionsMenuScreen.difficulty;
            Guide.SetTrialModeForTests(false);
            try
            {
                game.Run(() =>
                {
                    game.Reset();
                    game.Top<MainMenuScreen>().selectedEntry = 1;
                    Press(Keys.Enter);
                    Assert.IsType<OptionsMenuScreen>(TopScreen);

                    // A difficulty of 100 is set so that the step below shows it wrapping to 0.
                    OptionsMenuScreen.difficulty = 100;
                    // Enter on each of the first three entries, moving Down between them, toggles
                    // vibration, toggles networking and steps the difficulty.
                    Press(Keys.Enter);
                    Press(Keys.Down);
                    Press(Keys.Enter);
                    Press(Keys.Down);
                    Press(Keys.Enter);
                    Assert.Equal(!vibration, OptionsMenuScreen.vibrationActive);
                    Assert.Equal(!networking, OptionsMenuScreen.networkingActive);
                    Assert.Equal(0, OptionsMenuScreen.difficulty);

                    Press(Keys.Down);
                    // The fourth entry goes back to the main menu after a 31-frame transition.
                    Press(Keys.Enter);
                    game.Frames(31);
                    Assert.IsType<MainMenuScreen>(TopScreen);
                });
            }
            finally
            {
                Guide.SetTrialModeForTests(true);
                OptionsMenuScreen.vibrationActive = vibration;
                OptionsMenuScreen.networkingActive = networking;
                OptionsMenuScreen.difficulty = difficulty;
            }
        }

        [Fact]
        public void SelectComesBeforeCancelInTheSameFrame()
        {
            bool vibration = OptionsMenuScreen.vibrationActive;
            Guide.SetTrialModeForTests(false);
            try
            {
                game.Run(() =>
                {
                    game.Reset();
                    game.Top<MainMenuScreen>().selectedEntry = 1;
                    Press(Keys.Enter);
                    GameScreen options = TopScreen;
                    // Enter and Escape in one input: vibration toggles, and options is still on
                    // top after 31 frames, so the cancel in that input does not close the screen.
                    Press(Keys.Enter, Keys.Escape);
                    game.Frames(31);
                    Assert.Equal(!vibration, OptionsMenuScreen.vibrationActive);
                    Assert.Same(options, TopScreen);
                });
            }
            finally
            {
                Guide.SetTrialModeForTests(true);
                OptionsMenuScreen.vibrationActive = vibration;
            }
        }

        [Fact]
        public void PauseOpensOverTheMatchResumesAndQuitsToTheMainMenu()
        {
            game.Run(() =>
            {
                game.Reset();
                // Entry 0 opens the character selection screen; the frame lets it settle before
                // Enter picks a character.
                Press(Keys.Enter);
                game.Frames(1);
                CharacterSelectionScreen.instance.HandleInput(Input(Keys.Enter));
                // Until waits on the clock because the match is loaded on another thread.
                Until(() => game.Top<GameplayScreen>() != null && game.Top<GameplayScreen>().IsActive);
                GameplayScreen match = game.Top<GameplayScreen>();

                // Escape pushes the pause menu at once; after one frame the match underneath is no
                // longer active.
                Press(Keys.Escape);
                Assert.IsType<PauseMenuScreen>(TopScreen);
                game.Frames(1);
                Assert.False(match.IsActive);
                // Enter on the first pause entry resumes the match, and 31 frames remove the pause
                // menu.
                Press(Keys.Enter);
                game.Frames(31);
                Assert.Same(match, TopScreen);
                Assert.True(match.IsActive);

                Press(Keys.Escape);
                // Down then Enter on the pause menu opens a confirmation box, and Enter there
                // starts a LoadingScreen.
                Press(Keys.Down);
                Press(Keys.Enter);
                Assert.IsType<MessageBoxScreen>(TopScreen);
                Press(Keys.Enter);
                Assert.IsType<LoadingScreen>(TopScreen);
                game.FramesUntil(() => game.Top<LoadingScreen>() == null, 60);
                GameScreen[] screens = game.Screens.GetScreens();
                // After loading, only the background and a main menu are left, and the draw state
                // is leavingGameScreen.
                Assert.Equal(2, screens.Length);
                Assert.IsType<BackgroundScreen>(screens[0]);
                Assert.IsType<MainMenuScreen>(screens[1]);
                Assert.Equal(GameState.leavingGameScreen, GameManager.Instance.drawState);
            });
        }

        [Fact]
        public void LoadingWaitsForTheOldScreensAndASlowLoadDrawsItsLineFirst()
        {
            game.Run(() =>
            {
                game.Reset();
                GameScreen[] old = game.Screens.GetScreens();
                // The true argument with test name "slow load" and the null controlling player are
                // passed to Load with a new background and main menu.
                LoadingScreen.Load(game.Screens, true, null, new BackgroundScreen(), new MainMenuScreen());
                // Updates are called by hand with no Draw between them, so the loading screen is
                // never drawn during this loop; 60 steps of 1/60 s make one second.
                TimeSpan step = TimeSpan.FromSeconds(1.0 / 60);
                for (int i = 1; i <= 60; i++)
                {
                    game.Screens.Update(new GameTime(TimeSpan.FromTicks(step.Ticks * i), step));
                    // After 10 steps, about 1/6 s, the old main menu is still present while it
                    // transitions off.
                    if (i == 10)
                        Assert.Contains(old[1], game.Screens.GetScreens());
                }
                // The old screens are gone, but nothing new comes before the loading line is drawn.
                Assert.IsType<LoadingScreen>(game.Screens.GetScreens().Single());
                // Two full frames draw the loading screen and then let it add the new screens, so
                // a fresh main menu replaces the old one.
                game.Frames(2);
                Assert.IsType<MainMenuScreen>(TopScreen);
                Assert.NotSame(old[1], TopScreen);
            });
        }

        [Fact]
        public void ConnectionLostPopsUpAndLeadsBackToTheMainMenu()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenuScreen menu = game.Top<MainMenuScreen>();
                // The connection-lost screen is added over the menu as a popup.
                game.Screens.AddScreen(new ConnectionLostScreen(), PlayerIndex.One);
                game.Frames(1);
                Assert.Equal(ScreenState.Active, menu.ScreenState);
                // The menu stays in the Active state but loses focus to the popup.
                Assert.False(menu.IsActive);
                Press(Keys.Enter);
                // Enter on the popup goes through a LoadingScreen to a new main menu instance.
                game.FramesUntil(() => game.Top<LoadingScreen>() == null, 60);
                Assert.Null(game.Top<ConnectionLostScreen>());
                Assert.IsType<MainMenuScreen>(TopScreen);
                Assert.NotSame(menu, TopScreen);
            });
        }

        [Fact]
        public void SelectionCancelFirstClearsTheSelectionThenLeaves()
        {
            game.Run(() =>
            {
                game.Reset();
                Press(Keys.Enter);
                CharacterSelectionScreen selection = CharacterSelectionScreen.instance;
                // With a second player in, player one's selection waits instead of starting a match.
                selection.HandleInput(Pad(PlayerIndex.Two, Buttons.Start));

                // Enter marks player one's selection, and the first Escape clears it while leaving
                // the screen on top.
                Press(Keys.Enter);
                Assert.True(selection.selectionMade[0]);
                Press(Keys.Escape);
                Assert.False(selection.selectionMade[0]);
                Assert.Same(selection, TopScreen);
                // A second Escape, with nothing selected, leaves for the main menu after 31
                // frames.
                Press(Keys.Escape);
                game.Frames(31);
                Assert.IsType<MainMenuScreen>(TopScreen);
            });
        }

        /// <summary>
        /// The load of a character the player has moved past gets the loader's lock last: the
        /// character shown, and played once selected, stays the highlighted one.
        /// </summary>
        [Fact]
        public void ALateLoadOfACharacterMovedPastKeepsTheHighlightedOne()
        {
            game.Run(() =>
            {
                game.Reset();
                Press(Keys.Enter);
                CharacterSelectionScreen selection = CharacterSelectionScreen.instance;
                // The shown characters are read from the private highlightedChar array, one per
                // player, to follow what player one sees.
                Character[] shown = (Character[])typeof(CharacterSelectionScreen)
                    .GetField("highlightedChar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(selection);
                // Down moves player one to tia; Until waits for tia's load, which runs on a loader
                // thread.
                selection.HandleInput(Input(Keys.Down));
                Until(() => shown[0] != null && shown[0].name == "tia");

                // the loader thread of the first highlight, tio
                typeof(CharacterSelectionScreen).GetMethod("LoadCharacter", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(selection, new object[] { 0, 0 });
                // The late tio load, run after tia's, does not replace the highlighted tia.
                Assert.Equal("tia", shown[0].name);
            });
        }

        [Fact]
        public void SecondPadJoinsWithStartAndBothSelectingStartsATwoPlayerMatch()
        {
            game.Run(() =>
            {
                game.Reset();
                Press(Keys.Enter);
                CharacterSelectionScreen selection = CharacterSelectionScreen.instance;
                // Start on pad two turns on two-player mode, and DPadDown moves player two to
                // entry 1.
                selection.HandleInput(Pad(PlayerIndex.Two, Buttons.Start));
                Assert.True(MenuScreenTwoPlayers.twoPlayers);
                selection.HandleInput(Pad(PlayerIndex.Two, Buttons.DPadDown));
                Assert.Equal(1, selection.selectedEntryPlayer2);

                // Player one selects with the keyboard and player two with A; once both have
                // selected, the match starts.
                selection.HandleInput(Input(Keys.Enter));
                Assert.True(selection.selectionMade[0]);
                selection.HandleInput(Pad(PlayerIndex.Two, Buttons.A));
                Until(() => game.Top<GameplayScreen>() != null);

                Character[] players = GameManager.Instance.players;
                Assert.Equal("tio", players[0].name);
                Assert.Equal("tia", players[1].name);
                // Entry 0 gave player one tio and entry 1 gave player two tia, and both are under
                // player control with no AI in slot 1.
                Assert.True(players[0].playerControlled && players[1].playerControlled);
                Assert.False(players[1].AIControlled);
            });
        }
    }
}
