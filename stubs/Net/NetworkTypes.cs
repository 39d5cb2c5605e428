// Stand-ins for XNA 4.0's session enums and event arguments (Microsoft.Xna.Framework.Net); NetworkSession
// raises the events from its Update.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    /// <summary>
    /// Reliable packets always arrive; InOrder ones may be lost to NetworkSession.SimulatedPacketLoss.
    /// </summary>
    public enum SendDataOptions
    {
        Reliable,
        InOrder
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A gamer left the session.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }
}
