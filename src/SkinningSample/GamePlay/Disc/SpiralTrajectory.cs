/*
 * Makes a circular shot whose radius varies with the disc's heading, so the path winds into loops.
 * Each update reads the X of the current tangent, negated for mirrored shots, and sets a new
 * radius through changeRadius. changeRadius moves the center but keeps the disc where it is, and
 * CircularTrajectory then advances along the new circle. The original CurveParameters, character
 * and random variation are kept so that clone and the network code can rebuild the shot from them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    class SpiralTrajectory : CircularTrajectory
    {
        private const float MAX_LOOP_OFFSET = 1f;
        private const float MIN_LOOP_OFFSET = .5f;
        private const float MAX_REDUCTION_RATIO = 0.2f;

        float rankAmplitude;
        float originalRadius;
        float rand;
        float multiplier;
        CurveParameters c;
        Character controlled;
        public SpiralTrajectory(Vector2 position, float speed, CurveParameters c, Character controlled, float randVariation) : base(position, speed, c, controlled)
        {
            this.c = c;
            this.controlled = controlled;
            this.rand = randVariation;
            this.originalRadius = c.radius;
            rankAmplitude = MIN_LOOP_OFFSET;
            multiplier = 1;
        }

        public override void update(float gameTime)
        {
            // speedX comes from a unit tangent, so it lies in [-1, 1].
            float speedX = this.speedVector.X;
            if (invertX)
            {
                speedX = -speedX;
            }
            if (speedX > MAX_LOOP_OFFSET)
            {
                changeRadius(originalRadius);
            }else if (speedX < MIN_LOOP_OFFSET)
            {
                // Below 0.5 the radius shrinks to a fifth of originalRadius, tightening the loop.
                changeRadius(originalRadius * MAX_REDUCTION_RATIO);
            }else
            {
                // originalRadius drifts by rand * 0.8 per unit time, and only inside this band.
                this.originalRadius += rand * multiplier * gameTime * .8f;
                // The radius is blended linearly between 0.2 and 1 times originalRadius. For
                // example, speedX 0.75 gives weight 0.5 and a radius of 0.6 * originalRadius,
                // which is 6 for 10.
                float sinusWeight = (speedX - MIN_LOOP_OFFSET)/rankAmplitude;
                float minWeight = 1.0f - sinusWeight;
                changeRadius(this.originalRadius * MAX_REDUCTION_RATIO * minWeight + this.originalRadius * sinusWeight);
            }
            base.update(gameTime);
            this.currentDirection = speedVector;
        }

        private void changeRadius(float newRadius)
        {
            if (this.radius != newRadius)
            {
                 // The center moves along the line from the disc toward it, so the disc stays on
                 // the new circle. Example: disc (0, 0), center (10, 0) and new radius 6 give
                 // center (6, 0).
                 Vector2 toCenter = center - currentPosition;
                 toCenter.Normalize();
                center = currentPosition + toCenter * newRadius;
                this.radius = newRadius;
            }
        }

        public override DiscTrajectory clone()
        {
            // The copy is built from the current position and the stored curve parameters, so it
            // starts from the initial curve settings at this point rather than carrying over the
            // present radius and angle.
            return new SpiralTrajectory(currentPosition, linearSpeed, c, controlled, rand);
        }
        /// <summary>
        /// The field order must match receiveFromNetwork. X of the position is mirrored for the
        /// other peer; the direction is player-relative and the receiver's player 1 mirrors it.
        /// </summary>
        public override void sendOverNetwork(PacketWriter pw)
        {
            Vector2 invertedPlayerPos = new Vector2(-currentPosition.X, currentPosition.Y);
            pw.Write((byte)PowerType.Spiral);
            pw.Write(invertedPlayerPos);
            pw.Write(linearSpeed);
            pw.Write(c.direction);
            pw.Write(c.radius);
            pw.Write(c.right);
            pw.Write(rand);
        }
        public static DiscTrajectory receiveFromNetwork(Vector2 shotPos, PacketReader pr)
        {
            // Fields are read in the order sendOverNetwork writes them after the position.
            // players[1] is passed so that the CircularTrajectory constructor mirrors X and sets
            // invertX.
            CurveParameters c = new CurveParameters();

            float speed = pr.ReadSingle();
            c.direction = pr.ReadVector2();
            c.radius = pr.ReadSingle();
            c.right = pr.ReadBoolean();
            float rand = pr.ReadSingle();
            return new SpiralTrajectory(shotPos, speed, c, GameManager.Instance.players[1], rand);
        }
    }
}
