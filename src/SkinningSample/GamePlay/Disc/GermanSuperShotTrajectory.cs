using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// "ogro"'s supershot: the disc flies in straight legs. The first leg follows the thrower's
    /// direction; every LEG_TIME ms it turns to a heading drawn from its seed, up to
    /// MAX_HEADING_ANGLE either side of the way to the opponent's goal. Legs are cut at exact
    /// times, so the same seed gives the same path whatever the frame steps, on both peers.
    /// </summary>
    class GermanSuperShotTrajectory : DiscTrajectory
    {
        private const float LEG_TIME = 200f;
        private const float MAX_HEADING_ANGLE = 1.0f;

        Vector2 direction;
        float speed;
        int randomSeed;
        bool isPlayer0;

        Random random;

        /// <summary>
        /// headings drawn so far from random
        /// </summary>
        int turns;

        float timeToTurn = LEG_TIME;

        /// <summary>
        /// +1, or -1 after an odd number of wall hits: the headings still to come are mirrored in
        /// the walls as the current one is
        /// </summary>
        float wallSign = 1;

        public GermanSuperShotTrajectory(Vector2 position, Vector2 direction, float speed, int randomSeed, bool isPlayer0)
        {
            direction.Normalize();
            this.direction = direction;
            this.speed = speed;
            this.randomSeed = randomSeed;
            this.isPlayer0 = isPlayer0;
            this.random = new Random(randomSeed);
            this.currentPosition = position;
            this.initialDirection = direction;
            this.currentDirection = direction;
        }

        public override void update(float gameTime)
        {
            while (gameTime >= timeToTurn)
            {
                currentPosition += direction * speed * timeToTurn;
                gameTime -= timeToTurn;
                turn();
            }
            currentPosition += direction * speed * gameTime;
            timeToTurn -= gameTime;
            currentDirection = direction;
        }

        /// <summary>
        /// Starts the next leg: player 0 heads towards +X, player 1 towards -X.
        /// </summary>
        private void turn()
        {
            float angle = ((float)random.NextDouble() * 2 - 1) * MAX_HEADING_ANGLE;
            turns++;
            float forward = isPlayer0 ? 1 : -1;
            direction = new Vector2((float)Math.Cos(angle) * forward, (float)Math.Sin(angle) * wallSign);
            timeToTurn = LEG_TIME;
        }

        public override void hitWall(bool up, float YLimit)
        {
            currentPosition.Y = YLimit;
            direction = reflected(direction);
            currentDirection = direction;
            wallSign = -wallSign;
        }

        /// <summary>
        /// The copy gets its own generator, advanced by the headings already drawn, so it goes on
        /// along the same path.
        /// </summary>
        public override DiscTrajectory clone()
        {
            GermanSuperShotTrajectory copy = (GermanSuperShotTrajectory)MemberwiseClone();
            copy.random = new Random(randomSeed);
            for (int i = 0; i < turns; i++)
            {
                copy.random.NextDouble();
            }
            return copy;
        }

        /// <summary>
        /// Sent when the shot is launched. X of the position and the direction are mirrored for
        /// the other peer, where the thrower is the other player; the field order must match
        /// receiveFromNetwork.
        /// </summary>
        public override void sendOverNetwork(PacketWriter pw)
        {
            pw.Write((byte)ShotTypes.German);
            pw.Write(new Vector2(-currentPosition.X, currentPosition.Y));
            pw.Write(new Vector2(-direction.X, direction.Y));
            pw.Write(speed);
            pw.Write(randomSeed);
            pw.Write(isPlayer0);
        }

        public static DiscTrajectory receiveFromNetwork(Vector2 shotPos, PacketReader pr)
        {
            Vector2 direction = pr.ReadVector2();
            float speed = pr.ReadSingle();
            int randomSeed = pr.ReadInt32();
            bool isPlayer0 = pr.ReadBoolean();
            return new GermanSuperShotTrajectory(shotPos, direction, speed, randomSeed, !isPlayer0);
        }
    }
}
