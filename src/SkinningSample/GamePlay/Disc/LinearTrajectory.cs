using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// Moves along a straight line at a constant speed (units per millisecond); a wall reflects
    /// the Y part of the direction.
    /// </summary>
    class LinearTrajectory : DiscTrajectory
    {
        /// <summary>
        /// unit vector of the current flight direction, in court coordinates
        /// </summary>
        protected Vector2 direction;

        /// <summary>
        /// units per millisecond
        /// </summary>
        public float speed;

        /// <summary>
        /// A throw from the thrower's position at his shootSpeed. With stickDirection the
        /// direction is the stick's, player-relative with Y up, and is turned into court
        /// coordinates as CircularTrajectory does for curves; otherwise it is a court direction.
        /// An aimed throw keeps the stick's up/down part but always goes forward, at least as much
        /// as to the side.
        /// </summary>
        public LinearTrajectory(Vector2 direction, Character thrower, bool stickDirection)
        {
            if (stickDirection)
            {
                direction.X = Math.Max(Math.Abs(direction.X), Math.Abs(direction.Y));
                direction.Y = -direction.Y; //invert the Up/Down
                if (thrower.playerNumber == 1)
                {
                    direction.X = -direction.X; // x coordinates are inverted for 2d
                }
            }
            initialize(thrower.Position2D, direction, thrower.shootSpeed);
        }

        public LinearTrajectory(Vector2 position, Vector2 direction, float speed)
        {
            initialize(position, direction, speed);
        }

        private void initialize(Vector2 position, Vector2 direction, float speed)
        {
            direction.Normalize();
            this.direction = direction;
            this.speed = speed;
            this.currentPosition = position;
            this.initialDirection = direction;
            this.currentDirection = direction;
        }

        public override void update(float gameTime)
        {
            currentPosition += direction * speed * gameTime;
            currentDirection = direction;
        }

        /// <summary>
        /// The disc is put back on the wall line and leaves it with Y reflected.
        /// </summary>
        public override void hitWall(bool up, float YLimit)
        {
            currentPosition.Y = YLimit;
            direction = reflected(direction);
            currentDirection = direction;
        }

        public override DiscTrajectory clone()
        {
            return (DiscTrajectory)MemberwiseClone();
        }

        /// <summary>
        /// X of the position and the direction are mirrored for the other peer; the field order
        /// must match receiveFromNetwork.
        /// </summary>
        public override void sendOverNetwork(PacketWriter pw)
        {
            pw.Write((byte)ShotTypes.Linear);
            pw.Write(new Vector2(-currentPosition.X, currentPosition.Y));
            pw.Write(new Vector2(-direction.X, direction.Y));
            pw.Write(speed);
        }

        public static DiscTrajectory receiveFromNetwork(Vector2 shotPos, PacketReader pr)
        {
            Vector2 direction = pr.ReadVector2();
            float speed = pr.ReadSingle();
            return new LinearTrajectory(shotPos, direction, speed);
        }
    }
}
