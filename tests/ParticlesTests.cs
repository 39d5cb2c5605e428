/*
 * Checks the particle systems by counting what they draw. System picks a ParticleSystem component
 * out of the game by its draw order, and Drawn measures the primitives that one Draw call adds to
 * the device metrics. The first test times a wall-hit explosion against its settings' duration.
 * The theory launches each character's super shot and checks that only one fire system gains
 * particles.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Particle3DSample;
using SkinningSample;
using SkinningSample.GamePlay.Disc;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Particles: what the match spawns is drawn for its settings' duration, and a
    /// super shot burns in its kind's colour.
    /// </summary>
    [Collection("Game")]
    public class ParticlesTests
    {
        readonly GameFixture game;

        public ParticlesTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The system ParticleManager gave this draw order.
        /// </summary>
        ParticleSystem System(int drawOrder)
        {
            // Single throws unless exactly one component has this draw order, so each order used
            // here must name one system.
            return game.Game.Components.OfType<ParticleSystem>().Single(s => s.DrawOrder == drawOrder);
        }

        /// <summary>
        /// How many particles the system draws now (two triangles each).
        /// </summary>
        static long Drawn(ParticleSystem system)
        {
            // The count is a difference taken around one Draw, so primitives from earlier draws do
            // not count; 20 new primitives give 10 particles.
            long before = system.GraphicsDevice.Metrics.PrimitiveCount;
            system.Draw(new GameTime());
            return (system.GraphicsDevice.Metrics.PrimitiveCount - before) / 2;
        }

        [Fact]
        public void WallHitExplosionIsDrawnUntilItsDurationEnds()
        {
            game.Run(() =>
            {
                game.Reset();
                ParticleSystem explosions = System(400);
                // Up to 200 frames let particles left by earlier tests expire, so the explosion
                // counted next is the only one.
                game.FramesUntil(() => Drawn(explosions) == 0, 200);

                Disc.Instance.reset();
                // A hit on the wall at stadiumMaxY spawns exactly one explosion particle.
                Disc.Instance.hitWall(true, GameManager.Instance.stadiumMaxY);
                Assert.Equal(1, Drawn(explosions));
                // ExplosionSettings: 1.5 s
                game.Frames(85);
                // 85 frames keep the particle and 10 more end it, so the duration falls between
                // the two counts; at 60 frames a second that is about 1.42 s and 1.58 s.
                Assert.Equal(1, Drawn(explosions));
                game.Frames(10);
                Assert.Equal(0, Drawn(explosions));
            });
        }

        [Theory]
        [InlineData("ogro", 500)]
        [InlineData("tio", 700)]
        [InlineData("tia", 800)]
        public void SuperShotInFlightBurnsInItsKindsColour(string name, int fireDrawOrder)
        {
            game.Run(() =>
            {
                Character shooter = new Character(name, 0);
                // The shooter takes slot 0 and an ogro fills slot 1, with play drawn and burning
                // cleared, so any fire comes from the launched super shot.
                GameManager.Instance.players = new[] { shooter, new Character("ogro", 1) };
                GameManager.Instance.drawState = GameState.inPlay;
                ParticleManager.instance.active = true;
                ParticleManager.instance.unBurnCharacter();
                Disc.Instance.reset();
                Disc.Instance.launch(shooter.buildPlayerSupershot(), false);

                ParticleSystem[] fires = { System(500), System(700), System(800) };
                // Counts taken before the update are subtracted, so fire still drawn from an
                // earlier row does not change the result.
                long[] before = fires.Select(Drawn).ToArray();
                // One Update adds 10 particles to the shooter kind's system only: ogro 500, tio
                // 700, tia 800.
                ParticleManager.instance.Update(new GameTime());
                for (int i = 0; i < fires.Length; i++)
                    Assert.Equal(fires[i].DrawOrder == fireDrawOrder ? 10 : 0, Drawn(fires[i]) - before[i]);
            });
        }
    }
}
