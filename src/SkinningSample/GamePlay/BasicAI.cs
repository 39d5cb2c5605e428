/*
 * Steers a Character toward a target ground position and facing, using the small state machine
 * held in state. goTo and driftTo choose the starting state from the current distance. A far
 * target starts in moving, where update keeps the character running toward the goal. A near target
 * starts in Drifting, which interpolates the position linearly over a fixed time while turning.
 * After that, rotating turns the character in place until its facing matches, and resting keeps it
 * still. update must be called every frame with the elapsed time, and inGoalPosition reports when
 * resting has been reached.
 */
using System;
using Microsoft.Xna.Framework;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Multilplayer.LocalMultiplayer;

namespace SkinningSample.GamePlay
{
    /// <summary>
    /// A basic AI for the single player training.
    /// Is able to move the character to a specified point in the world
    /// and posiding it adecquately.
    /// </summary>
    class BasicAI
    {
        #region SIZE_CONSTANTS
        /// <summary>
        /// A drift lasts 100 units of the time value passed to update.
        /// </summary>
        private const float TOTAL_DRIFT_TIME = 100f;
        /// <summary>
        /// Targets farther than 4 are approached by running, targets between 0.1 and 4 by drifting,
        /// and targets within 0.1 count as reached.
        /// </summary>
        private const float POSITION_ERROR_ADMITED = 4f;
        private const float POSITION_ERROR_ADMITED_DRIFT = 0.1f;
        /// <summary>
        /// This is compared with the squared length of the difference between unit facing vectors.
        /// 0.01 corresponds to a gap of 0.1, which is about 5.7°.
        /// </summary>
        private const float ROTATION_ERROR_ADMITED = 0.01f;
        #endregion
        #region PROPERTIES
        private Vector2 initialDistanceVector;
        private Vector2 goalPosition;
        private Vector2 goalOrientation;

        private float currentDriftTime;
        private Vector2 startDriftPosition;
        private Vector2 startDriftOrientation;

        /// <summary>
        /// A 2D Y maps to the 3D Z coordinate. The setter writes the character's position directly,
        /// without running.
        /// </summary>
        private Vector2 currentPosition
        {
            get { return controlled.Position2D; }
            set { controlled.position.X = value.X; controlled.position.Z = value.Y; }
        }
        private Vector2 currentOrientation
        {
            // Y up, as changeDirection takes goalOrientation
            get { return new Vector2(controlled.direction2D.X, -controlled.direction2D.Y); }
        }

        Character controlled;
        public BasicAIState state;
        #endregion

        #region CONSTRUCTORS
        public BasicAI(Character c)
        {
            controlled = c;
        }
        #endregion
        #region FUNCTIONS
        public void goTo(Vector2 position, Vector2 orientation)
        {
            Vector2 distanceVector = position - currentPosition;

            // Example: a distance of 10 selects moving, 2 selects Drifting, and 0.05 selects
            // resting without storing any goal.
            if (distanceVector.Length() > POSITION_ERROR_ADMITED)
            {
                state = BasicAIState.moving;
                goalOrientation = orientation;
                goalOrientation.Normalize();
                goalPosition = position;
                initialDistanceVector = distanceVector;
                initialDistanceVector.Normalize();
            }
            else if (distanceVector.Length() > POSITION_ERROR_ADMITED_DRIFT)
            {
                state = BasicAIState.Drifting;
                goalOrientation = orientation;
                goalOrientation.Normalize();
                goalPosition = position;
                currentDriftTime = 0;
                startDriftPosition = currentPosition;
                startDriftOrientation = currentOrientation;
                controlled.run(goalOrientation, 0);
            }
            else
            {
                state = BasicAIState.resting;
            }
        }

        /// <summary>
        /// Unlike goTo, this never enters moving. Within 0.1 of the target it leaves state and the
        /// goals unchanged.
        /// </summary>
        public void driftTo(Vector2 position, Vector2 orientation)
        {
            if ((position - currentPosition).Length() > POSITION_ERROR_ADMITED_DRIFT)
            {
                state = BasicAIState.Drifting;
                goalOrientation = orientation;
                goalOrientation.Normalize();
                goalPosition = position;
                currentDriftTime = 0;
                startDriftPosition = currentPosition;
                startDriftOrientation = currentOrientation;
                controlled.run(goalOrientation, 0);
            }
        }

        public void update(float time)
        {
            // The state blocks are separate if statements rather than else-if. A transition made
            // in one block is therefore handled by the next block in the same call, so moving can
            // pass into the first drift step immediately.
            if (state == BasicAIState.moving)
            {
                Vector2 distanceVector = goalPosition - currentPosition;
                // Y is flipped before the vector is given to run, the same flip currentOrientation
                // applies. The flip leaves the length used in the checks unchanged.
                distanceVector.Y = -distanceVector.Y;
                if (distanceVector.Length() > POSITION_ERROR_ADMITED)
                {
                    controlled.run(distanceVector, time);
                }
                else if (distanceVector.Length() > POSITION_ERROR_ADMITED_DRIFT)
                {
                    state = BasicAIState.Drifting;
                    currentDriftTime = 0;
                    startDriftPosition = currentPosition;
                    startDriftOrientation = currentOrientation;
                    controlled.run(goalOrientation, 0);
                }

                else
                {
                    state = BasicAIState.rotating;
                }
            }



            if (state == BasicAIState.Drifting)
            {
                // At currentDriftTime 50 the progress is 0.5, so the character stands halfway
                // between the drift start and the goal. The next branch snaps it exactly onto the
                // goal once the timer passes TOTAL_DRIFT_TIME.
                float progress = currentDriftTime / TOTAL_DRIFT_TIME;
                currentPosition = goalPosition * progress + startDriftPosition * (1 - progress);

                controlled.changeDirection(goalOrientation, time, controlled.rotatingSpeed);

                if (currentDriftTime > TOTAL_DRIFT_TIME)
                {
                    currentPosition = goalPosition;
                    state = BasicAIState.rotating;

                }
                else
                    currentDriftTime += time;
            }

            if (state == BasicAIState.rotating)
            {

                // The character keeps turning at its own rotatingSpeed until the facing is close
                // enough.
                if ((goalOrientation - currentOrientation).LengthSquared() > ROTATION_ERROR_ADMITED)
                {
                    controlled.changeDirection(goalOrientation, time, controlled.rotatingSpeed);
                }
                
                else
                {
                    state = BasicAIState.resting;
                    // Returning here means rest() is first called on the following update, not in
                    // the call that reached the facing.
                    return;
                }
            }

            if (state == BasicAIState.resting)
            {
                // rest() is called again on every update while the AI is resting.
                controlled.rest();
            }
        }

        public bool inGoalPosition()
        {
            return state == BasicAIState.resting;
        }
        #endregion




    }
}
