using Microsoft.Xna.Framework;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// A curved throw as the stick gives it: direction is player-relative with Y up, and right
    /// turns the disc clockwise on the stick. CircularTrajectory turns it into court coordinates.
    /// </summary>
    struct CurveParameters
    {
        public Vector2 direction;
        public float radius;
        public bool right;
    }
}
