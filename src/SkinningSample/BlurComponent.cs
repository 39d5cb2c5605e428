using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace SkinningSample
{
    /// <summary>
    /// Runs a separable Gaussian blur in two passes, horizontal into an intermediate target and
    /// then vertical into OutputRT, so each pass needs only Sample_Count taps instead of a full 2D
    /// kernel.
    /// </summary>
    public class BlurComponent
    {
        #region Fields
        /// <summary>
        /// Must be odd: one centre tap plus Sample_Count / 2 mirrored pairs; with an even count the
        /// last slot would keep its default zero weight and offset.
        /// </summary>
        const int Sample_Count = 5;
        Vector4[] sampleOffsetsHoriz;
        Vector4[] sampleOffsetsVert;
        float[] sampleWeightsHoriz;
        float[] sampleWeightsVert;

        ContentManager content;
        GraphicsDevice graphics;

        RenderTarget2D intermediateRT;   //render between the 2 gaussian blur passes
        public RenderTarget2D OutputRT;
        
        Effect effect;
        protected SpriteBatch spriteBatch;

        public int Dims;
        public SurfaceFormat Format;
        public Texture2D InputTexture;

        #endregion

        #region Initialization

        public BlurComponent(ContentManager content, GraphicsDevice graphics)
        {
            this.content = content;
            this.graphics = graphics;

            // Dims and Format are public and can be changed after construction, but the offsets
            // are only recomputed when LoadContent calls initialize again.
            Dims = 512;
            Format = SurfaceFormat.Color;
            
            initialize();
        }

        private void initialize()
        {
            sampleOffsetsHoriz = new Vector4[Sample_Count];
            sampleOffsetsVert = new Vector4[Sample_Count];
            sampleWeightsHoriz = new float[Sample_Count];
            sampleWeightsVert = new float[Sample_Count];

            // Texel step is one over Dims; for Dims = 512 that is 1/512, about 0.00195 in texture
            // coordinates.
            SetBlurEffectParameters(1.0f / Dims, 0, ref sampleOffsetsHoriz, ref sampleWeightsHoriz);
            SetBlurEffectParameters(0, 1.0f / Dims, ref sampleOffsetsVert, ref sampleWeightsVert);
        }


        public void LoadContent()
        {
            effect = content.Load<Effect>("GaussianBlur");
            // Recomputed here so a Dims value changed after construction is reflected in both the
            // offsets and the render target sizes below.
            initialize();
            OutputRT = new RenderTarget2D(graphics, Dims, Dims, true, SurfaceFormat.HalfVector2, DepthFormat.Depth24Stencil8);
            intermediateRT = new RenderTarget2D(graphics, Dims, Dims, true, SurfaceFormat.HalfVector2, DepthFormat.Depth24Stencil8);


            spriteBatch = new SpriteBatch(graphics);
            
            
        }
        #endregion

        #region render

        public void Draw()
        {

            // The horizontal pass reads InputTexture, so InputTexture must be set before Draw is
            // called.
            effect.Parameters["SceneTex"].SetValue(InputTexture);
            effect.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
            effect.Parameters["SampleWeights"].SetValue(sampleWeightsHoriz);
            DrawFullscreenQuadUseRT(InputTexture, intermediateRT, effect);

            // The vertical pass samples the horizontal pass's result in intermediateRT and renders
            // into OutputRT.
            effect.Parameters["SceneTex"].SetValue(intermediateRT);
            effect.Parameters["SampleOffsets"].SetValue(sampleOffsetsVert);
            effect.Parameters["SampleWeights"].SetValue(sampleWeightsVert);
            DrawFullscreenQuadUseRT(intermediateRT, OutputRT, effect);
        }

        private void DrawFullscreenQuadUseRT(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            graphics.SetRenderTarget(renderTarget);
            graphics.Clear(Color.Black);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, Color.White);
            // The default back buffer is restored after each pass, so callers draw to the screen
            // afterwards without resetting the target.
            graphics.SetRenderTarget(null);
        }

        private void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect, Color color)
        {

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);

            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), color);
            spriteBatch.End();
        }

        private bool DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            graphics.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, Color.White);
            graphics.SetRenderTarget(null);

            return true;
        }
        #endregion

        #region Code to set up the shader's parameters at runtime
        /// <summary>
        ///     sets the sample offets and weights for the blur shader.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy, ref Vector4[] offsets, ref float[] weights)
        {

            // The first sample always has a zero offset.
            weights[0] = ComputeGaussian(0);
            // The w component is zero for the centre tap, while the paired taps get a w equal to
            // the offset amount because the whole vector is scaled.
            offsets[0] = new Vector4(0.0f, 0.0f, 0, 0);

            // Maintain a sum of all the weighting values.
            float totalWeights = weights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the 
            // center.

            for (int i = 0; i < Sample_Count / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // Taps are interleaved: odd slots hold the positive side and even slots the
                // negative side of the same distance, so both get equal weight.
                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;
                
                // Each pair counts twice in the total so that the normalisation below covers both
                // sides.
                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float offsetAmount = (i * 2 + 1.5f);

                // Only one of dx and dy is non-zero per call, so this scales along a single axis;
                // with Sample_Count = 5 the offsets are 1.5 and 3.5 texels.
                Vector4 offsetVector = new Vector4(dx, dy, 1, 1) * offsetAmount;

                // Apply the offset to the sample position.

                offsets[i * 2 + 1] = offsetVector;
                offsets[i * 2 + 2] = -offsetVector;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < weights.Length; i++)
            {
                // With variance 2 the raw weights for n = 0, 1, 2 are about 0.282, 0.249 and
                // 0.171; after dividing by their sum of about 1.122 they become 0.251, 0.222 and
                // 0.152.
                weights[i] /= totalWeights;
            }
        }

        /// <summary>
        ///     distribution for Gaussian blur
        /// </summary>
        private float ComputeGaussian(float n)
        {
            // Raising this widens the curve and spreads more weight to the outer taps; the
            // exponent divides by variance squared, not by variance.
            const double variance = 2.0;    // this is what to tweak to determine the blur amount

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * variance)) *
                           Math.Exp(-(n * n) / (2 * variance * variance)));

            
        }



        #endregion





    }
}
