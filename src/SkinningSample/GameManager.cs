using System;
using Microsoft.Xna.Framework;
using Particle3DSample.Network;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Network;

namespace SkinningSample
{
    /// <summary>
    /// Holds the rules of a match: the field, the scores, the round clock and the states the
    /// signs are drawn from. Player 0 defends the goal line at stadiumMinX, player 1 the one at
    /// stadiumMaxX.
    /// </summary>
    class GameManager
    {
        // Sign and round lengths, in milliseconds.
        const float ROUND_TIME = 60000;
        const float STARTING_MATCH_TIME = 3000;
        const float STARTING_ROUND_TIME = 2000;
        const float SCORING_TIME = 2000;
        const float ENDING_ROUND_TIME = 4000;
        const float ENDING_MATCH_TIME = 4000;

        // A goal scored farther than this from the centre line (Z) is worth 5 instead of 3.
        const float FIVE_POINT_Z = 30;
        // The receiver of a bump casts once he stands this close to the landing marker.
        const float CAST_DISTANCE = Disc.MIN_CATCH_DISTANCE / 2;

        public static PlayerIndex? controllingPlayer;
        public static Random ran = new Random();

        static readonly GameManager instance = new GameManager();
        public static GameManager Instance { get { return instance; } }

        public Character[] players;
        public GameState currentState;
        /// <summary>
        /// The state whose signs are on show.
        /// </summary>
        public GameState drawState;
        public Character nextReceiver;

        public int[] scores = new int[2];
        public int[] roundsWon = new int[2];
        /// <summary>
        /// roundsWon as it was before the latest round ended.
        /// </summary>
        public int[] oldRoundsWon = new int[2];
        /// <summary>
        /// Time left in the round, in milliseconds.
        /// </summary>
        public float roundTime;
        /// <summary>
        /// Number of the round being played, draws included; above 3 it is a tiebreak.
        /// </summary>
        public int set;
        public int lastScorer = -1;
        public int lastPoints;
        /// <summary>
        /// Winner of the latest round, -1 for a draw.
        /// </summary>
        public int roundWinner = -1;
        bool matchOver;
        float stateTime;

        /// <summary>
        /// The round sign first shows the rounds won as they were, then as they are.
        /// </summary>
        public bool showOldRounds { get { return stateTime < ENDING_ROUND_TIME / 2; } }

        public bool isNetworkGame;
        public bool WASonlinegame;
        bool isServer;

        public float stadiumMinX = -80;
        public float stadiumMaxX = 80;
        public float stadiumMinY = -45;
        public float stadiumMaxY = 45;
        public float discRadius { get { return Disc.Instance.radio; } }

        /// <summary>
        /// Starts a match with the players already set: scores cleared, both characters back on
        /// their marks and the vs sign on show.
        /// </summary>
        public void initialize()
        {
            scores = new int[2];
            roundsWon = new int[2];
            oldRoundsWon = new int[2];
            set = 1;
            roundTime = ROUND_TIME;
            lastScorer = -1;
            roundWinner = -1;
            matchOver = false;
            isNetworkGame = false;
            WASonlinegame = false;
            foreach (Character p in players)
            {
                p.position = new Vector3(p.initialPosition.X, 0, p.initialPosition.Y);
                p.setDirection(p.initialDirection);
                p.direction2D = p.initialDirection;
            }
            resetField();
            nextReceiver = players[1];
            currentState = GameState.startingMatch;
            drawState = GameState.startingMatch;
            stateTime = 0;
        }

        /// <summary>
        /// From here on only the match pumps the session, so matchmaking's loop is ended first;
        /// the peer leaving, even during the loading screen, then ends in ConnectionLostScreen.
        /// </summary>
        public void startNetworkGame(bool isServer)
        {
            NetworkGameStarter.active = false;
            if (NetworkGameStarter.instance.t != null)
                NetworkGameStarter.instance.t.Join();
            isNetworkGame = true;
            WASonlinegame = true;
            this.isServer = isServer;
            NetworkManager.instance.initialize(players[0], players[1], isServer);
        }

        public void endNetworkGame()
        {
            isNetworkGame = false;
            if (NetworkManager.instance.networkSession != null)
            {
                NetworkManager.instance.networkSession.Dispose();
                NetworkManager.instance.networkSession = null;
            }
        }

        /// <summary>
        /// Runs the clock of the current state and, in play, the goals, the catches and the
        /// super-shot cast. In an online match the client leaves the sign states to the server.
        /// </summary>
        public void update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            stateTime += elapsed;
            bool client = isNetworkGame && !isServer;
            if (currentState != GameState.inPlay)
            {
                foreach (Character p in players)
                    p.active = false;
            }
            switch (currentState)
            {
                case GameState.startingMatch:
                    if (!client && stateTime >= STARTING_MATCH_TIME &&
                        (!isNetworkGame || NetworkManager.instance.remoteState == GameState.startingMatch))
                        changeState(GameState.startingRound);
                    break;
                case GameState.startingRound:
                    if (!client && stateTime >= STARTING_ROUND_TIME)
                        changeState(GameState.inPlay);
                    break;
                case GameState.inPlay:
                    roundTime -= elapsed;
                    if (roundTime <= 0)
                    {
                        roundTime = 0;
                        changeState(GameState.endingRound);
                    }
                    else
                    {
                        updatePlay();
                    }
                    break;
                case GameState.scoring:
                    if (stateTime >= SCORING_TIME)
                        changeState(GameState.inPlay);
                    break;
                case GameState.endingRound:
                    if (!client && stateTime >= ENDING_ROUND_TIME)
                        changeState(matchOver ? GameState.endingMatch : GameState.startingRound);
                    break;
                case GameState.endingMatch:
                    if (stateTime >= ENDING_MATCH_TIME)
                        changeState(GameState.leavingGameScreen);
                    break;
            }
        }

        void updatePlay()
        {
            Disc disc = Disc.Instance;
            if (!disc.attached && !disc.beingReceived && disc.trajectory != null)
            {
                if (disc.position.X < stadiumMinX)
                    goal(1);
                else if (disc.position.X > stadiumMaxX)
                    goal(0);
                if (currentState != GameState.inPlay)
                    return;
            }
            disc.checkCatch(players);

            Character r = nextReceiver;
            if (disc.bumping && !disc.beingReceived && !disc.beingReceivedForSuperShot && !r.remotelyControlled &&
                (r.currentState == PlayerState.Rest || r.currentState == PlayerState.Run) &&
                Vector2.Distance(r.Position2D, DiscLandingMarker.Instance.position) < CAST_DISTANCE)
            {
                r.castSuperShot();
            }
        }

        void goal(int scorer)
        {
            int points = Math.Abs(Disc.Instance.position.Z) > FIVE_POINT_Z ? 5 : 3;
            pointFor(scorer, points);
        }

        /// <summary>
        /// A bumped disc landed: 2 points for the player on the other side.
        /// </summary>
        public void discHitGround()
        {
            int side = Disc.Instance.position.X < 0 ? 0 : 1;
            pointFor(1 - side, 2);
        }

        /// <summary>
        /// Online, each side scores only on its own half and tells the peer, whose
        /// NetworkManager credits its local player.
        /// </summary>
        void pointFor(int scorer, int points)
        {
            if (isNetworkGame && scorer == 0)
                return;
            score(scorer, points);
            if (isNetworkGame)
                NetworkManager.instance.score(points, scores[0], scores[1]);
        }

        public void score(int player, int points)
        {
            scores[player] += points;
            lastScorer = player;
            lastPoints = points;
            if (currentState == GameState.inPlay)
                changeState(GameState.scoring);
        }

        /// <summary>
        /// Throws the disc when the character holds it; called on every frame A is down. A local
        /// throw waits until the disc is out of its bump and of a super-shot catch; the peer's
        /// throw has already happened on his side.
        /// </summary>
        public void launchDisc(Character c, DiscTrajectory t)
        {
            Disc disc = Disc.Instance;
            if (t == null || disc.attachedTo != c || !(c.holding_disc || disc.attached))
                return;
            if (!c.remotelyControlled && (disc.bumping || disc.beingReceivedForSuperShot))
                return;
            c.setState(PlayerState.Shooting);
            c.registerShot(t.initialDirection);
            disc.launch(t, true);
            nextReceiver = (c == players[0]) ? players[1] : players[0];
            if (isNetworkGame && !c.remotelyControlled)
                NetworkManager.instance.localLaunchDisc(t);
        }

        public void changeState(GameState s)
        {
            if (s == currentState)
                return;
            GameState previous = currentState;
            currentState = s;
            drawState = s;
            stateTime = 0;
            switch (s)
            {
                case GameState.startingRound:
                    if (previous == GameState.endingRound)
                    {
                        set++;
                        scores[0] = 0;
                        scores[1] = 0;
                        roundTime = ROUND_TIME;
                    }
                    resetField();
                    break;
                case GameState.inPlay:
                    foreach (Character p in players)
                        p.active = true;
                    if (previous == GameState.scoring)
                        serve(1 - lastScorer);
                    else if (previous == GameState.startingRound)
                        serve(isNetworkGame && !isServer ? set % 2 : (set + 1) % 2);
                    break;
                case GameState.scoring:
                    resetField();
                    break;
                case GameState.endingRound:
                    resetField();
                    endRound();
                    break;
            }
            if (isNetworkGame && s != GameState.leavingGameScreen)
                NetworkManager.instance.localChangeState(s, true);
        }

        void endRound()
        {
            oldRoundsWon[0] = roundsWon[0];
            oldRoundsWon[1] = roundsWon[1];
            roundWinner = -1;
            if (scores[0] != scores[1])
            {
                roundWinner = scores[0] > scores[1] ? 0 : 1;
                roundsWon[roundWinner]++;
            }
            // Two rounds win the match; a tiebreak (after the third set) goes to its winner.
            matchOver = roundWinner >= 0 && (roundsWon[roundWinner] >= 2 || set > 3);
        }

        /// <summary>
        /// Gives the disc to the serving player. Online, the peer serves its own player and
        /// NetworkManager hands us the hold.
        /// </summary>
        void serve(int server)
        {
            nextReceiver = players[1 - server];
            if (isNetworkGame && server == 1)
                return;
            Disc.Instance.attachTo(players[server]);
        }

        /// <summary>
        /// Takes the disc out of play and walks both characters back to their marks; a cast ends.
        /// </summary>
        void resetField()
        {
            Disc disc = Disc.Instance;
            disc.reset();
            disc.beingShot = false;
            disc.beingReceivedForSuperShot = false;
            disc.attachedTo = null;
            DiscLandingMarker.Instance.active = false;
            foreach (Character p in players)
            {
                p.holding_disc = false;
                p.active = false;
                if (p.currentState == PlayerState.CastingSuperShot)
                    p.currentState = PlayerState.Rest;
                p.returnToStartingPosition();
            }
        }
    }
}
