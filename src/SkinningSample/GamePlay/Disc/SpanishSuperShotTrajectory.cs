using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// "tio"'s supershot: the disc weaves from side to side along a straight base line, a sine
    /// wave of AMPLITUDE units either side and WAVELENGTH units per full swing. The first swing
    /// of player 1 mirrors the one of player 0.
    /// </summary>
    class SpanishSuperShotTrajectory : DiscTrajectory
    {
        private const float AMPLITUDE = 15f;
        private const float WAVELENGTH = 60f;

        /// <summary>
        /// the point of the base line the wave is laid along
        /// </summary>
        Vector2 basePosition;

        /// <summary>
        /// unit direction of the base line
        /// </summary>
        Vector2 direction;

        /// <summary>
        /// units per millisecond along the base line
        /// </summary>
        float speed;

        /// <summary>
        /// distance covered along the base line, the phase of the wave
        /// </summary>
        float travelled;

        /// <summary>
        /// which side of the base line the wave swings to first: +1 or -1
        /// </summary>
        float side;

        bool isPlayer0;

        public SpanishSuperShotTrajectory(Vector2 position, Vector2 direction, float speed, bool isPlayer0)
        {
            direction.Normalize();
            this.basePosition = position;
            this.direction = direction;
            this.speed = speed;
            this.isPlayer0 = isPlayer0;
            this.side = isPlayer0 ? 1 : -1;
            this.currentPosition = position;
            this.initialDirection = direction;
            this.currentDirection = direction;
        }

        /// <summary>
        /// unit normal of the base line on the side the wave swings to
        /// </summary>
        private Vector2 normal
        {
            get { return new Vector2(-direction.Y, direction.X) * side; }
        }

        private Vector2 waveOffset()
        {
            return normal * AMPLITUDE * (float)Math.Sin(travelled * MathHelper.TwoPi / WAVELENGTH);
        }

        public override void update(float gameTime)
        {
            travelled += speed * gameTime;
            basePosition += direction * speed * gameTime;
            currentPosition = basePosition + waveOffset();
            // derivative of the path along the base line: the base direction plus the wave's slope
            float k = MathHelper.TwoPi / WAVELENGTH;
            currentDirection = direction + normal * AMPLITUDE * k * (float)Math.Cos(travelled * k);
            currentDirection.Normalize();
        }

        /// <summary>
        /// The rest of the wave is mirrored in the wall: the base direction is reflected and the
        /// swing side flips, and the base line is moved so the disc goes on from the wall line.
        /// </summary>
        public override void hitWall(bool up, float YLimit)
        {
            currentPosition.Y = YLimit;
            direction = reflected(direction);
            side = -side;
            basePosition = currentPosition - waveOffset();
            currentDirection = reflected(currentDirection);
        }

        public override DiscTrajectory clone()
        {
            return (DiscTrajectory)MemberwiseClone();
        }

        /// <summary>
        /// X of the position and the direction are mirrored for the other peer, where the
        /// thrower is the other player; the field order must match receiveFromNetwork.
        /// </summary>
        public override void sendOverNetwork(PacketWriter pw)
        {
            pw.Write((byte)ShotTypes.Spanish);
            pw.Write(new Vector2(-currentPosition.X, currentPosition.Y));
            pw.Write(new Vector2(-direction.X, direction.Y));
            pw.Write(speed);
            pw.Write(isPlayer0);
        }

        public static DiscTrajectory receiveFromNetwork(Vector2 shotPos, PacketReader pr)
        {
            Vector2 direction = pr.ReadVector2();
            float speed = pr.ReadSingle();
            bool isPlayer0 = pr.ReadBoolean();
            return new SpanishSuperShotTrajectory(shotPos, direction, speed, !isPlayer0);
        }
    }
}
