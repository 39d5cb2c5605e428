using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GameStateManagement;
using GameStateManagement.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Particle3DSample.Network;
using SkinningSample;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Online play against a remote console that the test plays through the Net
    /// stand-in. NetworkGameStarter reads LB/RB from GamePad itself, so player one's pad is an
    /// SDL virtual gamepad; the matchmaking loop runs on its own thread, so waits are wall-clock.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests
    {
        const int PeerCharacter = 2; // "ogro"
        readonly GameFixture game;

        public NetworkTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The remote console: it hosts a session and answers the game's matchmaking packets.
        /// </summary>
        class Peer
        {
            public readonly NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch,
                new[] { new SignedInGamer("Peer", true, true) }, 2, 0, null);
            public readonly PacketWriter writer = new PacketWriter();
            readonly PacketReader reader = new PacketReader();
            public int joins, leaves;
            public bool gameAccepted, gameSelected;

            public Peer()
            {
                session.GamerJoined += (s, e) => joins++;
                session.GamerLeft += (s, e) => leaves++;
            }

            public LocalNetworkGamer Me { get { return session.LocalGamers[0]; } }

            /// <summary>
            /// Raises the session's events and reads the game's accept and selection flags.
            /// </summary>
            public void Receive()
            {
                session.Update();
                while (Me.IsDataAvailable)
                {
                    NetworkGamer sender;
                    Me.ReceiveData(reader, out sender);
                    PackageTypes type = (PackageTypes)reader.ReadByte();
                    if (type == PackageTypes.NGSAccept)
                        gameAccepted = reader.ReadBoolean();
                    if (type == PackageTypes.NGSCharSelect)
                        gameSelected = reader.ReadBoolean();
                }
            }

            /// <summary>
            /// Accepts, then sends its chosen character, acknowledging the game's choice.
            /// </summary>
            public void Handshake()
            {
                Receive();
                if (!gameAccepted)
                {
                    writer.Write((byte)PackageTypes.NGSAccept);
                    writer.Write(true);
                    writer.Write(false);
                }
                else
                {
                    writer.Write((byte)PackageTypes.NGSCharSelect);
                    writer.Write(true);
                    writer.Write(PeerCharacter);
                    writer.Write(gameSelected);
                }
                Me.SendData(writer, SendDataOptions.InOrder);
            }

            public void SendState(PackageTypes state)
            {
                writer.Write((byte)state);
                Me.SendData(writer, SendDataOptions.Reliable);
            }
        }

        /// <summary>
        /// Player one's gamepad, an SDL virtual game controller handed to MonoGame's GamePad.
        /// </summary>
        static class Pad
        {
            public const int LB = 9, RB = 10; // SDL_CONTROLLER_BUTTON_LEFTSHOULDER / RIGHTSHOULDER
            const string Sdl = "libSDL2-2.0.so.0";
            [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
            [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
            [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
            [DllImport(Sdl)] static extern void SDL_JoystickUpdate();
            static IntPtr joystick;

            /// <summary>
            /// Holds or releases a button; the pad is plugged in on first use and stays for the run
            /// (unplugging it would pause later matches).
            /// </summary>
            public static void Set(int button, bool down)
            {
                if (joystick == IntPtr.Zero)
                {
                    int index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                    joystick = SDL_JoystickOpen(index);
                    typeof(GamePad).GetMethod("AddDevice", BindingFlags.NonPublic | BindingFlags.Static)
                                   .Invoke(null, new object[] { index });
                }
                SDL_JoystickSetVirtualButton(joystick, button, (byte)(down ? 1 : 0));
                SDL_JoystickUpdate();
            }
        }

        static InputState Press(Keys key)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            return input;
        }

        /// <summary>
        /// Runs frames, doing the step each time, until the condition holds (at most 20 s).
        /// </summary>
        void Until(Func<bool> condition, Action step)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "condition not reached");
                step();
                game.Frames(1);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// With trial off and a gamer signed in, opens the selection screen, where the game
        /// finds the peer's session and joins it; then runs the test and leaves everything off.
        /// </summary>
        void Online(Action<Peer> test)
        {
            Guide.SetTrialModeForTests(false);
            Gamer.SignedInGamers.SignIn(PlayerIndex.One, new SignedInGamer("Player", true, true));
            Peer peer = new Peer();
            try
            {
                game.Reset();
                game.Top<MainMenuScreen>().HandleInput(Press(Keys.Enter));
                Until(() => peer.joins == 1, peer.Receive);
                test(peer);
            }
            finally
            {
                Pad.Set(Pad.LB, false);
                Pad.Set(Pad.RB, false);
                peer.session.Dispose();
                Thread loop = NetworkGameStarter.instance.t;
                NetworkGameStarter.instance.initialize(false);
                if (loop != null)
                    loop.Join();
                if (NetworkGameStarter.instance.networkSession != null)
                    NetworkGameStarter.instance.networkSession.Dispose();
                GameManager.Instance.endNetworkGame();
                Gamer.SignedInGamers.SignOut(PlayerIndex.One);
                Guide.SetTrialModeForTests(true);
                game.Reset();
            }
        }

        /// <summary>
        /// LB accepts, the peer picks ogro, the player picks tio: the online match loads.
        /// </summary>
        void StartMatch(Peer peer)
        {
            Pad.Set(Pad.LB, true);
            Until(() => peer.gameAccepted, peer.Handshake);
            Pad.Set(Pad.LB, false);
            Until(() => CharacterSelectionScreen.OnlineGame, peer.Handshake);
            CharacterSelectionScreen.instance.HandleInput(Press(Keys.Enter));
            Until(() => game.Top<GameplayScreen>() != null && game.Top<GameplayScreen>().IsActive, peer.Handshake);
        }

        /// <summary>
        /// The online match, past the vs sign into play; returns the peer's character.
        /// </summary>
        Character StartPlay(Peer peer)
        {
            StartMatch(peer);
            peer.SendState(PackageTypes.ReturnToPlay);
            Until(() => GameManager.Instance.currentState == GameState.inPlay, () => { });
            return GameManager.Instance.players[1];
        }

        [Fact]
        public void AcceptedChallengeLoadsOnlineMatchAgainstPeersCharacter()
        {
            game.Run(() => Online(peer =>
            {
                StartMatch(peer);
                Character[] players = GameManager.Instance.players;
                Assert.True(GameManager.Instance.isNetworkGame);
                Assert.Equal("tio", players[0].name);
                Assert.Equal("ogro", players[1].name);
                Assert.True(players[1].remotelyControlled);
                Assert.Equal("Peer", players[1].playerName);
            }));
        }

        [Fact]
        public void PeerPositionAndShotMoveRemotePlayerMirrored()
        {
            game.Run(() => Online(peer =>
            {
                StartMatch(peer);
                Character remote = GameManager.Instance.players[1];
                peer.SendState(PackageTypes.ReturnToPlay);
                Until(() => Vector2.Distance(remote.Position2D, new Vector2(40, 10)) < 1, () =>
                {
                    peer.writer.Write((byte)PackageTypes.Normal);
                    peer.writer.Write(0f);
                    peer.writer.Write(0f);
                    peer.writer.Write(new Vector2(-40, 10));
                    peer.writer.Write(new Vector2(1, 0));
                    peer.Me.SendData(peer.writer, SendDataOptions.InOrder);
                });

                peer.writer.Write((byte)PackageTypes.Shot);
                new CircularTrajectory(20, new Vector2(-40, 10), new Vector2(1, 0), 0.05f, true).sendOverNetwork(peer.writer);
                peer.Me.SendData(peer.writer, SendDataOptions.Reliable);
                Until(() => Disc.Instance.justThrownBy == remote, peer.Receive);
                Assert.IsType<CircularTrajectory>(Disc.Instance.trajectory);
                Assert.False(Disc.Instance.attached);
            }));
        }

        /// <summary>
        /// The peer's packet, in its own coordinates: a type, the timing header, then the fields.
        /// </summary>
        static void SendTimed(Peer peer, PackageTypes type, Vector2 position, bool? onFire = null)
        {
            peer.writer.Write((byte)type);
            peer.writer.Write(0f);
            peer.writer.Write(0f);
            peer.writer.Write(position);
            if (onFire.HasValue)
                peer.writer.Write(onFire.Value);
            peer.Me.SendData(peer.writer, SendDataOptions.InOrder);
        }

        static void SendShot(Peer peer, DiscTrajectory shot)
        {
            peer.writer.Write((byte)PackageTypes.Shot);
            shot.sendOverNetwork(peer.writer);
            peer.Me.SendData(peer.writer, SendDataOptions.Reliable);
        }

        /// <summary>
        /// The peer leaves in the frame the player starts a roll: that frame sends nothing, and
        /// the match ends in ConnectionLostScreen.
        /// </summary>
        [Fact]
        public void PeerLeavingMatchShowsConnectionLost()
        {
            game.Run(() => Online(peer =>
            {
                StartPlay(peer);
                peer.session.Dispose();
                ShotsTests.HeldKeys.AddRange(new[] { Keys.Right, Keys.Space });
                try
                {
                    Until(() => game.Top<ConnectionLostScreen>() != null, () => { });
                }
                finally
                {
                    ShotsTests.HeldKeys.Clear();
                }
                Assert.False(GameManager.Instance.isNetworkGame);
                Assert.Null(NetworkManager.instance.networkSession);
                Assert.Equal(0, NetworkManager.instance.packetWriter.BaseStream.Length);
                Assert.NotEqual(PlayerState.Rolling, GameManager.Instance.players[0].currentState);
            }));
        }

        [Fact]
        public void PeerLeavingDuringLoadingShowsConnectionLost()
        {
            game.Run(() => Online(peer =>
            {
                Pad.Set(Pad.LB, true);
                Until(() => peer.gameAccepted, peer.Handshake);
                Pad.Set(Pad.LB, false);
                Until(() => CharacterSelectionScreen.OnlineGame, peer.Handshake);
                CharacterSelectionScreen.instance.HandleInput(Press(Keys.Enter));
                Until(() => game.Top<LoadingScreen>() != null, peer.Handshake);
                peer.session.Dispose();
                Until(() => game.Top<ConnectionLostScreen>() != null, () => { });
                Assert.False(GameManager.Instance.isNetworkGame);
                Assert.False(NetworkGameStarter.active);
            }));
        }

        /// <summary>
        /// The peer bumps and casts on fire, after a super shot of the player's own: the remote
        /// character catches the disc, and its super shot is the one the peer's packet brings.
        /// </summary>
        [Fact]
        public void RemoteSuperShotCatchWaitsForThePeersShot()
        {
            game.Run(() => Online(peer =>
            {
                Character remote = StartPlay(peer);
                NetworkManager.instance.burning = true;
                Character player = GameManager.Instance.players[0];
                Disc.Instance.attachTo(player);
                GameManager.Instance.launchDisc(player, new LinearTrajectory(player.initialDirection, player, false));

                peer.writer.Write((byte)PackageTypes.DiscBump);
                peer.writer.Write(new Vector2(-50, 10));
                peer.writer.Write(new Vector2(-40, 5));
                peer.Me.SendData(peer.writer, SendDataOptions.Reliable);
                Until(() => remote.holding_disc && Disc.Instance.attached, () => SendTimed(peer, PackageTypes.OnCastPosition, new Vector2(-40, 5), true));

                SendShot(peer, new GermanSuperShotTrajectory(new Vector2(-40, 5), new Vector2(1, 0), 0.1875f, 1234, true));
                Until(() => Disc.Instance.justThrownBy == remote, peer.Receive);
                Assert.IsType<GermanSuperShotTrajectory>(Disc.Instance.trajectory);
            }));
        }

        /// <summary>
        /// In a new game the peer bumps first: the disc comes down on the point the peer sent
        /// when the bump's time is up.
        /// </summary>
        [Fact]
        public void PeersFirstBumpLandsOnTheSentPointWhenItsTimeIsUp()
        {
            game.Run(() => Online(peer =>
            {
                // No bump of this side's has come before, as in a game just started.
                typeof(Disc).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                StartPlay(peer);
                peer.writer.Write((byte)PackageTypes.DiscBump);
                peer.writer.Write(new Vector2(-10, 0));
                peer.writer.Write(new Vector2(-20, -20));
                peer.Me.SendData(peer.writer, SendDataOptions.Reliable);
                Until(() => Disc.Instance.bumping, () => { });
                // 3000 ms of frames, and the one that lands it
                game.Frames(181);
                Assert.False(Disc.Instance.bumping);
                Assert.Equal(20, Disc.Instance.position.X, 0);
                Assert.Equal(-20, Disc.Instance.position.Z, 0);
            }));
        }

        /// <summary>
        /// The peer's cast failed and the point was scored: its repeated cast packets do not pin
        /// its character at the old cast spot again.
        /// </summary>
        [Fact]
        public void RepeatedCastPacketsCastOnce()
        {
            game.Run(() => Online(peer =>
            {
                Character remote = StartPlay(peer);
                Until(() => remote.currentState == PlayerState.CastingSuperShot, () => SendTimed(peer, PackageTypes.OnCastPosition, new Vector2(-40, 5), false));
                GameManager.Instance.score(1, 2);
                SendTimed(peer, PackageTypes.OnCastPosition, new Vector2(-40, 5), false);
                game.Frames(5);
                Assert.NotEqual(PlayerState.CastingSuperShot, remote.currentState);
            }));
        }

        /// <summary>
        /// After a match in which the peer threw, a second match against a new peer: the peer's
        /// serve still reaches its character.
        /// </summary>
        [Fact]
        public void SecondOnlineMatchStartsFromClearedState()
        {
            game.Run(() => Online(first =>
            {
                StartMatch(first);
                first.SendState(PackageTypes.ReturnToPlay);
                SendShot(first, new LinearTrajectory(new Vector2(-40, 10), new Vector2(1, 0), 0.1f));
                Until(() => Disc.Instance.justThrownBy == GameManager.Instance.players[1], first.Receive);
                GameManager.Instance.currentState = GameState.leavingGameScreen;
                Until(() => game.Top<EndGameMenuScreen>() != null, () => { });
                first.session.Dispose();

                Peer second = new Peer();
                try
                {
                    game.Top<EndGameMenuScreen>().HandleInput(Press(Keys.Enter));
                    Until(() => game.Top<MainMenuScreen>() != null, () => { });
                    game.Top<MainMenuScreen>().HandleInput(Press(Keys.Enter));
                    Until(() => second.joins == 1, second.Receive);
                    Character remote = StartPlay(second);
                    Until(() => Disc.Instance.attachedTo == remote, () => SendTimed(second, PackageTypes.HoldingDisc, new Vector2(-61.56f, 5.21f)));
                }
                finally
                {
                    second.session.Dispose();
                }
            }));
        }

        [Fact]
        public void RightShoulderRefusesAndSearchesAgain()
        {
            game.Run(() => Online(peer =>
            {
                Pad.Set(Pad.RB, true);
                Until(() => peer.leaves >= 1, peer.Receive);
                Pad.Set(Pad.RB, false);
                Until(() => peer.joins > 1 && peer.session.AllGamers.Count == 2, peer.Receive);
            }));
        }
    }
}
