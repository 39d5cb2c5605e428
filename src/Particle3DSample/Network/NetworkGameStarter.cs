/*
 * Runs two-player online matchmaking on a background loop thread. The loop joins an available
 * PlayerMatch session, or creates one if none can be joined, and waits for the local player to
 * accept the opponent with the shoulder buttons. It then trades accept and character-selection
 * packets until both sides agree, and flags that the match should load. initialize switches the
 * loop on or off and resets the handshake. autoUpdate starts the thread, which calls update every
 * 20 ms; update pumps the session through UpdateNetworkSession, UpdateLocalGamer and
 * ReadIncomingPackets. Session events reset state through initialize, and Draw, on the game
 * thread, reads the same flags and message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Particle3DSample.Screens;
using GameStateManagement.Screens;
using SkinningSample.Network;

namespace Particle3DSample.Network
{
    /// <summary>
    /// adapted from the SkinnedMdoel Sample for XNA4
    /// </summary>
    class NetworkGameStarter
    {
        #region consts and vars

        /// <summary>
        /// pretty much useless for xna 4, session not working w/o this
        /// </summary>
        TimeSpan SIMULATED_LATENCY = new TimeSpan(0, 0, 0, 0, 0);
        
        /// <summary>
        /// no longer usable probably
        /// </summary>
        const float SIMULATED_PACKAGE_LOSS = 0;

        public bool returnToCharSelectForMultiplayerGame;

        /// <summary>
        /// Opponent's character index; -1 means none. Filled from NGSCharSelect packets and applied
        /// to the selection screen only when it is in 0..2.
        /// </summary>
        public int remoteCharacter = -1;

        /// <summary>
        /// Milliseconds; compared with the TotalMilliseconds elapsed since lastPackageSentTime.
        /// </summary>
        const float timeBetweenMessages = 50;

        /// <summary>
        /// Used both as the session capacity and as the gamer count that means the opponent has
        /// arrived.
        /// </summary>
        const int maxGamers = 2;
        /// <summary>
        /// Passed to NetworkSession.Find as the number of local gamers that will join.
        /// </summary>
        const int maxLocalGamers = 1;

        /// <summary>
        /// Shared by every send; each UpdateLocalGamer call writes one packet and SendData sends
        /// it.
        /// </summary>
        public PacketWriter packetWriter = new PacketWriter();
        public PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Measured on the loop's own 20 ms tick clock, not wall time.
        /// </summary>
        TimeSpan lastPackageSentTime;

        /// <summary>
        /// Set once an opponent is in the session, either by joining a host or by
        /// GamerJoinedEventHandler on the host side.
        /// </summary>
        public bool connected = false;
        /// <summary>
        /// accepted means the local player pressed LB. acceptedACK means the opponent has echoed
        /// that acceptance back. remotelyAccepted means the opponent accepted.
        /// </summary>
        bool accepted = false;
        bool acceptedACK = false;
        bool remotelyAccepted = false;
        public int localCharacter = -1;
        /// <summary>
        /// localCharSelected mirrors selectionMade[0]. localCharACK turns true when the opponent
        /// echoes our selection or sends NGSLoading. remoteCharSelected records the opponent's
        /// confirmed pick.
        /// </summary>
        bool localCharSelected = false;
        bool localCharACK = false;
        bool remoteCharSelected = false;
        /// <summary>
        /// True only while all six handshake flags hold; see the last line of UpdateLocalGamer.
        /// </summary>
        public bool loadingNetworkGame = false;

        /// <summary>
        /// Static and polled by autoLoop without a lock; clearing it ends the loop after its
        /// current tick.
        /// </summary>
        public static bool active = false;

        /// <summary>
        /// Only used as the owner of the ConnectionLostScreen pushed when the session drops.
        /// </summary>
        public PlayerIndex? ControllingPlayer;

        public NetworkSession networkSession;

        /// <summary>
        /// Holds exception messages, session end reasons, or the name of the last packet type sent.
        /// </summary>
        public string errorMessage;
        /// <summary>
        /// Text that Draw shows while the loop is active; written by DrawMessage from both threads.
        /// </summary>
        string showedMessage;

        /// <summary>
        /// True after this instance created a session. It keeps update from tearing the hosted
        /// session down while waiting for an opponent.
        /// </summary>
        public bool isNetworkServer = false;

        /// <summary>
        /// While true, the send check in UpdateNetworkSession passes whatever the elapsed time.
        /// </summary>
        bool initPackageTime = false;

        public string opponentGamerTag;

        public static NetworkGameStarter instance;

        float waitTime;
        bool firstTime;
        #endregion

        #region main process

        /// <summary>
        /// for network matchmaking, from NetworkSetupScreen.cs line 38
        /// </summary>
        public void CreateSession()
        {
            // Cleared so that, for a host, only GamerJoinedEventHandler can set it once an
            // opponent arrives.
            connected = false;

            DrawMessage("Creating session...");
            
            try
            {
                List<SignedInGamer> playersInGame = new List<SignedInGamer>();
                // The session starts with just the gamer on the selection screen's controlling
                // pad. A missing ControllingPlayer throws here and lands in the catch below.
                playersInGame.Add(Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value]);

                // Two gamer slots, zero private slots, no session properties.
                networkSession = NetworkSession.Create(
                                        NetworkSessionType.PlayerMatch, playersInGame,
                                        maxGamers, 0, null);

                networkSession.SimulatedLatency = SIMULATED_LATENCY;
                networkSession.SimulatedPacketLoss = SIMULATED_PACKAGE_LOSS;

                HookSessionEvents();
                // Set only after creation succeeds. On failure it stays false, so the next update
                // tries to join again.
                isNetworkServer = true;
            }
            catch (Exception e)
            {
                isNetworkServer = false;
                errorMessage = e.Message;
            }
        }


        /// <summary>
        /// for network matchmaking, found a session and joined it
        /// </summary>
        public void JoinSession()
        {
            // Cleared first so that a failed search counts as "not hosting" and the next update
            // retries.
            isNetworkServer = false;
            // Search for sessions.
            try
            {
                // The using block disposes the found collection once the join attempts end.
                using (AvailableNetworkSessionCollection availableSessions =
                                            NetworkSession.Find(NetworkSessionType.PlayerMatch,
                                            maxLocalGamers, null))
                {
                    int i = 0;
                    // The loop stops after the first successful Join, because connected becomes
                    // true. A Join that throws jumps to the catch and skips any remaining
                    // sessions.
                    for (; i < availableSessions.Count && !connected; i++)
                    {
                        networkSession = NetworkSession.Join(availableSessions[i]);

                        networkSession.SimulatedLatency = SIMULATED_LATENCY;
                        networkSession.SimulatedPacketLoss = SIMULATED_PACKAGE_LOSS;

                        HookSessionEvents();

                        isNetworkServer = false;
                        // When joining, the opponent is the session host.
                        opponentGamerTag = networkSession.Host.Gamertag;
                        connected = true;
                    }
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
        }

        /// <summary>
        /// for network matchmaking, register game start events
        /// </summary>
        void HookSessionEvents()
        {
            // These three handlers fire from inside networkSession.Update, so they run on the loop
            // thread.
            networkSession.GamerJoined +=
                           new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>
                                                (GamerLeftEventHandler);
            networkSession.SessionEnded +=
                           new EventHandler<NetworkSessionEndedEventArgs>
                                                (SessionEndedEventHandler);
        }

        /// <summary>
        /// for network matchmaking
        /// </summary>
        void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // With maxGamers of 2, a count of 2 means the opponent has arrived. The opponent's
            // gamertag is taken from the joining gamer, never from the local one.
            if (networkSession.AllGamers.Count == maxGamers && !e.Gamer.IsLocal)
            {
                connected = true;

                opponentGamerTag = e.Gamer.Gamertag;
            }
        }

        /// <summary>
        /// for network matchmaking
        /// </summary>
        void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            // Kept before any reset so that initialize restores the same on/off state.
            bool act = active;
            DrawMessage("Opponent refused to match");

            if (networkSession != null)
            {
                // Disposed and nulled here so the checks below and initialize see no session.
                networkSession.Dispose();
                networkSession = null;
            }

            // A running match is ended only if the local player had accepted the challenge.
            if (connected && accepted)
            {
                SkinningSample.GameManager.Instance.endNetworkGame();
            }

            // The lost-connection screen is pushed only when the loop is inactive, an opponent was
            // connected, and a match was loading.
            if (!active && connected && loadingNetworkGame)
            {
                GameStateManagement.ScreenManager.instance.AddScreen(new ConnectionLostScreen(), ControllingPlayer);
            }

            connected = false;
            isNetworkServer = false;

            // With act true this restarts matchmaking on the running thread; with false it stays
            // off.
            initialize(act);
        }

        /// <summary>
        /// return to menu screen when connection is lost
        /// </summary>
        public void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // Captured so that initialize keeps the loop's previous on/off state.
            bool act = active;

            // e is null when UpdateNetworkSession calls this after the player lost sign-in or Live
            // privileges.
            if (e != null)
                errorMessage = e.EndReason.ToString();

            if (networkSession != null)
                networkSession.Dispose();

            networkSession = null;

            if (!isNetworkServer)
                DrawMessage("Opponent refused to match");

            // Not pushed while GameManager is already in its endingMatch state.
            if (!active && connected && loadingNetworkGame && SkinningSample.GameManager.Instance.currentState != SkinningSample.GameState.endingMatch)
            {
                GameStateManagement.ScreenManager.instance.AddScreen(new ConnectionLostScreen(), ControllingPlayer);
            }

            // Ends the match only if the handshake had reached local acceptance.
            if (connected && accepted)
            {
                SkinningSample.GameManager.Instance.endNetworkGame();
            }

            connected = false;
            accepted = false;
            isNetworkServer = false;

            initialize(act);
        }

        #endregion

        #region text message section

        /// <summary>
        /// display network activity or lack thereof
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Shows text only while the character selection screen is active. The first matching
            // case wins: trial mode, then no Live-enabled sign-in, then networking switched off,
            // then the active loop, then local two-player.
            if (CharacterSelectionScreen.instance != null && CharacterSelectionScreen.instance.IsActive)
            {
                if (Guide.IsTrialMode)
                {
                    SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage("Online matches and 3 different characters in the full version");
                    return;
                }
                else if (CharacterSelectionScreen.instance != null &&
                        (!CharacterSelectionScreen.instance.ControllingPlayer.HasValue || Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value] == null ||
                         !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].IsSignedInToLive || !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].Privileges.AllowOnlineSessions))
                {
                    SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage("Sign in to a Gold gamertag on the controller for online play");
                    return;
                }
                else if (!GameStateManagement.OptionsMenuScreen.networkingActive)
                {
                    SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage("Network matchmaking deactivated");
                    return;
                }
                else if (active)
                {
                    // Once we have accepted and the opponent has not, the waiting text replaces
                    // whatever showedMessage holds.
                    if (active && accepted && !remotelyAccepted)
                    {
                        SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage("Waiting for " + opponentGamerTag + " to accept challenge");
                    }
                    else if (showedMessage != null)
                    {
                        SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage(showedMessage);
                    }
                    return;
                }
                else if (GameStateManagement.MenuScreenTwoPlayers.twoPlayers)
                {
                    SkinningSample.Graphics.GraphicsManager.Instance.DrawNetworkMessage("Local two player game");
                    return;
                }
            }
        }

        /// <summary>
        /// from SkinnedModel.cs line 191. Synchronized with update, so the loop thread never uses
        /// a session that is being disposed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void initialize(bool act)
        {
            // When turning on, every requirement is checked first. If one is unmet, nothing is
            // reset and active keeps its old value.
            if (act)
            {
                if (CharacterSelectionScreen.instance == null ||
                    (!CharacterSelectionScreen.instance.ControllingPlayer.HasValue || Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value] == null ||
                     !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].IsSignedInToLive || !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].Privileges.AllowOnlineSessions))
                {
                    return;
                }
                else if (!GameStateManagement.OptionsMenuScreen.networkingActive)
                {
                    return;
                }
                else if (Guide.IsTrialMode)
                {
                    return;
                }

            }

            connected = false;
            accepted = false;

            // wasActive lets a thread start only on an off-to-on change; re-initializing while
            // already on reuses the running thread.
            bool wasActive = active;
            active = act;

            isNetworkServer = false;

            remotelyAccepted = false;

            localCharacter = -1;
            localCharSelected = false;
            localCharACK = false;
            acceptedACK = false;

            loadingNetworkGame = false;

            CharacterSelectionScreen.OnlineGame = false;

            remoteCharacter = -1;
            remoteCharSelected = false;

            // Forces the next connected tick to send a packet at once.
            initPackageTime = true;

            DrawMessage("Initializing network...");

            // Any existing session is dropped; the next update searches again from scratch.
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            // Deactivation lets go of the loop thread, which exits on its own because it checks
            // active and that it is still t.
            if (!act)
            {
                //end main loop
                t = null;

                return;
            }
            else if (!wasActive)
            {
                // Starts a new loop thread only when the loop was previously off.
                autoUpdate();
            }
        }

        public void DrawMatchingMessage()
        {
            DrawMessage("Playing VS " + opponentGamerTag);
        }

        /// <summary>
        /// Only stores the text; Draw displays it on the game thread.
        /// </summary>
        void DrawMessage(string s)
        {
            showedMessage = s;
        }
        #endregion

        #region update functions
        /// <summary>
        /// from XAGameComponent Network/Game.cs. One tick of the loop thread, synchronized with
        /// initialize.
        /// </summary>
        /// <param name="gameTime"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void update(TimeSpan gameTime)
        {
            // Also returns when a tick is already queued but initialize has just switched the loop
            // off.
            if (!active)
            {
                return;
            }

            SignedInGamer signedInGamer = null;
            try
            {
                // A null controllingPlayer makes .Value throw; the catch treats that the same as
                // no signed-in gamer.
                signedInGamer = Gamer.SignedInGamers[SkinningSample.GameManager.controllingPlayer.Value];
            }
            catch (Exception)
            {
                signedInGamer = null;
            }

            if (signedInGamer != null)
            {

                // A host with no opponent skips this block and keeps its session open. Everyone
                // else drops any stale session, tries to join, and creates one if no join
                // succeeded.
                if (!connected && !isNetworkServer)
                {
                    if (networkSession != null)
                    {
                        networkSession.Dispose();
                        networkSession = null;
                    }

                    remotelyAccepted = false;
                    accepted = false;

                    if (!isNetworkServer)
                    {
                        JoinSession();
                        
                        if (!connected)
                        {
                            CreateSession();
                        }
                    }
                    // Resets the character values to 0 rather than the -1 that initialize uses.
                    localCharacter = 0;
                    localCharSelected = false;
                    localCharACK = false;

                    remoteCharacter = 0;
                    remoteCharSelected = false;

                    // Later checks in this tick overwrite this text. With the ordering below, the
                    // loading message wins over the selection and accept prompts.
                    DrawMessage("Looking for opponents");
                }


                if (!accepted && connected)
                {
                    DrawMessage("Press LB to accept challenge from " + opponentGamerTag + " or RB to refuse");
                }
                if (connected && accepted)
                {
                    if (!localCharACK || !remoteCharSelected)
                        DrawMessage("Waiting for character selection");
                }

                if (loadingNetworkGame)
                {
                    DrawMessage("Loading match VS. " + opponentGamerTag);
                }
            }
            else
            {
                DrawMessage("Sign in to access online game functions");
            }

            // Runs even without a signed-in gamer, but acts only when connected and not yet
            // accepted.
            HandleInput();

            if (networkSession != null)
            {
                UpdateNetworkSession(gameTime);
            }
        }

        /// <summary>
        /// Identifies the one loop thread allowed to keep running; replacing it or setting it to
        /// null retires the old thread.
        /// </summary>
        public Thread t = null;
        /// <summary>
        /// True while autoLoop is inside its loop; set back to false when it exits.
        /// </summary>
        bool autoLoopRunning = false;

        /// <summary>
        /// Only one loop thread runs at a time; a running one ends once its replacement takes its
        /// place in t.
        /// </summary>
        public void autoUpdate()
        {
            //if the process was running, it ends when it sees it is no longer t

            //run the main loop
            t = new Thread(() => { autoLoop(); });
            
            // The thread runs until active is false or t points to another thread.
            t.Start();
        }

        private void autoLoop()
        {
            // Simulated clock that advances 20 ms per tick, however long update actually took.
            TimeSpan gameTime = new TimeSpan();

            // r counts dot-animation steps, and z counts ticks spent without a connection.
            int r = 0;
            int z = 0;
            // active is polled without synchronization; setting it to false, or replacing t, ends
            // the loop after the current tick.
            while (active == true && t == Thread.CurrentThread)
            {
                autoLoopRunning = true;
                System.Threading.Thread.Sleep(20);
                gameTime += new TimeSpan(0, 0, 0, 0, 20);

                update(gameTime);

                //if no opponents found, display dots
                if (!connected)
                {
                    // Every 100 unconnected ticks (about 2 s) the text is rebuilt with r % 5 dots.
                    // For example, r = 3 gives three dots and r = 5 gives none again.
                    if (z % 100 == 0)
                    {
                        string p = "Looking for opponents";
                        for (int q = 0; q < r % 5; q++)
                            p += ".";

                        DrawMessage(p);
                        r++;
                    }
                    z++;
                }
            }

            autoLoopRunning = false;
        }

        /// <summary>
        /// from XnaGameComponent Network/NetworkedGame.cs and GameStarter.cs
        /// </summary>
        /// <param name="crtTime"></param>
        void UpdateNetworkSession(TimeSpan crtTime)
        {
            // Losing sign-in, Live or online privileges mid-session is handled as if the session
            // had ended.
            if (!CharacterSelectionScreen.instance.ControllingPlayer.HasValue || Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value] == null ||
                     !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].IsSignedInToLive || !Gamer.SignedInGamers[CharacterSelectionScreen.instance.ControllingPlayer.Value].Privileges.AllowOnlineSessions)
            {
                SessionEndedEventHandler(null, null);
                return;
            }

            if (connected)
            {
                // https://developer.xboxlive.com/en-US/nativecode/live/Pages/article29.aspx

                if ((initPackageTime || (crtTime - lastPackageSentTime).TotalMilliseconds > timeBetweenMessages))
                {
                    lastPackageSentTime = crtTime;

                    // Send state updates for the local gamers.
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        UpdateLocalGamer(gamer);
                    }
                }
            }

            // Pump the underlying session object.
            try
            {
                // Update delivers packets and raises the join, leave and end events. If it throws,
                // the handshake is reset and a fresh search begins on a later tick.
                networkSession.Update();
            }
            catch (Exception e)
            {
                connected = false;
                accepted = false;
                remotelyAccepted = false;
                isNetworkServer = false;

                initialize(active);

                return;
            }

            // Checked again because handlers fired during Update may have cleared connected and
            // disposed the session.
            if (connected)
            {
                // Read any incoming data from network gamers.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    ReadIncomingPackets(gamer);
                }
            }

            // Both sides have accepted and each has seen the other's acceptance, so the selection
            // screen switches to online mode.
            if (connected && accepted && acceptedACK && remotelyAccepted)
                CharacterSelectionScreen.OnlineGame = true;
        }

        /// <summary>
        /// from XnaGameComponent Network/NetworkedGame.cs and GameStarter.cs
        /// </summary>
        /// <param name="gamer"></param>
        void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            // Tell the other players what our animation is doing.
            localCharacter = CharacterSelectionScreen.instance.selectedEntry;
            // Slot 0 of selectionMade is the local player; slot 1 is set from the opponent's
            // packets.
            localCharSelected = CharacterSelectionScreen.instance.selectionMade[0];

            if (connected)
            {
                // Picks the packet phase. NGSCharSelect is sent once acceptance is mutually
                // confirmed, until both selections are confirmed. NGSAccept is sent while either
                // selection is still unconfirmed and acceptance is not yet mutual. NGSLoading is
                // sent once both selections are confirmed.
                if ((accepted && acceptedACK && remotelyAccepted) && (!remoteCharSelected || !localCharACK))
                {
                    //Puts an action packet in the buffer
                    packetWriter.Write((byte)PackageTypes.NGSCharSelect);
                    // Payload: our pick flag, our character index, and an echo of whether we have
                    // seen the opponent's pick. The receiver stores the echo as its localCharACK.
                    packetWriter.Write(localCharSelected);
                    packetWriter.Write(localCharacter);
                    packetWriter.Write(remoteCharSelected);

                    errorMessage = "NGSCHARSELECT";
                }
                else if (!localCharACK || !remoteCharSelected)
                {
                    //Puts an action packet in the buffer
                    packetWriter.Write((byte)PackageTypes.NGSAccept);
                    // The receiver reads these two values as its remotelyAccepted and acceptedACK,
                    // so our echo of its acceptance becomes its acknowledgement.
                    packetWriter.Write(accepted);
                    packetWriter.Write(remotelyAccepted);

                    errorMessage = "NGSACCEPT";
                }
                else
                {
                    packetWriter.Write((byte)PackageTypes.NGSLoading);
                    errorMessage = "NGSLOADING";

                    // Reached only when localCharACK and remoteCharSelected are already true.
                    loadingNetworkGame = true;
                }
                // send package
                gamer.SendData(packetWriter, SendDataOptions.InOrder);
            }

            // Recomputed every call, so loading drops back to false as soon as any flag is
            // cleared.
            loadingNetworkGame = (connected && accepted && acceptedACK && remotelyAccepted && localCharACK && remoteCharSelected);
        }

        /// <summary>
        /// from XnaGameComponent Network/NetworkedGame.cs and GameStarter.cs
        /// </summary>
        /// <param name="gamer"></param>
        void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                // Each call fills packetReader with one packet; the reads below must follow the
                // writer's field order.
                gamer.ReceiveData(packetReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                // The first byte always gives the packet phase.
                PackageTypes packetType = (PackageTypes)packetReader.ReadByte();

                if (packetType == PackageTypes.NGSAccept)
                {
                    remotelyAccepted = packetReader.ReadBoolean();
                    acceptedACK = packetReader.ReadBoolean();
                }

                if (packetType == PackageTypes.NGSCharSelect)
                {
                    // A character-select packet means the opponent already saw mutual acceptance,
                    // so both acceptance flags are set directly.
                    remotelyAccepted = true;
                    acceptedACK = true;
                    CharacterSelectionScreen.OnlineGame = true;

                    // A packet too short for these fields is swallowed here; any field read before
                    // the failure keeps its new value.
                    try
                    {
                        remoteCharSelected = packetReader.ReadBoolean();
                        remoteCharacter = packetReader.ReadInt32();
                        localCharACK = packetReader.ReadBoolean();
                    }
                    catch (Exception e)
                    {
                    }

                    // Indices 0 to 2 are the three characters. Out-of-range or -1 values leave the
                    // screen unchanged.
                    if (remoteCharacter >= 0 && remoteCharacter <= 2)
                    {
                        CharacterSelectionScreen.instance.selectedEntryPlayer2 = remoteCharacter;
                        // Index 1 is the second player's highlight slot.
                        CharacterSelectionScreen.instance.processHighlighted(remoteCharacter, 1);
                    }
                    if (remoteCharSelected)
                        CharacterSelectionScreen.instance.selectionMade[1] = true;
                }

                // The opponent only sends NGSLoading once it has both confirmations, which implies
                // it saw our selection.
                if (packetType == PackageTypes.NGSLoading)
                    localCharACK = true;
            }
        }

        /// <summary>
        /// from Network.cs HandleInput
        /// </summary>
        void HandleInput()
        {
            if (!active)
            {
                return;
            }

            if (connected && !accepted)
            {
                // Only the shoulder buttons of GameManager's controlling pad answer the challenge.
                GamePadState gamePadState = GamePad.GetState(SkinningSample.GameManager.controllingPlayer.Value);

                //Accept?
                if (gamePadState.IsButtonDown(Buttons.LeftShoulder))
                {
                    // acceptedACK is cleared so the opponent has to echo this acceptance before
                    // character selection starts.
                    accepted = true;
                    acceptedACK = false;
                    return;
                }
                //Decline?
                if (gamePadState.IsButtonDown(Buttons.RightShoulder))
                {
                    // Refusing drops the session and resets everything; with the loop still
                    // active, the next update searches for a new opponent.
                    networkSession.Dispose();
                    accepted = false;
                    connected = false;
                    isNetworkServer = false;
                    initialize(active);
                }
            }
        }
        #endregion

        public void disposeSession()
        {
        }

    }
}
