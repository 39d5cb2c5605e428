// Stand-in for XNA 4.0's PacketReader (Microsoft.Xna.Framework.Net): a BinaryReader over the bytes of the
// packet LocalNetworkGamer.ReceiveData last put in it.
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        /// <summary>
        /// Replaces the content with one received packet and reads it from its start.
        /// </summary>
        internal void Fill(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }
}
