using System;
using Microsoft.Xna.Framework;

namespace Particle3DSample
{
    /// <summary>
    /// A shell fired upwards from the origin in a random direction. It falls under gravity,
    /// leaves a trail while it flies, and bursts into fire and smoke when its time is up.
    /// </summary>
    class Projectile
    {
        const float Lifespan = 1.5f;
        const float Gravity = 15;
        const float TrailParticlesPerSecond = 200;
        const int ExplosionParticles = 30;
        const int SmokeParticles = 50;
        static Random random = new Random();

        ParticleSystem explosionParticles;
        ParticleSystem explosionSmokeParticles;
        ParticleSystem trailParticles;
        Vector3 position = Vector3.Zero;
        Vector3 velocity;
        float age;
        float trailDue;

        public Projectile(ParticleSystem explosionParticles, ParticleSystem explosionSmokeParticles, ParticleSystem projectileTrailParticles)
        {
            this.explosionParticles = explosionParticles;
            this.explosionSmokeParticles = explosionSmokeParticles;
            trailParticles = projectileTrailParticles;

            double angle = random.NextDouble() * Math.PI * 2;
            float sideways = 20 + 10 * (float)random.NextDouble();
            velocity = new Vector3(sideways * (float)Math.Cos(angle), 40 + 20 * (float)random.NextDouble(), sideways * (float)Math.Sin(angle));
        }

        /// <summary>
        /// Moves the shell and emits its trail; returns false once it has exploded.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            velocity.Y -= Gravity * time;
            position += velocity * time;
            age += time;

            trailDue += TrailParticlesPerSecond * time;
            for (; trailDue >= 1; trailDue--)
            {
                trailParticles.AddParticle(position, Vector3.Zero);
            }

            if (age < Lifespan)
                return true;

            for (int i = 0; i < ExplosionParticles; i++)
            {
                explosionParticles.AddParticle(position, velocity);
            }
            for (int i = 0; i < SmokeParticles; i++)
            {
                explosionSmokeParticles.AddParticle(position, velocity);
            }
            return false;
        }
    }
}
