using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// A VerticalSuperShot is a trajectory that fly in the XZ plane until arriving 
    /// to a point [+-80,+-40] (x, z coords); then it will bounce off the goal
    /// and move in parallel to the groung
    /// the trajectory in the XZ plane is defined by a LinearTrajectory, 
    /// here we calculate the Y axis
    /// </summary>
    class VerticalSuperShot : DiscTrajectory
    {
        /// <summary>
        /// initial jump velocity
        /// </summary>
        const float INITIAL_VERTICAL_SPEED = 200;

        /// <summary>
        /// disc radius - also used as the final height value of disc
        /// </summary>
        const float GROUND_HEIGHT = 2;

        /// <summary>
        /// disc end velocity
        /// </summary>
        const float GROUND_SPEED = .01f;

        /// <summary>
        /// gravity
        /// </summary>
        private float gravity;

        
        /// <summary>
        /// the disc trajectory on the plane XZ
        /// </summary>
        LinearTrajectory linearTrajectory;
        
        /// <summary>
        /// the disc height, we start in 20 because if we are near the stand the fps dont allow to display the disc
        /// </summary>
        public float height;
        
        /// <summary>
        /// indicates if the direction is negative (y = -40) or positive (y = 40)
        /// </summary>
        int upDown;
        
        /// <summary>
        /// owner of the disc, disc always begin on its position
        /// </summary>
        Character controller;
        
        /// <summary>
        /// is it moving on the air - if false it will be moving across the floor
        /// </summary>
        bool onAir;

        /// <summary>
        /// the goal to arrive (80,40)
        /// </summary>
        public Vector2 target;
        
        /// <summary>
        /// lenght of the body of the arc
        /// </summary>
        private float arcLength;

        /// <summary>
        /// creates a VerticalSuperShot on X,Z axis, it will
        /// go up to 80 (x coord)
        /// </summary>
        /// <param name="cont">(Character)owner</param>
        /// <param name="goal">which goal to score, negative if left positive if right (if it's a throw is irrleveant, pass 0)</param>
        public VerticalSuperShot(Character cont, int goal)
        {
            // The sign of goal is inverted before targetPosition uses it, so a positive goal aims
            // at Y = -40.
            upDown = goal;
            upDown *= -1;
            controller = cont;
            height = 20f;
            onAir = true;
            // With height 20 and speed 200 gravity is -440, so the parabola starts at 20, peaks
            // near t = 0.45 and reaches 0 at t = 1.
            gravity = -2 * (height + INITIAL_VERTICAL_SPEED);
            target = targetPosition();

            Vector2 vectorTarget = target - controller.Position2D;
            // Straight-line distance to the target, used in update to turn the distance left into
            // a 0..1 progress value.
            arcLength = vectorTarget.Length();

            vectorTarget.Normalize();
            linearTrajectory = new LinearTrajectory(vectorTarget, controller, false);

            initialDirection = linearTrajectory.initialDirection;
            currentPosition = linearTrajectory.currentPosition;
        }

        public override void sendOverNetwork(PacketWriter pw) {
            pw.Write((byte)ShotTypes.Linear);
            pw.Write(new Vector2(-currentPosition.X, currentPosition.Y));
            pw.Write(new Vector2(-initialDirection.X, initialDirection.Y));
            pw.Write(linearTrajectory.speed);
        }

        /// <summary>
        /// move disc to a new position
        /// </summary>
        public override void update(float gameTime)
        {
            linearTrajectory.update(gameTime);
            currentPosition = linearTrajectory.currentPosition;
            if (onAir)
            {
                // Progress comes from the distance left and not from time, so it only stays within
                // 0..1 while the disc moves toward the target.
                float time = 1 - (target - linearTrajectory.currentPosition).Length() / arcLength;
                height = evaluateParabola(time);
                // The GROUND_HEIGHT of 2 is reached just before t = 1, about 0.98 with these
                // constants.
                if (height <= GROUND_HEIGHT)
                {
                    hitGround();
                }
            }
        }

        /// <summary>
        /// the disc hits the wall, delegate the work to the Linear trajectory
        /// </summary>
        /// <param name="up">wall up or down</param>
        /// <param name="YLimit">collision point</param>
        public override void hitWall(bool up, float YLimit)
        {
            linearTrajectory.hitWall(up, YLimit);
        }

        /// <summary>
        /// the disc hits the ground
        /// </summary>
        public void hitGround()
        {
            Vector2 initialDirection;
            if (controller.playerNumber == 0)
                initialDirection = new Vector2(1, 0);
            else
                initialDirection = new Vector2(-1, 0);
            // After landing the disc moves along X only, toward the opponent's side, at
            // GROUND_SPEED.
            linearTrajectory = new LinearTrajectory(currentPosition, initialDirection, GROUND_SPEED);
            onAir = false;
            height = GROUND_HEIGHT;
        }

        /// <summary>
        /// make a copy of the disc
        /// </summary>
        /// <returns>a clone disc</returns>
        public override DiscTrajectory clone()
        {
            // Passes -upDown so the constructor's negation gives the same side again; the clone
            // starts again from the owner and not from the current position.
            return new VerticalSuperShot(controller, -upDown);
        }

        /// <summary>
        /// the curve is a parabola y = h + vt - (1/2)gt2
        /// where h is the initial height of the disc
        /// v is vertical speed
        /// g is gravity
        /// </summary>
        /// <param name="time">a value between 0..1 - normalized time</param>
        /// <returns>the parabola value</returns>
        private float evaluateParabola(float time)
        {
            // The starting height is the literal 20, not the height field, which update overwrites
            // after every call.
            return 20 + INITIAL_VERTICAL_SPEED * time + 0.5f * (gravity * time * time);
        }

        /// <summary>
        /// the point when the disc is no longer on air but crossing the floor
        /// </summary>
        private Vector2 targetPosition() {
            Vector2 result = new Vector2(80, 0); // y cord for arrive point is always the same value
            // The second player aims at X = -80, the first at +80; a goal of 0 gives a target on
            // the centre line.
            if (controller.playerNumber == 1)
                result.X = -result.X;
            if (upDown != 0)
                result.Y += 40 * upDown;
            return result;
        }
    }
}
