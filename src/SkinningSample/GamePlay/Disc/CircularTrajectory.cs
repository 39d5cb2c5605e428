/*
 * Moves the disc along a circular arc in 2D. initialize turns a start point, heading, radius and
 * turning side into a center, a start angle and an angular sign, and update then steps the angle
 * by linearSpeed/radius and sets currentDirection to the tangent. hitWall clamps Y to the wall,
 * passes the tangent through the base class's reflected and restarts the arc with a tripled
 * radius. For network play the trajectory is written with X mirrored and rebuilt with invertX set,
 * which flips the turning sign inside initialize.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
namespace SkinningSample.GamePlay.Disc
{
    class CircularTrajectory : DiscTrajectory
    {
        /// <summary>
        /// +1 when the angle grows and -1 when it shrinks; initialize sets it and flips it there
        /// when invertX is true.
        /// </summary>
        protected int direction = 1;
        protected bool invertX;
        protected Vector2 center;
        protected float radius;
        protected float currentAngle;
        protected float linearSpeed;
        protected bool right;
        const float reboundCurvatureLossRatio = 3.0f;


        /// <summary>
        /// The unit tangent is the center-to-position vector rotated 90 degrees and multiplied by
        /// direction. Example: center (-10, 0), position (0, 0) and direction 1 give (0, 1).
        /// </summary>
        protected Vector2 speedVector
        {
            get
            {
                Vector2 toCenter = this.currentPosition - center;
                Vector2 ret = new Vector2(-toCenter.Y, toCenter.X) * direction;
                ret.Normalize();
                return ret;
            }
        }
        public override DiscTrajectory clone()
        {
            return new CircularTrajectory(this);
        }
        private CircularTrajectory() { }
        public CircularTrajectory(CircularTrajectory c) 
        {
            this.center = new Vector2(c.center.X, c.center.Y);
            this.radius = c.radius;
            this.currentAngle = c.currentAngle;
            this.direction = c.direction;
            this.linearSpeed = c.linearSpeed;
            this.right = c.right;
            this.invertX = c.invertX;
            this.currentPosition = c.currentPosition;
            this.initialDirection = c.initialDirection;
            this.currentDirection = c.currentDirection;

        }
        public override void sendOverNetwork(PacketWriter pw)
        {
            // X of player 0's position, of the heading and of the center is negated for the other
            // peer's mirrored coordinates; the remaining fields are written unchanged.
            Vector2 playerPosition = SkinningSample.GameManager.Instance.players[0].Position2D;
            Vector2 direction = new Vector2(-this.initialDirection.X, this.initialDirection.Y);
            Vector2 invertedPlayerPos = new Vector2(-playerPosition.X, playerPosition.Y);
            Vector2 invertedCenter = new Vector2(-center.X, center.Y);
            pw.Write((byte)PowerType.Circular);
            pw.Write(invertedPlayerPos);
            pw.Write(direction);
            pw.Write(invertedCenter); 
            pw.Write(radius);
            pw.Write(currentAngle);
            pw.Write(this.direction);
            pw.Write(this.linearSpeed);
            pw.Write(this.right);
        }
        public static DiscTrajectory receiveFromNetwork(Vector2 shotPos, PacketReader pr)
        {
            CircularTrajectory ret = new CircularTrajectory();
            ret.currentPosition = shotPos;
            ret.initialDirection = pr.ReadVector2();
            ret.center = pr.ReadVector2();
            ret.radius = pr.ReadSingle();
            ret.currentAngle = pr.ReadSingle();
            ret.direction = pr.ReadInt32();
            ret.linearSpeed = pr.ReadSingle();
            ret.right = pr.ReadBoolean();
            ret.invertX = true; //2d network at least.
            // initialize recomputes center, currentAngle and direction from shotPos and the read
            // heading, so those three values from the packet are replaced; radius, linearSpeed and
            // right are kept.
            ret.initialize(shotPos, ret.initialDirection);
            return ret;
        }
        public CircularTrajectory(float radius, Vector2 position, Vector2 initialDirection, float speed, bool right)
        {

            this.radius = radius;
            this.linearSpeed = speed;
            this.right = right;
            initialize(position, initialDirection);
        }
        public CircularTrajectory(Vector2 position, float speed, CurveParameters c, Character controlled)
        {
            this.radius = c.radius; 
            this.linearSpeed = speed;
            // The turning side from CurveParameters is inverted and the heading's Y is negated.
            // For player 1, X is negated as well and invertX is set.
            this.right = !c.right; 
            Vector2 direction = Vector2.Zero + c.direction;
            direction.Y = -direction.Y; //invert the Up/Down
            if (controlled.playerNumber == 1)
            {
                direction.X = -direction.X; // x coordinates are inverted for 2d 
                invertX = true;
            }
            initialize(position, direction);
        }
        protected void initialize(Vector2 position, Vector2 initialDirection)
        {
            this.initialDirection = initialDirection;
            // The two candidate centers lie radius away on each side of the heading. Example:
            // position (0, 0), heading (0, 1) and radius 10 give (-10, 0) and (10, 0).
            Vector2 normal = new Vector2(-initialDirection.Y, initialDirection.X);
            normal.Normalize();
            Vector2 centerOne = position + normal * radius;
            Vector2 centerTwo = position - normal * radius;
            // Turning right takes the lower-Y candidate with direction -1, otherwise the higher-Y
            // one with +1. When the Y values are equal, as for heading (0, 1), right gets
            // centerTwo (10, 0) and left gets centerOne (-10, 0).
            if (this.right)
            {
                direction = -1;
                if (centerOne.Y < centerTwo.Y)
                {
                    center = centerOne;
                }else
                {
                    center = centerTwo;
                }
            }else
            {
                direction = 1;
                if (centerOne.Y < centerTwo.Y)
                {
                    center = centerTwo;
                }else
                {
                    center = centerOne;
                }
            }
            this.currentPosition = position;
            Vector2 toCenter = position - center;
            const float pi = (float)Math.PI;
            toCenter.Normalize();
            // Atan only covers (-π/2, π/2), so a negative X adds π to reach the left half.
            // Example: center (-10, 0) gives toCenter (1, 0) and angle 0, so the point at angle 0
            // is the start (0, 0).
            this.currentAngle = (float)Math.Atan(toCenter.Y/toCenter.X);
            if (toCenter.X < 0)
            {
                currentAngle += pi;
            }
            // The sign is flipped after the center is chosen, so mirrored shots keep their center
            // but turn the other way.
            if (invertX)
            {
                direction *= -1;
            }
        }
        public void advance(float timestep)
        {
            // Angular speed in radians per unit time. Speed 20 on radius 10 with a 0.5 step turns
            // the angle by 1 radian.
            float angleChanged = (linearSpeed/radius);
            this.currentAngle += angleChanged * timestep *direction;

            this.currentPosition = pointInCircle(this.currentAngle);
        }

        protected Vector2 pointInCircle(float angle)
        {
            return new Vector2()
            {
                X = center.X + (float)Math.Cos(currentAngle) * radius,
                Y = center.Y + (float)Math.Sin(currentAngle) * radius
            };
        }

        public override void update(float gameTime)
        {
            advance(gameTime);
            // The tangent is taken after the move, so currentDirection matches the new position.
            this.currentDirection = speedVector;
        }
        public override void hitWall(bool up, float YLimit)
        {

            //Yep, just clamp it 
            this.currentPosition.Y = YLimit; 
            // The tangent at the clamped point is built the same way as in speedVector, before
            // normalising.
            Vector2 toCenter = currentPosition - center;
            Vector2 unreflected = new Vector2(-toCenter.Y, toCenter.X);
            unreflected *= direction; //speed vector is radius rotated 90 degrees anticlockwise 
            Vector2 reflectedWall = reflected(unreflected); 
            reflectedWall.Normalize(); //ensure direction vec2 is normalized 
            // Each rebound triples the radius, for example 10, then 30, then 90, so the arc
            // flattens. initialize then rebuilds center, angle and direction from the clamped
            // point and the reflected heading.
            radius *= reboundCurvatureLossRatio; //enlarge radius so it continues in a straighter line 
            initialize(currentPosition, reflectedWall);
        }
    }
}
