using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.Network
{
    /// <summary>
    /// Player data exchanged over the network.
    /// </summary>
    class NetworkPlayerData
    {
        /// <summary>
        /// The first field is meant for a packet kind, like the leading byte that sendOverNetwork
        /// writes.
        /// </summary>
        byte packageType;
        public int selectedChar;
        public Vector2 Position2D;

        public NetworkPlayerData()
        {
        }
    }
}
