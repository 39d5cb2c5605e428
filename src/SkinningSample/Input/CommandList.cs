using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinningSample.GamePlay.Disc;

namespace SkinningSample.Input
{
    /// <summary>
    /// The stick commands of a throw. The directions are player-relative (F is towards the
    /// opponent, U is up on the stick), as InputRecorder stores them.
    /// </summary>
    class CommandList
    {
        /// <summary>
        /// radius of a curved throw
        /// </summary>
        private const float CURVE_RADIUS = 80f;

        /// <summary>
        /// Quarter circles ending forward: from below the stick turns anticlockwise and the disc
        /// curves left (up), from above it turns clockwise and the disc curves right (down).
        /// </summary>
        private static readonly InputState8D[][] quarterCircles =
        {
            new InputState8D[] { InputState8D.D, InputState8D.DF, InputState8D.F },
            new InputState8D[] { InputState8D.U, InputState8D.UF, InputState8D.F }
        };
        private static readonly bool[] turnsRight = { false, true };

        private static readonly CommandList instance = new CommandList();

        private CommandList() { }

        public static CommandList Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// directions: oldest first and ending with InputRecorder's N seed, as lastNDirections
        /// gives them. The directions just before the seed are matched against the quarter
        /// circles; a match gives a curve leaving forward (F) and turning the way the stick turned,
        /// anything else gives none.
        /// </summary>
        public CurveParameters? processRecorded(List<InputState8D> directions)
        {
            for (int c = 0; c < quarterCircles.Length; c++)
            {
                InputState8D[] motion = quarterCircles[c];
                int start = directions.Count - 1 - motion.Length;
                if (start < 0)
                    continue;

                bool matches = true;
                for (int i = 0; i < motion.Length; i++)
                {
                    if (directions[start + i] != motion[i])
                        matches = false;
                }
                if (matches)
                {
                    CurveParameters p = new CurveParameters();
                    p.direction = new Vector2(1, 0);
                    p.radius = CURVE_RADIUS;
                    p.right = turnsRight[c];
                    return p;
                }
            }
            return null;
        }
    }
}
