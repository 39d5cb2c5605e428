// Stand-in for XNA 4.0's PacketWriter (Microsoft.Xna.Framework.Net): a BinaryWriter over a growable buffer
// whose bytes LocalNetworkGamer.SendData takes and clears.
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>
        /// The bytes written since the last send; the writer is left empty for the next packet.
        /// </summary>
        internal byte[] TakeBytes()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }
}
