/*
 * Checks the match flow and GameManager's rules. The first test drives the real menus: it gives
 * key presses to the screens and runs fixture frames from the main menu, through selection and two
 * rounds, to the end menu and back. The others build a two-human match with InPlay, which needs no
 * AI, and step gm.update or SkinningSampleGame.Update in 16 ms frames. They check scoring,
 * serving, throwing, bumps, round ends and the set and tiebreak rules. EndRound and Next push
 * GameManager through round ends with set scores, so the tests can play several rounds without
 * playing them out.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GameStateManagement;
using GameStateManagement.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using SkinningSample;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The match: a single-player match from the selection screen to the end menu,
    /// then GameManager's rules.
    /// </summary>
    [Collection("Game")]
    public class MatchTests
    {
        static readonly GameTime Step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
        readonly GameFixture game;

        public MatchTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Only the first keyboard slot is set, holding the one key.
        /// </summary>
        static InputState Press(Keys key)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            return input;
        }

        /// <summary>
        /// Frames until the condition holds; the selection screen loads characters on its own
        /// threads, so this also waits on the clock (at most 30 s).
        /// </summary>
        void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "condition not reached");
                game.Frames(1);
                // The sleep gives the selection screen's loading threads time between frames.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Updates the gameplay screen in steps of 100 ms until the condition holds, running one
        /// whole frame (update and draw) whenever the state on show changes, so each sign is drawn.
        /// </summary>
        void Play(GameplayScreen screen, Func<bool> condition)
        {
            GameManager gm = GameManager.Instance;
            // Tracks the draw state so that a full frame is run once for each state on show.
            GameState shown = gm.drawState;
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < 1000, "condition not reached");
                // Both flags false tell the GameStateManagement screen that it has focus and is
                // not covered. A 100 ms step moves the match clock ten times faster than a game
                // frame.
                screen.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)), false, false);
                if (gm.drawState != shown)
                {
                    shown = gm.drawState;
                    game.Frames(1);
                }
            }
        }

        [Fact]
        public void SinglePlayerMatchRunsFromSelectionToTheEndMenu()
        {
            game.Run(() =>
            {
                GameManager gm = GameManager.Instance;
                game.Reset();
                // The next frame lets the screen this opens be added before
                // CharacterSelectionScreen.instance receives its Enter.
                game.Top<MainMenuScreen>().HandleInput(Press(Keys.Enter));
                game.Frames(1);
                CharacterSelectionScreen.instance.HandleInput(Press(Keys.Enter));
                Until(() => game.Top<GameplayScreen>() != null);
                GameplayScreen screen = game.Top<GameplayScreen>();
                Assert.Equal("tio", gm.players[0].name);
                Assert.True(gm.players[1].AIControlled);
                // The match has not started yet. Play then advances it through its states.
                Assert.Equal(GameState.startingMatch, gm.currentState);

                // Two rounds won by the player, with the clock cut short after a goal.
                for (int round = 1; round <= 2; round++)
                {
                    Play(screen, () => gm.currentState == GameState.inPlay);
                    Assert.Equal(round, gm.set);
                    Assert.NotNull(Disc.Instance.attachedTo);
                    // Three points for player one, then the clock is cut to 1.
                    gm.score(0, 3);
                    gm.roundTime = 1;
                    Play(screen, () => gm.currentState == GameState.endingRound);
                    // After round one, roundsWon[0] is 1; after round two, it is 2.
                    Assert.Equal(round, gm.roundsWon[0]);
                }
                Play(screen, () => gm.currentState == GameState.endingMatch);
                Assert.Equal(0, gm.roundWinner);
                // After the match ends, the end menu appears, with the state Finished.
                Play(screen, () => game.Top<EndGameMenuScreen>() != null);
                Assert.Equal(GameState.Finished, gm.currentState);

                game.Frames(30);
                game.Top<EndGameMenuScreen>().HandleInput(Press(Keys.Enter));
                Until(() => game.Top<MainMenuScreen>() != null);
            });
        }

        /// <summary>
        /// Player one's tio against player two's ogro, in play, with tio serving.
        /// </summary>
        static GameManager InPlay()
        {
            Character tio = new Character("tio", 0);
            // Both characters are human on pads One and Two, so no AI moves them between updates.
            tio.assignHumanController(PlayerIndex.One);
            Character ogro = new Character("ogro", 1);
            ogro.assignHumanController(PlayerIndex.Two);
            GameManager gm = GameManager.Instance;
            gm.players = new[] { tio, ogro };
            gm.initialize();
            gm.changeState(GameState.startingRound);
            gm.changeState(GameState.inPlay);
            return gm;
        }

        static void FreeDisc(float x, float z)
        {
            Disc.Instance.reset();
            // The disc is freed at (x, z) and heads along X toward the wall on its own side at 0.1
            // speed. For x = -81 its direction is (-1, 0).
            Disc.Instance.trajectory = new LinearTrajectory(new Vector2(x, z), new Vector2(Math.Sign(x), 0), 0.1f);
            Disc.Instance.position = new Vector3(x, Disc.Y_DISC_POSITION, z);
        }

        [Fact]
        public void GoalScoresThreeOrFiveNearTheWallsAndTheConcederServes()
        {
            game.Run(() =>
            {
                GameManager gm = InPlay();
                Assert.Same(gm.players[0], Disc.Instance.attachedTo);

                // A disc at X -81 in the middle of the field gives 3 to the second player. After
                // the goal, tio, who conceded, holds the disc again.
                FreeDisc(-81, 10);
                gm.update(Step);
                Assert.Equal(new[] { 0, 3 }, gm.scores);
                Assert.Equal(GameState.scoring, gm.currentState);
                gm.changeState(GameState.inPlay);
                Assert.Same(gm.players[0], Disc.Instance.attachedTo);

                // At X 81 near the side wall (Z -40), the first player gets 5, and ogro then
                // serves.
                FreeDisc(81, -40);
                gm.update(Step);
                Assert.Equal(new[] { 5, 3 }, gm.scores);
                gm.changeState(GameState.inPlay);
                Assert.Same(gm.players[1], Disc.Instance.attachedTo);
            });
        }

        [Fact]
        public void ThrowOnlyWhileHolding()
        {
            game.Run(() =>
            {
                GameManager gm = InPlay();
                Character tio = gm.players[0], ogro = gm.players[1];
                DiscTrajectory t = new LinearTrajectory(tio.initialDirection, tio, false);
                // Neither a launch by ogro, who does not hold the disc, nor a launch by tio with
                // no trajectory leaves a trajectory on the disc.
                gm.launchDisc(ogro, new LinearTrajectory(ogro.initialDirection, ogro, false));
                gm.launchDisc(tio, null);
                Assert.Null(Disc.Instance.trajectory);
                gm.launchDisc(tio, t);
                Assert.Same(t, Disc.Instance.trajectory);
                Assert.False(tio.holding_disc);
                Assert.Equal(PlayerState.Shooting, tio.currentState);
                Assert.Same(ogro, gm.nextReceiver);
                // tio no longer holds the disc, so this second launch leaves t in place.
                gm.launchDisc(tio, new LinearTrajectory(tio.initialDirection, tio, false));
                Assert.Same(t, Disc.Instance.trajectory);
            });
        }

        [Fact]
        public void BumpedDiscLandsOnItsMarkerForTwoAndItsReceiverCastsThere()
        {
            game.Run(() =>
            {
                SkinningSampleGame.Instance.LoadContent(new ContentManager(game.Game.Services, "Content"));
                GameManager gm = InPlay();
                Character tio = gm.players[0], ogro = gm.players[1];
                // The disc starts 40 units short of ogro's X and heads straight at ogro.
                gm.launchDisc(tio, new LinearTrajectory(ogro.Position2D - new Vector2(40, 0), new Vector2(1, 0), 0.1f));
                for (int i = 0; i < 100 && !Disc.Instance.bumping; i++)
                {
                    Disc.Instance.update(Step);
                    // The bump animation is forced between disc and manager updates, for up to 100
                    // frames, until the disc bumps.
                    ogro.animationState = PlayerState.BumpingDisc;
                    gm.update(Step);
                }
                Assert.True(Disc.Instance.bumping);
                Vector2 marker = DiscLandingMarker.Instance.position;
                Assert.True(ogro.inLimits(marker));

                ogro.setState(PlayerState.Rest);
                // When ogro rests on the marker, one update starts its cast.
                ogro.Position2D = marker;
                gm.update(Step);
                Assert.Equal(PlayerState.CastingSuperShot, ogro.currentState);

                // Away from the marker nobody catches it: it lands there, 2 points for tio.
                ogro.Position2D = new Vector2(marker.X < 45 ? 80 : 10, marker.Y < 0 ? 45 : -45);
                Vector2 last = Disc.Instance.Position2D;
                while (gm.currentState == GameState.inPlay)
                {
                    last = Disc.Instance.Position2D;
                    SkinningSampleGame.Instance.Update(Step);
                }
                Assert.Equal(new[] { 2, 0 }, gm.scores);
                // The last disc position in play is within 1 unit of the marker.
                Assert.True(Vector2.Distance(last, marker) < 1);
                IndependentInputRecorder.Instance.finished = true;
            });
        }

        [Fact]
        public void RoundEndingDuringACastStartsTheNextWithBothFreeOnTheirMarks()
        {
            game.Run(() =>
            {
                SkinningSampleGame.Instance.LoadContent(new ContentManager(game.Game.Services, "Content"));
                GameManager gm = InPlay();
                Character ogro = gm.players[1];
                ogro.Position2D = new Vector2(30, -20);
                // The cast starts directly, with ogro away from its starting mark.
                ogro.castSuperShot();
                Assert.Equal(PlayerState.CastingSuperShot, ogro.currentState);

                gm.roundTime = 1;
                // With the clock at 1, one frame ends the round in the middle of the cast.
                SkinningSampleGame.Instance.Update(Step);
                Assert.Equal(GameState.endingRound, gm.currentState);
                while (gm.currentState != GameState.inPlay)
                    SkinningSampleGame.Instance.Update(Step);
                // After the round restarts, the cast is gone, and each player is within 1 unit of
                // its initial position.
                Assert.NotEqual(PlayerState.CastingSuperShot, ogro.currentState);
                Assert.True(IndependentInputRecorder.Instance.finished);
                foreach (Character p in gm.players)
                    Assert.True(Vector2.Distance(p.Position2D, p.initialPosition) < 1);
            });
        }

        /// <summary>
        /// Sets the scores of a round and ends it with one update. If an earlier round is still
        /// ending, it is first run to startingRound and put into play, so calls can follow each
        /// other.
        /// </summary>
        static void EndRound(GameManager gm, int score0, int score1)
        {
            if (gm.currentState != GameState.inPlay)
            {
                while (gm.currentState == GameState.endingRound)
                    gm.update(Step);
                Assert.Equal(GameState.startingRound, gm.currentState);
                gm.changeState(GameState.inPlay);
            }
            gm.scores[0] = score0;
            gm.scores[1] = score1;
            gm.roundTime = 1;
            gm.update(Step);
            Assert.Equal(GameState.endingRound, gm.currentState);
        }

        /// <summary>
        /// Runs a round's end to its conclusion and returns the state that follows, such as
        /// startingRound or endingMatch.
        /// </summary>
        static GameState Next(GameManager gm)
        {
            while (gm.currentState == GameState.endingRound)
                gm.update(Step);
            return gm.currentState;
        }

        [Fact]
        public void HigherScoreWinsTheRoundAndTwoRoundsTheMatch()
        {
            game.Run(() =>
            {
                GameManager gm = InPlay();
                EndRound(gm, 6, 3);
                Assert.Equal(new[] { 1, 0 }, gm.roundsWon);
                // oldRoundsWon still holds the tally from before this round.
                Assert.Equal(new[] { 0, 0 }, gm.oldRoundsWon);
                EndRound(gm, 3, 3);
                // In a tie (3 to 3), nobody wins the round: roundWinner is -1 and roundsWon is
                // unchanged.
                Assert.Equal(-1, gm.roundWinner);
                Assert.Equal(new[] { 1, 0 }, gm.roundsWon);
                EndRound(gm, 5, 0);
                // Before the second win is counted, oldRoundsWon shows the earlier 1 to 0.
                Assert.Equal(new[] { 1, 0 }, gm.oldRoundsWon);
                Assert.Equal(GameState.endingMatch, Next(gm));
                Assert.Equal(0, gm.roundWinner);
                // The end of the match runs on to leavingGameScreen.
                while (gm.currentState == GameState.endingMatch)
                    gm.update(Step);
                Assert.Equal(GameState.leavingGameScreen, gm.currentState);
            });
        }

        [Fact]
        public void UndecidedAfterTheThirdSetGoesToATiebreakThatDecides()
        {
            game.Run(() =>
            {
                GameManager gm = InPlay();
                EndRound(gm, 0, 0);
                EndRound(gm, 2, 2);
                // Two ties and one win leave 1 to 0 after three sets, which is not a decided
                // match.
                EndRound(gm, 3, 0);
                Assert.Equal(GameState.startingRound, Next(gm));
                // A fourth set starts as the tiebreak.
                Assert.Equal(4, gm.set);
                EndRound(gm, 0, 3);
                Assert.Equal(new[] { 1, 1 }, gm.roundsWon);
                Assert.Equal(GameState.endingMatch, Next(gm));
                // At 1 to 1, the tiebreak decides the match for the second player, who won it.
                Assert.Equal(1, gm.roundWinner);
            });
        }
    }
}
