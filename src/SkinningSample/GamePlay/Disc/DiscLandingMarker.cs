using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Graphics;

namespace SkinningSample
{
    /// <summary>
    /// Marks on the ground where a bumped disc will come down.
    /// </summary>
    class DiscLandingMarker
    {
        /// <summary>
        /// Step of the landing simulation, in milliseconds (about one frame).
        /// </summary>
        const float SIMULATION_STEP = 16;

        static readonly DiscLandingMarker instance = new DiscLandingMarker();
        public static DiscLandingMarker Instance { get { return instance; } }

        public Model model;
        public bool active;
        public Vector2 position;

        /// <summary>
        /// Flies a copy of the trajectory for timeMillis, walls included, and shows the marker
        /// where it ends.
        /// </summary>
        public void initialize(DiscTrajectory trajectory, float timeMillis)
        {
            DiscTrajectory t = trajectory.clone();
            for (float time = 0; time < timeMillis; time += SIMULATION_STEP)
            {
                t.simulate(Math.Min(SIMULATION_STEP, timeMillis - time));
            }
            setPosition(t.currentPosition);
            active = true;
        }

        public void setPosition(Vector2 p)
        {
            position = p;
        }

        public void Draw(string technique)
        {
            if (active)
                GraphicsManager.Instance.DrawModel(model, technique, Matrix.CreateTranslation(position.X, 0, position.Y));
        }
    }
}
