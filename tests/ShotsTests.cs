using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SkinningSample;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Throws: straight, curved and super shots, and a super shot sent online.
    /// </summary>
    [Collection("Game")]
    public class ShotsTests
    {
        const float Frame = 1000f / 60;
        readonly GameFixture game;

        public ShotsTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// MonoGame's list of held keys, which Keyboard.GetState reads; the tests pump no window
        /// events, so what is put there stays held.
        /// </summary>
        internal static List<Keys> HeldKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// Player one's tio against ogro, both on their marks, with the disc in tio's hand.
        /// </summary>
        static Character TioHoldingDisc()
        {
            Character tio = new Character("tio", 0);
            tio.assignHumanController(PlayerIndex.One);
            GameManager.Instance.players = new[] { tio, new Character("ogro", 1) };
            Disc.Instance.reset();
            Disc.Instance.attachTo(tio);
            return tio;
        }

        /// <summary>
        /// One input frame of the character with just these keys held.
        /// </summary>
        static void Input(Character c, params Keys[] keys)
        {
            HeldKeys.Clear();
            HeldKeys.AddRange(keys);
            c.inputManager.processInput(Frame);
            HeldKeys.Clear();
        }

        [Fact]
        public void StickThrowBouncesOffTheWallWithYReflected()
        {
            game.Run(() =>
            {
                Character ogro = new Character("ogro", 1);
                // forward and down on player 1's stick: towards -X and +Z on the court
                DiscTrajectory t = new LinearTrajectory(new Vector2(0.8f, -0.6f), ogro, true);
                float wall = GameManager.Instance.stadiumMaxY - GameManager.Instance.discRadius;
                float speed = ogro.shootSpeed;
                float toWall = (wall - 5.21f) / (0.6f * speed);
                t.simulate(toWall + 50);
                Assert.Equal(wall, t.currentPosition.Y, 2);
                Assert.Equal(-0.6f, t.currentDirection.Y, 3);
                t.simulate(100);
                Assert.Equal(61.56f - 0.8f * speed * (toWall + 150), t.currentPosition.X, 2);
                Assert.Equal(wall - 0.6f * speed * 100, t.currentPosition.Y, 2);
            });
        }

        /// <summary>
        /// Up, down or back with Space: the disc still goes to the opponent's side, keeping the
        /// stick's up or down.
        /// </summary>
        [Fact]
        public void AimedThrowAlwaysGoesTowardTheOpponent()
        {
            game.Run(() =>
            {
                Character tio = TioHoldingDisc();
                float diagonal = (float)Math.Sqrt(0.5);
                Keys[] aims = { Keys.Up, Keys.Left, Keys.Down };
                Vector2[] directions = { new Vector2(diagonal, -diagonal), new Vector2(1, 0), new Vector2(diagonal, diagonal) };
                for (int i = 0; i < aims.Length; i++)
                {
                    Disc.Instance.attachTo(tio);
                    Input(tio, aims[i], Keys.Space);
                    DiscTrajectory thrown = Disc.Instance.trajectory;
                    Assert.IsType<LinearTrajectory>(thrown);
                    Assert.Equal(directions[i].X, thrown.initialDirection.X, 3);
                    Assert.Equal(directions[i].Y, thrown.initialDirection.Y, 3);
                }
            });
        }

        [Fact]
        public void QuarterCircleCurvesTheThrowAndOtherMotionsThrowStraight()
        {
            game.Run(() =>
            {
                Character tio = TioHoldingDisc();
                Input(tio, Keys.Down);
                Input(tio, Keys.Down, Keys.Right);
                Input(tio, Keys.Right);
                Input(tio, Keys.Right, Keys.Space);
                DiscTrajectory curve = Disc.Instance.trajectory;
                Assert.IsType<CircularTrajectory>(curve);
                // the stick turned anticlockwise from below, so the disc bends up the stick (court -Z)
                curve.update(400);
                Assert.True(curve.currentPosition.Y < tio.Position2D.Y - 10);

                Disc.Instance.attachTo(tio);
                Input(tio, Keys.Down);
                Input(tio, Keys.Right);
                Input(tio, Keys.Right, Keys.Space);
                Assert.IsType<LinearTrajectory>(Disc.Instance.trajectory);
            });
        }

        /// <summary>
        /// Holds the key for some frames, then lets it go for one; the recorder runs as one of the
        /// game's components.
        /// </summary>
        void Press(Keys key, int frames)
        {
            for (int i = 0; i <= frames; i++)
            {
                HeldKeys.Clear();
                if (i < frames)
                    HeldKeys.Add(key);
                foreach (IndependentInputRecorder r in game.Game.Components.OfType<IndependentInputRecorder>().ToList())
                    r.Update(new GameTime());
            }
        }

        [Fact]
        public void SixPressesWhileCastingThrowTheCharactersOwnSuperShot()
        {
            game.Run(() =>
            {
                Character tio = TioHoldingDisc();
                tio.castSuperShot();
                Press(Keys.Space, 10); // held down: one press
                for (int i = 0; i < 4; i++)
                    Press(Keys.Space, 1);
                Assert.False(tio.checkSuperShot());

                tio.castSuperShot();
                for (int i = 0; i < 6; i++)
                    Press(Keys.Space, 1);
                Assert.True(tio.checkSuperShot());
                tio.superShot();
                Assert.IsType<SpanishSuperShotTrajectory>(Disc.Instance.trajectory);
                IndependentInputRecorder.Instance.finished = true;
                Press(Keys.Space, 0);
            });
        }

        /// <summary>
        /// Tio casts at the marker of a bump and presses six times; Space held while the disc
        /// comes down into his hands throws no normal shot: the catch throws his super shot.
        /// </summary>
        [Fact]
        public void SpaceDuringTheSuperShotCatchThrowsNoNormalShot()
        {
            game.Run(() =>
            {
                GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                SkinningSampleGame.Instance.LoadContent(new ContentManager(game.Game.Services, "Content"));
                Character tio = TioHoldingDisc();
                Character ogro = GameManager.Instance.players[1];
                ogro.assignHumanController(PlayerIndex.Two);
                GameManager gm = GameManager.Instance;
                gm.initialize();
                gm.changeState(GameState.startingRound);
                gm.changeState(GameState.inPlay);
                Disc.Instance.attachTo(ogro);
                tio.holding_disc = false;
                gm.launchDisc(ogro, new LinearTrajectory(tio.Position2D + new Vector2(40, 0), new Vector2(-1, 0), 0.1f));
                while (!Disc.Instance.bumping)
                {
                    Disc.Instance.update(step);
                    tio.animationState = PlayerState.BumpingDisc;
                    gm.update(step);
                }
                tio.currentState = PlayerState.Rest;
                tio.Position2D = DiscLandingMarker.Instance.position;
                gm.update(step);
                Assert.Equal(PlayerState.CastingSuperShot, tio.currentState);
                for (int i = 0; i < 6; i++)
                    Press(Keys.Space, 1);

                HeldKeys.Add(Keys.Space);
                while (Disc.Instance.trajectory is LinearTrajectory && gm.currentState == GameState.inPlay)
                    SkinningSampleGame.Instance.Update(step);
                HeldKeys.Clear();
                Assert.IsType<SpanishSuperShotTrajectory>(Disc.Instance.trajectory);
            });
        }

        /// <summary>
        /// The shot as the peer's NetworkManager.readShotPackage reads it, past its kind and
        /// position, after it went from one session member to the other.
        /// </summary>
        static PacketReader SentOnline(DiscTrajectory sent, ShotTypes kind, out Vector2 shotPos)
        {
            NetworkSession host = NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { new SignedInGamer("Sender", true, true) }, 2, 0, null);
            AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null);
            NetworkSession peer = NetworkSession.Join(found[found.Count - 1], new[] { new SignedInGamer("Receiver", true, true) });
            PacketWriter writer = new PacketWriter();
            sent.sendOverNetwork(writer);
            host.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            peer.LocalGamers[0].ReceiveData(reader, out sender);
            peer.Dispose();
            host.Dispose();
            Assert.Equal(kind, (ShotTypes)reader.ReadByte());
            shotPos = reader.ReadVector2();
            return reader;
        }

        /// <summary>
        /// Both fly side by side: the received one mirrored in X, for the given frames.
        /// </summary>
        static void FlyMirrored(DiscTrajectory sent, DiscTrajectory received, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                sent.simulate(Frame);
                received.simulate(Frame);
                Assert.Equal(-sent.currentPosition.X, received.currentPosition.X, 2);
                Assert.Equal(sent.currentPosition.Y, received.currentPosition.Y, 2);
            }
        }

        [Fact]
        public void GermanShotReceivedOnlineFliesTheSenderPathMirrored()
        {
            game.Run(() =>
            {
                DiscTrajectory sent = new GermanSuperShotTrajectory(new Vector2(-61.56f, 5.21f), new Vector2(1, 0), 0.1875f, 1234, true);
                Vector2 shotPos;
                PacketReader reader = SentOnline(sent, ShotTypes.German, out shotPos);
                FlyMirrored(sent, GermanSuperShotTrajectory.receiveFromNetwork(shotPos, reader), 150);
                Assert.NotEqual(new Vector2(1, 0), sent.currentDirection);
            });
        }

        /// <summary>
        /// The vertical super shot reaches the peer as a straight shot along its heading.
        /// </summary>
        [Fact]
        public void VerticalSuperShotReceivedOnlineFliesTheSenderHeadingMirrored()
        {
            game.Run(() =>
            {
                Character tio = new Character("tio", 0);
                DiscTrajectory sent = new VerticalSuperShot(tio, 1);
                Vector2 shotPos;
                PacketReader reader = SentOnline(sent, ShotTypes.Linear, out shotPos);
                FlyMirrored(sent, LinearTrajectory.receiveFromNetwork(shotPos, reader), 30);
            });
        }

        /// <summary>
        /// A copy of player one's curve, as the landing marker and the computer opponent fly one,
        /// bounces off the wall as the curve does.
        /// </summary>
        [Fact]
        public void PlayerOnesCurveAndItsCopyBounceOffTheWallAlike()
        {
            game.Run(() =>
            {
                Character ogro = new Character("ogro", 1);
                CurveParameters c = new CurveParameters { direction = new Vector2(1, 0), radius = 30, right = true };
                DiscTrajectory curve = new CircularTrajectory(ogro.Position2D, ogro.shootSpeed, c, ogro);
                DiscTrajectory copy = curve.clone();
                float wall = GameManager.Instance.stadiumMaxY - GameManager.Instance.discRadius;
                bool bounced = false;
                for (int i = 0; i < 150; i++)
                {
                    curve.simulate(Frame);
                    copy.simulate(Frame);
                    bounced |= Math.Abs(curve.currentPosition.Y) == wall;
                    Assert.Equal(curve.currentPosition.X, copy.currentPosition.X, 2);
                    Assert.Equal(curve.currentPosition.Y, copy.currentPosition.Y, 2);
                }
                Assert.True(bounced);
            });
        }
    }
}
