/*
 * Holds one row of identical fence models and draws them as a group. The copies are laid out at a
 * fixed spacing from a start position. The constructor precomputes one world matrix per copy. hit
 * starts a timed shake, and while it lasts, update rebuilds every matrix with the whole row pushed
 * along the hit direction by a decaying sine wave. draw passes the matrices to GraphicsManager,
 * starting with DrawFirstFence when the row is marked as first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SkinningSample.Graphics;

namespace Particle3DSample.Stadium
{
    class Fence
    {
        #region SHAKE
        /// <summary>
        /// The shake length is in milliseconds, because update adds
        /// ElapsedGameTime.TotalMilliseconds to elapsedShakeTime.
        /// </summary>
        private float SHAKE_TIME = 500f;
        private bool shaking = false ;
        private float elapsedShakeTime;
        private Vector3 shakeDirection;
        #endregion

        /// <summary>
        /// One model is shared by every fence, so it must be assigned before any fence draws.
        /// </summary>
        public static Model model;
        public Vector3 separation; // Separation between the copies of the fence
        public Vector3 initialPosition;

        private float Yrotation = 0;
        

        private Matrix[] transform = null; // Transforms for the copies of the fence

        private bool first = false; // Whether this is the first fence of the stand, drawn with DrawFirstFence
        private int numCopies ;

        private GraphicsManager g;

		public Fence(Vector3 pos, Vector3 offset, float Yrotation, int n, bool isFirst)
		{
            this.Yrotation = Yrotation ;
            initialPosition = pos ;
            // Only a third of the given offset separates consecutive copies. For example, an
            // offset of (3,0,0) places copies 1 unit apart before scaling.
            separation = offset * 0.33f ;
            first = isFirst ;
            numCopies = n;

            g = GraphicsManager.Instance;

            transform = new Matrix[n] ;
            for(int i = 0; i < numCopies ; i ++)
            {
                // With XNA's row-vector order, the model is first turned -90° about X, then by
                // Yrotation about Y, then moved, and scaled last. Scaling last means the
                // translation is multiplied by SCALE_FACTOR as well.
                transform[i] = Matrix.CreateRotationX( -(float)Math.PI/2 ) * Matrix.CreateRotationY(Yrotation) * Matrix.CreateTranslation( initialPosition + separation*i) * Matrix.CreateScale(GraphicsManager.SCALE_FACTOR) ;
            }

            shaking = false;
		}

        public void hit(Vector3 direction)
        {
            shakeDirection = direction;
            shaking = true;
            elapsedShakeTime = 0f;
        }

		public void update(GameTime gameTime)
        {
            if (elapsedShakeTime >= SHAKE_TIME)
                shaking = false;

            if (shaking)
            {
                // The amplitude falls linearly from 1 at the hit to 0 at SHAKE_TIME.
                float shakeFactor = 1f - elapsedShakeTime / SHAKE_TIME;

                // The sine argument runs from 0 to 4π over SHAKE_TIME, which gives two full
                // swings. At 62.5 ms the sine is 1 and the factor is 0.875, so the row moves 0.875
                // × shakeDirection.
                float sinus = (float)Math.Sin(elapsedShakeTime / SHAKE_TIME * 4 * Math.PI);
                float shake = shakeFactor * sinus;
                // Time advances after the displacement is computed, so the first shaking frame
                // uses zero displacement.
                elapsedShakeTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                Vector3 newPosition = initialPosition + shakeDirection * shake;

                for (int i = 0; i < numCopies; i++)
                {
                    transform[i] = Matrix.CreateRotationX(-(float)Math.PI / 2) * Matrix.CreateRotationY(Yrotation) * Matrix.CreateTranslation(newPosition + separation * i) * Matrix.CreateScale(GraphicsManager.SCALE_FACTOR);
                }
            }
        }

		public void draw(String technique)
		{
            if (first)
            {
                // Only the first copy of a first row receives the technique name. Every other copy
                // goes through DrawNextFence, which takes no technique. A first row therefore
                // needs at least one copy.
                g.DrawFirstFence(model, technique, transform[0]);

                for (int i = 1; i < numCopies; i++)
                {
                    g.DrawNextFence(model, transform[i]);
                }
            }
            else
            {
                for (int i = 0; i < numCopies; i++)
                {
                    g.DrawNextFence(model, transform[i]);
                }
            }
		}
    }
}
