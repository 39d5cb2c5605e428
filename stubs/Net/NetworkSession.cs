// Stand-in for XNA 4.0's NetworkSession and session search (Microsoft.Xna.Framework.Net): the LIVE matchmaking
// service and its transport, inside one process. The sessions that Create opens are what Find lists; Join puts
// the joiner in the host's session; LocalNetworkGamer.SendData carries real packet bytes to the other gamers;
// GamerJoined, GamerLeft and SessionEnded are raised from Update. Dispose tells the others: they see GamerLeft,
// or SessionEnded when the host left. A test plays a remote console through this same API.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// One member's view of a session: its own local gamers, every gamer in the session, and its events.
    /// </summary>
    public class NetworkSession
    {
        /// <summary>
        /// The service's record of a session: its members and whether Find still lists it.
        /// </summary>
        internal class HostedSession
        {
            public NetworkSessionType type;
            public int maxGamers;
            public LocalNetworkGamer host;
            public readonly List<NetworkSession> members = new List<NetworkSession>();

            public int gamerCount
            {
                get
                {
                    int count = 0;
                    foreach (NetworkSession member in members)
                        count += member.LocalGamers.Count;
                    return count;
                }
            }
        }

        /// <summary>
        /// Guards every session and packet queue: the game's matchmaking loop runs on its own thread.
        /// </summary>
        internal static readonly object sync = new object();
        static readonly List<HostedSession> openSessions = new List<HostedSession>();

        internal readonly HostedSession hosted;
        internal readonly Random lossRandom = new Random();
        internal TimeSpan latency;
        internal float packetLoss;
        readonly Queue<EventArgs> events = new Queue<EventArgs>();
        bool disposed;

        NetworkSession(HostedSession hosted, IEnumerable<SignedInGamer> localGamers)
        {
            this.hosted = hosted;
            List<LocalNetworkGamer> locals = new List<LocalNetworkGamer>();
            foreach (SignedInGamer gamer in localGamers)
                locals.Add(new LocalNetworkGamer(this, gamer.Gamertag));
            LocalGamers = locals.AsReadOnly();

            List<NetworkGamer> all = new List<NetworkGamer>();
            foreach (NetworkSession member in hosted.members)
            {
                foreach (LocalNetworkGamer other in member.LocalGamers)
                    all.Add(new NetworkGamer(other));
                List<NetworkGamer> theirs = new List<NetworkGamer>(member.AllGamers);
                foreach (LocalNetworkGamer joiner in locals)
                {
                    NetworkGamer seen = new NetworkGamer(joiner);
                    theirs.Add(seen);
                    member.events.Enqueue(new GamerJoinedEventArgs(seen));
                }
                member.AllGamers = theirs.AsReadOnly();
            }
            all.AddRange(locals);
            AllGamers = all.AsReadOnly();
            hosted.members.Add(this);
        }

        /// <summary>
        /// Opens a session that Find lists until its host disposes it.
        /// </summary>
        /// <param name="sessionProperties">Search properties; none are kept (the game passes null).</param>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
                                           int maxGamers, int privateGamerSlots, object sessionProperties)
        {
            lock (sync)
            {
                HostedSession hosted = new HostedSession { type = sessionType, maxGamers = maxGamers };
                NetworkSession session = new NetworkSession(hosted, localGamers);
                hosted.host = session.LocalGamers[0];
                openSessions.Add(hosted);
                return session;
            }
        }

        /// <summary>
        /// The open sessions of that type with room for maxLocalGamers more gamers.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
                                                             object searchProperties)
        {
            lock (sync)
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                foreach (HostedSession hosted in openSessions)
                {
                    if (hosted.type == sessionType && hosted.maxGamers - hosted.gamerCount >= maxLocalGamers)
                        found.Add(new AvailableNetworkSession(hosted, maxLocalGamers));
                }
                return new AvailableNetworkSessionCollection(found);
            }
        }

        /// <summary>
        /// Joins with the gamers signed in on this console, in controller order, as many as the search asked room for.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            List<SignedInGamer> signedIn = new List<SignedInGamer>();
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] != null && signedIn.Count < availableSession.maxLocalGamers)
                    signedIn.Add(Gamer.SignedInGamers[index]);
            }
            return Join(availableSession, signedIn);
        }

        /// <summary>
        /// Joins with the given gamers (a test joins as the remote console's gamer this way).
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession, IEnumerable<SignedInGamer> localGamers)
        {
            lock (sync)
            {
                HostedSession hosted = availableSession.hosted;
                if (!openSessions.Contains(hosted) || hosted.gamerCount >= hosted.maxGamers)
                    throw new InvalidOperationException("The session is no longer available.");
                return new NetworkSession(hosted, localGamers);
            }
        }

        public ReadOnlyCollection<NetworkGamer> AllGamers { get; private set; }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>
        /// The gamer who created the session, or null once he has left.
        /// </summary>
        public NetworkGamer Host
        {
            get
            {
                lock (sync)
                {
                    return seenAs(hosted.host);
                }
            }
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Delay before a packet this member sends can be received.
        /// </summary>
        public TimeSpan SimulatedLatency
        {
            set { latency = value; }
        }

        /// <summary>
        /// Share (0 to 1) of this member's InOrder packets that are lost.
        /// </summary>
        public float SimulatedPacketLoss
        {
            set { packetLoss = value; }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// How this member sees that gamer, or null if he is not in the session.
        /// </summary>
        internal NetworkGamer seenAs(LocalNetworkGamer origin)
        {
            foreach (NetworkGamer gamer in AllGamers)
            {
                if (gamer.origin == origin)
                    return gamer;
            }
            return null;
        }

        /// <summary>
        /// Raises the events that reached this member since the last Update, oldest first; a disposed
        /// member, out of the session, gets none.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                EventArgs e;
                lock (sync)
                {
                    if (disposed || events.Count == 0)
                        return;
                    e = events.Dequeue();
                }
                if (e is GamerJoinedEventArgs && GamerJoined != null)
                    GamerJoined(this, (GamerJoinedEventArgs)e);
                else if (e is GamerLeftEventArgs && GamerLeft != null)
                    GamerLeft(this, (GamerLeftEventArgs)e);
                else if (e is NetworkSessionEndedEventArgs && SessionEnded != null)
                    SessionEnded(this, (NetworkSessionEndedEventArgs)e);
            }
        }

        /// <summary>
        /// Leaves the session. If the host leaves, the session ends for everyone left behind; otherwise the
        /// others see this member's gamers leave.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (disposed)
                    return;
                disposed = true;
                hosted.members.Remove(this);
                bool hostLeft = LocalGamers.Contains(hosted.host);
                if (hostLeft)
                    openSessions.Remove(hosted);
                foreach (NetworkSession member in hosted.members)
                {
                    if (hostLeft)
                    {
                        member.events.Enqueue(new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
                        continue;
                    }
                    List<NetworkGamer> theirs = new List<NetworkGamer>(member.AllGamers);
                    foreach (LocalNetworkGamer leaver in LocalGamers)
                    {
                        theirs.Remove(member.seenAs(leaver));
                        member.events.Enqueue(new GamerLeftEventArgs());
                    }
                    member.AllGamers = theirs.AsReadOnly();
                }
            }
        }
    }

    /// <summary>
    /// A session that Find listed, to pass to Join.
    /// </summary>
    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.HostedSession hosted;
        internal readonly int maxLocalGamers;

        internal AvailableNetworkSession(NetworkSession.HostedSession hosted, int maxLocalGamers)
        {
            this.hosted = hosted;
            this.maxLocalGamers = maxLocalGamers;
        }
    }

    /// <summary>
    /// The result of one search.
    /// </summary>
    public class AvailableNetworkSessionCollection : IDisposable
    {
        readonly List<AvailableNetworkSession> sessions;

        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> sessions)
        {
            this.sessions = sessions;
        }

        public int Count
        {
            get { return sessions.Count; }
        }

        public AvailableNetworkSession this[int index]
        {
            get { return sessions[index]; }
        }

        /// <summary>
        /// Drops the search result.
        /// </summary>
        public void Dispose()
        {
            sessions.Clear();
        }
    }
}
