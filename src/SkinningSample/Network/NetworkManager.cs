/*
 * Keeps a two-player networked match in step over an XNA NetworkSession: the local player's
 * movement, rolls, disc holding, shots, bumps, scores and game-state changes are written as
 * packets, and the peer's packets are read back and applied to the remote character, the disc and
 * the GameManager. A single instance, created by construct, is driven by Update each frame.
 * UpdateNetworkSession sends a continuous package at most every 50 ms, with the kind chosen by
 * currentUpdateType, then pumps the session and drains incoming data. Event methods named local...
 * send one-off packages at once and may switch currentUpdateType, so later periodic sends repeat
 * the new kind. Each package starts with a PackageTypes byte, and positions taken from the peer
 * have their X negated before use; initialize must run and networkSession must be set before any
 * send.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Particle3DSample.Network;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Sound;
using System;


namespace SkinningSample.Network
{
    class NetworkManager
    {
        //networked info
        public GameState remoteState;
        /// <summary>
        /// Set when the peer launches a disc and cleared when we launch one; while it is set, the
        /// peer's hold-disc packages are ignored.
        /// </summary>
        public bool catchingNext;
        public bool notifyConnectionProblems;
        /// <summary>
        /// Start and direction of the current local roll, resent on every periodic tick while
        /// currentUpdateType is Roll.
        /// </summary>
        private Vector2 rollFrom;
        private Vector2 rollDir;
        private Vector2 holdPosition;
        /// <summary>
        /// Chooses which continuous package UpdateLocalGamer sends each tick; event methods switch
        /// it, and localStopRoll, localLaunchDisc, a received ReturnToPlay on the client and
        /// leaving inPlay while holding all set it back to Normal.
        /// </summary>
        public PackageTypes currentUpdateType;
        private Vector2 bumpTarget;
        /// <summary>
        /// Shared by cast and bump packages: localCastSuperShot and localDiscBump each overwrite it
        /// before sending.
        /// </summary>
        private Vector2 shotPosition;

        //main variables
        public NetworkSession networkSession;
        private Character localPlayer, remotePlayer;
        /// <summary>
        /// Receives the mirrored positions, rolls, shots and casts decoded from the peer's packages
        /// and moves remotePlayer from them.
        /// </summary>
        private NetworkCharacterController remotePlayerController;

        //time stuff
        private TimeSpan currentTime,
                         lastPackageSentTime;
        /// <summary>
        /// lastRemoteTime is the peer's clock from its latest header and is echoed back in our next
        /// header; lastLocalTimeReceived is our own clock as the peer echoed it.
        /// </summary>
        private float lastRemoteTime,
                      lastLocalTimeReceived;
        /// <summary>
        /// Each averages the last 64 samples; readHeader feeds them and copies the averages to
        /// GraphicsManager.
        /// </summary>
        private RollingAverage latencyAverage,
                               timeBetweenPacketsAverage;

        //utilities
        public static NetworkManager instance;
        /// <summary>
        /// started becomes true when the server receives the peer's startingRound; burning is sent
        /// in cast packages and cleared by localCastSuperShot.
        /// </summary>
        public bool started, burning;

        /// <summary>
        /// Must be called before instance is used; a second call replaces the earlier instance.
        /// </summary>
        public static void construct()
        {
            instance = new NetworkManager();
        }

        /// <summary>
        /// One writer and one reader are reused for every package, so each read must consume the
        /// fields in the same order and types the matching send wrote them.
        /// </summary>
        public PacketWriter packetWriter = new PacketWriter();
        public PacketReader packetReader = new PacketReader();

        private NetworkManager()
        {
            latencyAverage = new RollingAverage(64);
            timeBetweenPacketsAverage = new RollingAverage(64);
        }

        /// <summary>
        /// Binds both characters: the local one is given this manager so it can report its actions,
        /// and the remote one is driven by a new NetworkCharacterController. The server flag is
        /// stored on NetworkGameStarter and later decides how state packages are handled.
        /// </summary>
        public void initialize(Character local, Character remote, bool server)
        {
            localPlayer = local;
            localPlayer.setLocalPlayer(this, true);
            NetworkGameStarter.instance.isNetworkServer = server;
            remotePlayer = remote;
            remotePlayerController = new NetworkCharacterController(remotePlayer);
            remotePlayer.setRemotePlayer(remotePlayerController);
            currentUpdateType = PackageTypes.Normal;
            started = false;
        }

        /// <summary>
        /// Updates the network client.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Clears NetworkGameStarter.active every frame and reasserts this object as the static
            // instance.
            NetworkGameStarter.active = false;
            instance = this;
            // Check for incoming network data.
            if (networkSession != null && networkSession.IsDisposed == false)
            {
                UpdateNetworkSession(gameTime);

            }

        }
        /// <summary>
        /// Updates the network session.
        /// </summary>
        void UpdateNetworkSession(GameTime gameTime)
        {
            // Sampled once per frame and used both for outgoing headers and for timing incoming
            // packages.
            currentTime = gameTime.TotalGameTime;
            // Send our latest data.
            if ((gameTime.TotalGameTime - lastPackageSentTime).TotalMilliseconds > 50)
            {
                // Periodic sends need a gap of more than 50 ms; at 60 frames per second, about
                // 16.7 ms each, a send happens every fourth frame, roughly 66.7 ms apart.
                lastPackageSentTime = gameTime.TotalGameTime;
                // Update the local gamers.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {

                    UpdateLocalGamer(gamer);
                }
            }

            // Read any packets we've been sent.
            networkSession.Update();

            // If networkSession was set to null while the session updated, no packets are read.
            if (networkSession == null) return;

            // Make sure the session has not ended.
            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                ReadIncomingPackets(gamer);
            }
        }

        /// <summary>
        /// A client still in startingMatch keeps sending a reliable startingMatch state package
        /// each tick in place of gameplay data. Otherwise the kind follows currentUpdateType, and
        /// Shot, DiscBump and state kinds send nothing periodically.
        /// </summary>
        void UpdateLocalGamer(LocalNetworkGamer gamer)
        {


            if (!NetworkGameStarter.instance.isNetworkServer && GameManager.Instance.currentState == GameState.startingMatch)
            {
                localChangeState(GameState.startingMatch, true);
            }
            else
            {

                switch (currentUpdateType)
                {
                    case PackageTypes.Normal:
                        sendPositionPackage(gamer);
                        break;
                    case PackageTypes.Roll:
                        sendRollPackage(gamer);
                        break;
                    case PackageTypes.HoldingDisc:
                        // Holding ends once play stops: outside inPlay the kind falls back to
                        // Normal and nothing is sent this tick.
                        if (GameManager.Instance.currentState != GameState.inPlay)
                        {
                            currentUpdateType = PackageTypes.Normal;
                        }
                        else
                        {
                            sendHoldDiscPackage(gamer);
                        }
                        break;
                    case PackageTypes.OnCastPosition:
                        sendCastingPackage(gamer);
                        break;
                }
            }
        }

        /// <summary>
        /// Drains the queued packets for this gamer, skipping those from local gamers. A
        /// game-manager package is handled by doStateAction and then the method returns, so packets
        /// still queued behind it are read on the next frame.
        /// </summary>
        void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(packetReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                // The first byte of each package names its kind; the rest of its layout depends on
                // that kind.
                PackageTypes t = (PackageTypes)packetReader.ReadByte();

                if (isGameManagerPackage(t))
                {
                    doStateAction(t);
                    return;
                }
                else
                {

                    switch (t)
                    {
                        case PackageTypes.Normal:
                            readPositionPackage();
                            break;
                        case PackageTypes.Roll:
                            readRollPackage();
                            break;
                        case PackageTypes.HoldingDisc:
                            readHoldDiscPackage();
                            break;
                        case PackageTypes.Shot:
                            readShotPackage();
                            break;
                        case PackageTypes.OnCastPosition:
                            readCastingPackage();
                            break;
                        case PackageTypes.DiscBump:
                            readDiscBumpPackage();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Header for continuous packages: our clock in milliseconds as a float, then the last peer
        /// clock we saw, so the peer can measure latency from the echo.
        /// </summary>
        void writeHeader()
        {
            packetWriter.Write((float)currentTime.TotalMilliseconds);
            packetWriter.Write(lastRemoteTime);
        }

        /// <summary>
        /// The second float is our own earlier timestamp echoed back, so currentTime minus it is a
        /// latency sample: stamped at 1000 ms and read back at 1120 ms gives 120. The gap between
        /// successive peer clocks is the packet-interval sample.
        /// </summary>
        void readHeader()
        {
            float remoteTime = packetReader.ReadSingle();
            lastLocalTimeReceived = packetReader.ReadSingle();

            latencyAverage.AddValue((float)currentTime.TotalMilliseconds - lastLocalTimeReceived);
            timeBetweenPacketsAverage.AddValue(remoteTime - lastRemoteTime);

            lastRemoteTime = remoteTime;
            SkinningSample.Graphics.GraphicsManager.Instance.timeBetweenPackets = timeBetweenPacketsAverage.AverageValue;
            SkinningSample.Graphics.GraphicsManager.Instance.latency = latencyAverage.AverageValue;
        }

        /// <summary>
        /// Normal package: type byte, header, then position and facing as two Vector2 values.
        /// </summary>
        void sendPositionPackage(LocalNetworkGamer gamer)
        {
            packetWriter.Write((byte)PackageTypes.Normal);
            writeHeader();
            packetWriter.Write(localPlayer.Position2D);
            packetWriter.Write(localPlayer.direction2D);
            gamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// Position X is negated and both direction components are negated, so a peer position of
        /// (3, 5) facing (1, 2) arrives as (-3, 5) facing (-1, -2). The controller gets the local
        /// time of arrival with it.
        /// </summary>
        void readPositionPackage()
        {
            readHeader();

            Vector2 pos = packetReader.ReadVector2();
            Vector2 dir = packetReader.ReadVector2();

            pos.X = -pos.X;
            dir.X = -dir.X;
            dir.Y = -dir.Y;

            this.remotePlayerController.nextPosition(pos, dir, (float)currentTime.TotalMilliseconds);
        }

        /// <summary>
        /// Sends the roll immediately and switches to Roll, so the same start and direction are
        /// resent every tick until localStopRoll.
        /// </summary>
        public void localStartRoll(Vector2 fromPosition, Vector2 rollDirection)
        {
            rollFrom = fromPosition;
            rollDir = rollDirection;
            currentUpdateType = PackageTypes.Roll;
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];
            sendRollPackage(gamer);
        }

        public void localStopRoll()
        {
            currentUpdateType = PackageTypes.Normal;
        }

        void sendRollPackage(LocalNetworkGamer gamer)
        {
            packetWriter.Write((byte)PackageTypes.Roll);
            writeHeader();
            packetWriter.Write(rollFrom);
            packetWriter.Write(rollDir);
            gamer.SendData(packetWriter, SendDataOptions.InOrder);

        }

        void readRollPackage()
        {
            readHeader();
            Vector2 from = packetReader.ReadVector2();
            Vector2 dir = packetReader.ReadVector2();

            // Only X is negated for both vectors here, whereas readPositionPackage negates both
            // direction components.
            from.X = -from.X;
            dir.X = -dir.X;
            remotePlayerController.roll(from, dir, 0);
        }

        /// <summary>
        /// Switches to HoldingDisc and sends at once; periodic hold packages continue until play
        /// leaves inPlay or another event changes the kind.
        /// </summary>
        public void localReceiveDisc(Vector2 position)
        {
            currentUpdateType = PackageTypes.HoldingDisc;
            holdPosition = position;
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];
            sendHoldDiscPackage(gamer);
        }

        /// <summary>
        /// Carries the local player's position, which the peer passes to receiveDisc as the disc
        /// position.
        /// </summary>
        void sendHoldDiscPackage(LocalNetworkGamer gamer)
        {
            packetWriter.Write((byte)PackageTypes.HoldingDisc);
            writeHeader();
            packetWriter.Write(localPlayer.Position2D);
            gamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        void readHoldDiscPackage()
        {
            readHeader();

            Vector2 discPosition = packetReader.ReadVector2();

            discPosition.X = -discPosition.X;

            // Ignored while the remote character is inactive or while we are due to catch the next
            // throw.
            if (remotePlayer.active && !catchingNext)
            {
                remotePlayerController.receiveDisc(discPosition);
            }
        }

        /// <summary>
        /// Shot package has no header: type byte, shot-kind byte, then the shooter position and the
        /// fields read by the matching receiveFromNetwork, which must match what sendOverNetwork
        /// writes on the other side.
        /// </summary>
        void readShotPackage()
        {

            ShotTypes t = (ShotTypes)packetReader.ReadByte();

            Vector2 shotPos = packetReader.ReadVector2();

            remotePlayer.Position2D = shotPos;

            DiscTrajectory trajectory = null;

            switch (t)
            {
                case ShotTypes.Spiral:
                    trajectory = SpiralTrajectory.receiveFromNetwork(shotPos, packetReader);
                    break;
                case ShotTypes.German:
                    trajectory = GermanSuperShotTrajectory.receiveFromNetwork(shotPos, packetReader);
                    break;
                case ShotTypes.Spanish:
                    trajectory = SpanishSuperShotTrajectory.receiveFromNetwork(shotPos, packetReader);
                    break;
                case ShotTypes.Curve:
                    trajectory = CircularTrajectory.receiveFromNetwork(shotPos, packetReader);
                    break;
                case ShotTypes.Linear:
                    trajectory = LinearTrajectory.receiveFromNetwork(shotPos, packetReader);
                    break;
            }

            remotePlayerController.launchDisc(trajectory);

            // The peer threw, so the next disc is ours to catch and its hold packages are ignored
            // until we throw.
            catchingNext = true;
        }

        /// <summary>
        /// Sent Reliable rather than InOrder, since no periodic package repeats a shot. After
        /// throwing, the local side no longer expects to catch next and returns to Normal updates.
        /// </summary>
        public void localLaunchDisc(DiscTrajectory t)
        {
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];

            packetWriter.Write((byte)PackageTypes.Shot);

            t.sendOverNetwork(this.packetWriter);

            gamer.SendData(packetWriter, SendDataOptions.Reliable);

            catchingNext = false;
            currentUpdateType = PackageTypes.Normal;
        }


        public void score(int pointsScored, int totalLocal, int totalRemote)
        {
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];

            sendYouScorePackage(gamer, pointsScored, totalLocal, totalRemote);
        }

        /// <summary>
        /// Each value is cast to a byte, so only 0 to 255 arrive intact; 300 would arrive as 44.
        /// </summary>
        void sendYouScorePackage(LocalNetworkGamer gamer, int pointsScored, int totalLocal, int totalRemote)
        {
            packetWriter.Write((byte)PackageTypes.YouScore);
            packetWriter.Write((byte)pointsScored);
            packetWriter.Write((byte)totalLocal);
            packetWriter.Write((byte)totalRemote);
            gamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Only pointsScored is applied, passed to GameManager.score with 0 as the first argument,
        /// and the peer's state is recorded as scoring.
        /// </summary>
        void readYouScorePackage()
        {
            int pointsScored = packetReader.ReadByte(),
                totalLocal = packetReader.ReadByte(),
                totalRemote = packetReader.ReadByte();
            GameManager.Instance.score(0, pointsScored);
            remoteState = GameState.scoring;
        }
        //--------- Game manager
        private void doStateAction(PackageTypes t)
        {
            // The server mostly records the peer's state in remoteState and changes its own state
            // only for endingRound and WantToEndRound; YouScore is handled before the state
            // mapping on both sides.
            if (NetworkGameStarter.instance.isNetworkServer)
            {
                if (t == PackageTypes.WantToEndRound)
                {
                    GameManager.Instance.changeState(GameState.endingRound);
                }

                if (t == PackageTypes.YouScore)
                {
                    readYouScorePackage();
                    return;
                }
                switch (t)
                {
                    case PackageTypes.startingRound:
                        remoteState = GameState.startingRound;
                        started = true;
                        break;
                    case PackageTypes.ReturnToPlay:
                        remoteState = GameState.inPlay;
                        break;
                    case PackageTypes.endingRound:
                        remoteState = GameState.endingRound;
                        // The peer's endingRound changes local state only if the round is not
                        // already ending, so the transition is not repeated.
                        if (GameManager.Instance.currentState == GameState.endingRound)
                        {
                            break;
                        }
                        GameManager.Instance.changeState(GameState.endingRound);
                        break;
                    case PackageTypes.endingMatch:
                        remoteState = GameState.endingMatch;
                        break;
                    case PackageTypes.startingMatch:
                        remoteState = GameState.startingMatch;
                        break;
                    case PackageTypes.None:
                        remoteState = GameState.Waiting;
                        break;
                }
            }
            else
            {
                // The client follows the server: each package becomes a local state change. Kinds
                // without a case, such as None, keep this default, so None makes the client change
                // to startingMatch.
                GameState toChange = GameState.startingMatch;
                switch (t)
                {
                    case PackageTypes.startingRound:
                        toChange = GameState.startingRound;
                        break;
                    case PackageTypes.ReturnToPlay:
                        toChange = GameState.inPlay;
                        // Returning to play also resets continuous sending to Normal, dropping any
                        // hold, roll or cast kind.
                        currentUpdateType = PackageTypes.Normal;
                        break;
                    case PackageTypes.endingRound:
                        toChange = GameState.endingRound;
                        break;

                    case PackageTypes.endingMatch:
                        toChange = GameState.endingMatch;
                        break;

                    case PackageTypes.startingMatch:
                        toChange = GameState.startingMatch;
                        break;
                    case PackageTypes.WantToEndRound:
                        toChange = GameState.endingRound;
                        break;
                    case PackageTypes.YouScore:
                        readYouScorePackage();
                        return;
                }
                GameManager.Instance.changeState(toChange);
            }
        }

        /// <summary>
        /// Maps a GameState to the package that announces it; states without a case, such as
        /// scoring, map to startingMatch.
        /// </summary>
        PackageTypes correspondingNetworkPackage(GameState g)
        {

            PackageTypes t = PackageTypes.startingMatch;
            switch (g)
            {
                case GameState.startingMatch:
                    t = PackageTypes.startingMatch;
                    break;
                case GameState.startingRound:
                    t = PackageTypes.startingRound;
                    break;
                case GameState.endingRound:
                    t = PackageTypes.endingRound;
                    break;
                case GameState.endingMatch:
                    t = PackageTypes.endingMatch;
                    break;
                case GameState.inPlay:
                    t = PackageTypes.ReturnToPlay;
                    break;
                case GameState.Waiting:
                    t = PackageTypes.None;
                    break;
            }
            return t;
        }
        /// <summary>
        /// Announces a local state change to the peer; scoring is never sent, as scores travel in
        /// YouScore packages. safe picks Reliable delivery, otherwise InOrder.
        /// </summary>
        public void localChangeState(GameState nextState, bool safe)
        {
            PackageTypes toSend = correspondingNetworkPackage(nextState);
            if (nextState != GameState.scoring)
            {
                LocalNetworkGamer gamer = networkSession.LocalGamers[0];
                packetWriter.Write((byte)toSend);
                if (safe)
                {
                    gamer.SendData(packetWriter, SendDataOptions.Reliable);
                }
                else
                {
                    gamer.SendData(packetWriter, SendDataOptions.InOrder);
                }
            }

        }

        /// <summary>
        /// Records the cast position once and sends it; the OnCastPosition kind then repeats it
        /// each tick with the current burning flag, which starts false here.
        /// </summary>
        public void localCastSuperShot()
        {
            shotPosition = localPlayer.Position2D;
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];

            sendCastingPackage(gamer);
            currentUpdateType = PackageTypes.OnCastPosition;
            burning = false;
        }

        void sendCastingPackage(LocalNetworkGamer gamer)
        {
            packetWriter.Write((byte)PackageTypes.OnCastPosition);
            writeHeader();
            packetWriter.Write(shotPosition);
            packetWriter.Write(burning);
            gamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// Negates X of the position before passing it on. The flag turns the particle burn effect
        /// off, or on at full intensity for the remote character, with sprite 1 for the name "tio",
        /// 2 for "tia" and 0 otherwise.
        /// </summary>
        void readCastingPackage()
        {
            readHeader();
            
            Vector2 position = packetReader.ReadVector2();
            bool onFire = packetReader.ReadBoolean();

            position.X = -position.X;
            remotePlayerController.castSuperShot(position);
            if (!onFire)
            {
                Particle3DSample.ParticleManager.instance.unBurnCharacter();
            }
            if (onFire)
            {
                int spriteIndex = 0;
                if (remotePlayer.name == "tio")
                {
                    spriteIndex = 1;
                }
                if (remotePlayer.name == "tia")
                {
                    spriteIndex = 2;
                }
                Particle3DSample.ParticleManager.instance.burnCharacter(remotePlayer.position, spriteIndex);

                Particle3DSample.ParticleManager.instance.playerBurnIntensity = 1.0f;
            }
        }

        /// <summary>
        /// A bump reuses shotPosition as its start point and is sent reliably, with no header.
        /// </summary>
        public void localDiscBump(Vector2 from, Vector2 to)
        {
            shotPosition = from;
            bumpTarget = to;
            LocalNetworkGamer gamer = networkSession.LocalGamers[0];

            sendDiscBumpPackage(gamer);
        }

        void sendDiscBumpPackage(LocalNetworkGamer gamer)
        {
            packetWriter.Write((byte)PackageTypes.DiscBump);
            packetWriter.Write(shotPosition);
            packetWriter.Write(bumpTarget);
            gamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Both points are mirrored on X and handed straight to the disc rather than to the remote
        /// player controller.
        /// </summary>
        void readDiscBumpPackage()
        {
            Vector2 position = packetReader.ReadVector2();
            position.X = -position.X;

            Vector2 target = packetReader.ReadVector2();
            target.X = -target.X;

            Disc.Instance.networkBump(position, target);
        }


        /// <summary>
        /// These eight kinds go to doStateAction instead of the gameplay switch in
        /// ReadIncomingPackets.
        /// </summary>
        private bool isGameManagerPackage(PackageTypes t)
        {
            return ((t == PackageTypes.startingMatch) ||
                    (t == PackageTypes.startingRound) ||
                    (t == PackageTypes.YouScore) ||
                    (t == PackageTypes.endingRound) ||
                    (t == PackageTypes.endingMatch) ||
                    (t == PackageTypes.WantToEndRound) ||
                    (t == PackageTypes.ReturnToPlay) ||
                    (t == PackageTypes.None));
        }
    }
}
