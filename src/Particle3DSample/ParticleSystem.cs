using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// A particle system simulated on the CPU. Each particle moves with its velocity under the
    /// settings' gravity and lives for the settings' duration; Draw turns the live ones into
    /// quads that face the camera and draws them with the "ParticleEffect" effect.
    /// </summary>
    public class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// One live particle. Its size and colour blend from start to end over its life.
        /// </summary>
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            public float StartSize;
            public float EndSize;
            public float Age;
        }

        ParticleSettings settings;
        ContentManager content;
        Effect effect;
        Texture2D texture;
        List<Particle> particles;
        VertexPositionColorTexture[] vertices;
        int[] indices;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;
        static Random random = new Random();

        /// <summary>
        /// Reads Content/&lt;settingsName&gt;.txt; the texture and effect load with the component.
        /// </summary>
        public ParticleSystem(Game game, ContentManager content, string settingsName)
            : base(game)
        {
            this.content = content;
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(content.RootDirectory, settingsName + ".txt")))
            {
                settings = ParticleSettings.Load(stream);
            }
            particles = new List<Particle>(settings.MaxParticles);

            // Particle i owns vertices 4i..4i+3, drawn as two triangles.
            vertices = new VertexPositionColorTexture[settings.MaxParticles * 4];
            indices = new int[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6] = i * 4;
                indices[i * 6 + 1] = i * 4 + 1;
                indices[i * 6 + 2] = i * 4 + 2;
                indices[i * 6 + 3] = i * 4;
                indices[i * 6 + 4] = i * 4 + 2;
                indices[i * 6 + 5] = i * 4 + 3;
            }
        }

        /// <summary>
        /// Loads the shared particle effect and this system's texture.
        /// </summary>
        protected override void LoadContent()
        {
            effect = content.Load<Effect>("ParticleEffect");
            texture = content.Load<Texture2D>(settings.TextureName);
        }

        /// <summary>
        /// Adds one particle at position. It moves with velocity plus a random spread taken from
        /// the settings. When the system already holds MaxParticles the particle is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (particles.Count >= settings.MaxParticles)
                return;

            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * Math.PI * 2;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            Particle p = new Particle();
            p.Position = position;
            p.Velocity = velocity;
            p.Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            p.StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble());
            p.EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble());
            particles.Add(p);
        }

        /// <summary>
        /// The camera the next Draw uses.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Moves every particle and retires those that have lived for the settings' duration.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = particles[i];
                p.Velocity += settings.Gravity * time;
                p.Position += p.Velocity * time;
                p.Age += time;
                particles[i] = p;
            }
            particles.RemoveAll(p => p.Age >= settings.Duration);
        }

        /// <summary>
        /// Builds one camera-facing quad per live particle and draws them all in one call. The
        /// particle fades out as it ages. The device states are put back afterwards.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (particles.Count == 0)
                return;

            Matrix camera = Matrix.Invert(view);
            Vector3 right = camera.Right;
            Vector3 up = camera.Up;

            int count = particles.Count;
            for (int i = 0; i < count; i++)
            {
                Particle p = particles[i];
                float life = p.Age / settings.Duration;
                float half = MathHelper.Lerp(p.StartSize, p.EndSize, life) * 0.5f;
                Color color = p.Color;
                color.A = (byte)(p.Color.A * (1 - life));
                Vector3 r = right * half;
                Vector3 u = up * half;
                vertices[i * 4] = new VertexPositionColorTexture(p.Position - r + u, color, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(p.Position + r + u, color, new Vector2(1, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(p.Position + r - u, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(p.Position - r - u, color, new Vector2(0, 1));
            }

            GraphicsDevice device = GraphicsDevice;
            BlendState blend = device.BlendState;
            DepthStencilState depth = device.DepthStencilState;
            RasterizerState rasterizer = device.RasterizerState;
            device.BlendState = settings.BlendState;
            // Particles are tested against the scene but do not hide each other.
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["Texture"].SetValue(texture);
            effect.CurrentTechnique = effect.Techniques["Particles"];
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }

            device.BlendState = blend;
            device.DepthStencilState = depth;
            device.RasterizerState = rasterizer;
        }
    }
}
