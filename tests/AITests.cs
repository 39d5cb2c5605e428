/*
 * Runs the computer opponent inside a real match on the shared game thread. Match resets the
 * GameManager and Disc singletons with player one's tio against an AICharacter tia that chases
 * tio, and puts the match straight into play with tio holding the disc. ThrowAt then launches that
 * disc at tia, and the tests step SkinningSampleGame.Update in fixed 16 ms frames, checking tia's
 * state, position, scores and the landing marker. The last test drives a lone character's basic
 * controller with no match at all.
 */
using System;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SkinningSample;
using SkinningSample.GamePlay;
using SkinningSample.GamePlay.Disc;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The computer opponent, in a match run through SkinningSampleGame.Update.
    /// </summary>
    [Collection("Game")]
    public class AITests
    {
        /// <summary>
        /// Every frame reports the same zero total time and 16 ms elapsed, so updates depend only
        /// on the frame count.
        /// </summary>
        static readonly GameTime Step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
        readonly GameFixture game;

        public AITests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Player one's tio against the computer's tia at the given difficulty, in play, tio
        /// holding the disc; returns tia.
        /// </summary>
        Character Match(int difficulty)
        {
            // Each match loads content through a fresh ContentManager on the game's services
            // before any character is built.
            SkinningSampleGame.Instance.LoadContent(new ContentManager(game.Game.Services, "Content"));
            // The difficulty is set before tia's AICharacter and the match are created, and put
            // back to 50 once they are, so later tests start from that value.
            OptionsMenuScreen.difficulty = difficulty;
            Character tio = new Character("tio", 0);
            tio.assignHumanController(PlayerIndex.One);
            Character tia = new Character("tia", 1);
            tia.setAIController(new AICharacter(tia, tio));
            GameManager gm = GameManager.Instance;
            gm.players = new[] { tio, tia };
            // These calls move the match into play at once, without running frames through the
            // start of the round.
            gm.initialize();
            gm.changeState(GameState.startingRound);
            gm.changeState(GameState.inPlay);
            OptionsMenuScreen.difficulty = 50;
            return tia;
        }

        /// <summary>
        /// tio throws straight at a point on the computer's line, sideways from it.
        /// </summary>
        static void ThrowAt(Character com, float sideways)
        {
            Character tio = GameManager.Instance.players[0];
            // Aims from tio at a point offset by sideways along the second axis of tia's position.
            // With sideways 25, the throw passes 25 units to one side of where tia stands.
            Vector2 direction = com.Position2D + new Vector2(0, sideways) - tio.Position2D;
            GameManager.Instance.launchDisc(tio, new LinearTrajectory(direction, tio, false));
        }

        /// <summary>
        /// The condition is checked before each frame and once more at the end. A condition with
        /// side effects therefore runs once per frame plus a final time.
        /// </summary>
        static void FramesUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                SkinningSampleGame.Instance.Update(Step);
            Assert.True(condition());
        }

        [Fact]
        public void CatchesAStraightThrowAndSendsItBackOverTheCentreLine()
        {
            game.Run(() =>
            {
                Character com = Match(50);
                GameManager gm = GameManager.Instance;
                ThrowAt(com, 25);
                FramesUntil(() => com.holding_disc, 90);
                // The catch is done once tia is no longer the next receiver and the disc has
                // crossed to negative X, which is tio's side.
                FramesUntil(() => gm.nextReceiver != com && Disc.Instance.position.X < 0, 120);
                // Still 0 to 0: neither the catch nor the return scored.
                Assert.Equal(new[] { 0, 0 }, gm.scores);
            });
        }

        /// <summary>
        /// Counts frames until tia first moves from where it stood when the throw left. If it never
        /// moves, the count stops at 60.
        /// </summary>
        int FramesToReact(int difficulty)
        {
            Character com = Match(difficulty);
            Vector2 start = com.Position2D;
            ThrowAt(com, 25);
            int frames = 0;
            for (; frames < 60 && com.Position2D == start; frames++)
                SkinningSampleGame.Instance.Update(Step);
            return frames;
        }

        [Fact]
        public void AHigherDifficultyReactsSooner()
        {
            game.Run(() =>
            {
                // Each call builds a new match through Match, so the two counts do not share a
                // round.
                Assert.True(FramesToReact(100) < FramesToReact(0));
            });
        }

        [Fact]
        public void AfterItsBumpItRunsToTheMarkerAndCastsThereUntilItCatches()
        {
            game.Run(() =>
            {
                Character com = Match(50);
                ThrowAt(com, 0);
                // Its bump is forced on; Disc then calls captureBump.
                FramesUntil(() =>
                {
                    // The bump animation is forced before every check, until Disc reports that it
                    // is bumping.
                    com.animationState = PlayerState.BumpingDisc;
                    return Disc.Instance.bumping;
                }, 90);
                // The marker is read on the first frame of the bump.
                Vector2 marker = DiscLandingMarker.Instance.position;
                FramesUntil(() => com.currentState == PlayerState.CastingSuperShot, 120);
                Vector2 castAt = com.Position2D;
                // The cast must start within half the catch distance of the marker.
                Assert.True(Vector2.Distance(castAt, marker) < Disc.MIN_CATCH_DISTANCE / 2);
                FramesUntil(() => com.holding_disc, 200);
                // The position is unchanged between starting the cast and catching, so tia waits
                // in place.
                Assert.Equal(castAt, com.Position2D);
            });
        }

        /// <summary>
        /// BasicAI's mend: the goal orientation is compared in the convention it turns by.
        /// </summary>
        [Fact]
        public void BasicAIRestsOnceTurnedToADiagonalOrientation()
        {
            game.Run(() =>
            {
                Character tia = new Character("tia", 1);
                // The goal orientation (0.6, 0.8) is a unit diagonal, since 0.36 + 0.64 = 1. Three
                // hundred 16 ms updates give the controller 4.8 s to walk there and turn.
                tia.basicController.goTo(tia.Position2D + new Vector2(-20, 10), new Vector2(0.6f, 0.8f));
                for (int i = 0; i < 300; i++)
                    tia.basicController.update(16);
                Assert.Equal(BasicAIState.resting, tia.basicController.state);
                Assert.Equal(PlayerState.Rest, tia.currentState);
            });
        }
    }
}
