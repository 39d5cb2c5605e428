// Stand-ins for XNA 4.0's NetworkGamer and LocalNetworkGamer (Microsoft.Xna.Framework.Net). Each session
// member sees every gamer through its own NetworkGamer; a local gamer's queue holds the packets the other
// gamers sent, as real bytes.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer in a session, as one session member sees him.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        /// <summary>
        /// The gamer's own local object on the member where he plays.
        /// </summary>
        internal LocalNetworkGamer origin;

        internal NetworkGamer(LocalNetworkGamer origin)
            : this(origin.Gamertag)
        {
            this.origin = origin;
        }

        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsLocal
        {
            get { return origin == this; }
        }
    }

    /// <summary>
    /// A gamer who plays on this session member: he sends packets and receives the others'.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        class Packet
        {
            public byte[] data;
            public NetworkGamer sender;
            public DateTime due;
        }

        readonly NetworkSession session;
        readonly Queue<Packet> inbox = new Queue<Packet>();

        internal LocalNetworkGamer(NetworkSession session, string gamertag)
            : base(gamertag)
        {
            origin = this;
            this.session = session;
        }

        /// <summary>
        /// True when a packet has arrived and its simulated latency has passed.
        /// </summary>
        public bool IsDataAvailable
        {
            get
            {
                lock (NetworkSession.sync)
                {
                    return inbox.Count > 0 && inbox.Peek().due <= DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Puts the oldest packet in the reader and gives its sender; returns its length in bytes.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet;
            lock (NetworkSession.sync)
            {
                packet = inbox.Dequeue();
            }
            data.Fill(packet.data);
            sender = packet.sender;
            return packet.data.Length;
        }

        /// <summary>
        /// Copies the writer's bytes to the queue of every other gamer in the session and empties the writer.
        /// Once this gamer's session is disposed, he is out of it and the packet reaches nobody.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.TakeBytes();
            lock (NetworkSession.sync)
            {
                if (session.IsDisposed)
                    return;
                DateTime due = DateTime.UtcNow + session.latency;
                foreach (NetworkSession member in session.hosted.members)
                {
                    foreach (LocalNetworkGamer receiver in member.LocalGamers)
                    {
                        if (receiver == this)
                            continue;
                        if (options != SendDataOptions.Reliable && session.lossRandom.NextDouble() < session.packetLoss)
                            continue;
                        receiver.inbox.Enqueue(new Packet { data = bytes, sender = member.seenAs(this), due = due });
                    }
                }
            }
        }
    }
}
