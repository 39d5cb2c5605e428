/*
 * Builds a disc path that starts almost vertical, keeping only the sign of the launch direction's
 * Y. Each wall hit then multiplies the speed by 1.5 and the X component by 1.5 before
 * renormalizing, so the changes compound from bounce to bounce.
 */
using System;
using Microsoft.Xna.Framework;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// Brutal Spin's supershot
    /// </summary>
    class AmericanSuperShotTrajectory : LinearTrajectory
    {
        private const float X_RAISE_RATIO = 1.5f;
        private const float SPEED_RAISE_RATIO = 1.5f;

        public AmericanSuperShotTrajectory(Vector2 initialPosition, Vector2 initialDirection, float velocity) : base(initialPosition, initialDirection, velocity)
        {
            if (initialDirection.Y > 0)
            {
                direction = new Vector2(0.2f, 1f);
            }
            else
            {
                direction = new Vector2(0.2f, -1f);
            }
            // Example: (0.2, 1) normalizes to about (0.196, 0.981). The X offset is always
            // positive, whatever the launch direction.
            direction.Normalize();            
        }

        public override void hitWall(bool up, float YLimit)
        {
            base.hitWall(up, YLimit);

            speed *= SPEED_RAISE_RATIO;
            direction.X *= X_RAISE_RATIO;
            direction.Normalize();
        }

    }
}
