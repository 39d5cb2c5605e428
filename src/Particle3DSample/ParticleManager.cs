/*
 * Owns the game's 3D particle effects and decides each frame which ones to emit. The constructor
 * builds eight ParticleSystem components, gives them draw orders and adds them to the game's
 * Components, so the framework updates and draws them. LoadContent must run next to publish the
 * static instance and load the font. Update reads GameManager and Disc state each frame to emit
 * disc fire, a disc trail, fire around a burned character and smoke at players. Other code
 * switches these on and off through the public flags and burnCharacter/unBurnCharacter, and Draw
 * only passes the current view and projection matrices to every system.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinningSample;
using SkinningSample.Graphics;
using SkinningSample.GamePlay.Disc;

namespace Particle3DSample
{
    public class ParticleManager
    {
        public float playerBurnIntensity;
        int frameCount = 0;
        #region Data

        public Vector3 burnColor;
        public bool active;
        public bool discBurning;
        public int playerBurning = -1;
        /// <summary>
        /// One flag per player index, 0 and 1; each set flag makes Update emit a smoke particle at
        /// that player on every in-play frame.
        /// </summary>
        public bool[] playerSmoking = new bool[2];
        public bool fireAroundCharacter;
        /// <summary>
        /// When set, Update drops a disc particle every second frame while the disc is in flight,
        /// that is, not bumping, not being received and not attached.
        /// </summary>
        public bool discTrail = false;
        enum ParticleState
        {
            Explosions,
            SmokePlume,
            RingOfFire,
        }

        ParticleState currentState = ParticleState.RingOfFire;

        /// <summary>
        /// Already multiplied by GraphicsManager.SCALE_FACTOR in burnCharacter, so
        /// RandomPointOnCircle adds its offsets in particle space.
        /// </summary>
        Vector3 fireCenter;

        public GraphicsDevice device;
        public ContentManager Content;
        ParticleSystem explosionParticles;
        ParticleSystem explosionSmokeParticles;
        ParticleSystem projectileTrailParticles;
        ParticleSystem smokePlumeParticles;
        ParticleSystem fireParticles;
        ParticleSystem discParticles;
        ParticleSystem blueParticles;
        ParticleSystem greenParticles;
        int fireColor = 0;
        /// <summary>
        /// Shared by disc fire and character fire. burnCharacter sets it, and while the disc burns
        /// it is overwritten every frame from the trajectory type, so both effects then use the
        /// disc's colour.
        /// </summary>
        ParticleSystem selectedFire;
        List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Countdown for UpdateExplosions; it may go negative, and the remainder carries into the
        /// next one-second interval.
        /// </summary>
        TimeSpan timeToNextProjectile = TimeSpan.Zero;
        Random random = new Random();
        SpriteBatch spriteBatch;
        SpriteFont font;
        float cameraRotation;
        float cameraArc = -5;
        float cameraDistance = 200;
        #endregion
        Model grid;
        public static ParticleManager instance;
        public ParticleManager(Microsoft.Xna.Framework.Game g, GraphicsDevice d, ContentManager Content)
        {
            device = d;
            this.Content = Content;
            // The particle systems are actual GameComponents, so they need to be added to the Components collection. This lets the component manager take care of initialization and updating.
            explosionParticles = new ParticleSystem(g, Content, "ExplosionSettings");
            explosionSmokeParticles = new ParticleSystem(g, Content, "ExplosionSmokeSettings");
            projectileTrailParticles = new ParticleSystem(g, Content, "ProjectileTrailSettings");
            smokePlumeParticles = new ParticleSystem(g, Content, "SmokePlumeSettings");
            fireParticles = new ParticleSystem(g, Content, "FireSettings");
            blueParticles = new ParticleSystem(g, Content, "FireBlueSettings");
            greenParticles = new ParticleSystem(g, Content, "FireBlackSettings");
            discParticles = new ParticleSystem(g, Content, "DiscParticleSettings");

            // Set the draw order so the explosions and fire will appear over the top of the smoke.
            smokePlumeParticles.DrawOrder = 200;
            explosionSmokeParticles.DrawOrder = 201;
            projectileTrailParticles.DrawOrder = 300;
            explosionParticles.DrawOrder = 400;
            fireParticles.DrawOrder = 500;
            discParticles.DrawOrder = 600;
            blueParticles.DrawOrder = 700;
            greenParticles.DrawOrder = 800;

            // Game components are updated and drawn in DrawOrder, lowest first, which is why the
            // fire and disc systems (500 to 800) appear over the smoke (200, 201).
            g.Components.Add(explosionParticles);
            g.Components.Add(explosionSmokeParticles);
            g.Components.Add(projectileTrailParticles);
            g.Components.Add(smokePlumeParticles);
            g.Components.Add(fireParticles);
            g.Components.Add(discParticles);
            g.Components.Add(blueParticles);
            g.Components.Add(greenParticles);
        }

        public void LoadContent()
        {
            // instance stays null until this runs, so any code reaching ParticleManager.instance
            // depends on LoadContent having been called.
            instance = this;
            spriteBatch = new SpriteBatch(device);
            font = Content.Load<SpriteFont>("gamefont");
            
        }

        public void Update(GameTime gameTime)
        {
            // Nothing is emitted while inactive, and all flags keep their values.
            if (!active)
            {
                return;
            }

            // Outside play both fire flags are cleared. fireAroundCharacter stays off after play
            // resumes until burnCharacter is called again, while discBurning is recomputed below
            // on every in-play frame.
            if (GameManager.Instance.drawState != GameState.inPlay)
            {
                discBurning = false;
                fireAroundCharacter = false;
                return;
            }

            // Counted only on in-play frames; UpdateDiscTrail uses its parity.
            frameCount++;
            // The disc burns only during a super shot that is in flight, neither being received
            // nor attached.
            discBurning = Disc.Instance.inSuperShot() && !Disc.Instance.beingReceived && !Disc.Instance.attached;

            if (discBurning)
            {

                selectedFire = fireTypeFromSuperShotClass(Disc.Instance.trajectory);
            }
            if (discBurning || fireAroundCharacter)
                UpdateFire();
            if (discTrail && GameManager.Instance.drawState == GameState.inPlay && !Disc.Instance.bumping && !Disc.Instance.beingReceived && !Disc.Instance.attached)
            {
                UpdateDiscTrail();
            }
            if (playerSmoking[0])
                UpdateSmokePlume(0);
            if (playerSmoking[1])
                UpdateSmokePlume(1);

        }

        void UpdateExplosions(GameTime gameTime)
        {
            // Example: with 0.3 s left and a 0.5 s frame, the timer reaches -0.2 s, a projectile
            // is added and the timer becomes 0.8 s.
            timeToNextProjectile -= gameTime.ElapsedGameTime;
            if (timeToNextProjectile <= TimeSpan.Zero)
            {
                projectiles.Add(new Projectile(explosionParticles, explosionSmokeParticles, projectileTrailParticles));
                timeToNextProjectile += TimeSpan.FromSeconds(1);
            }
        }

        void UpdateProjectiles(GameTime gameTime)
        {
            // i advances only when the current projectile survives, because RemoveAt shifts the
            // next projectile into slot i.
            for (int i = 0; i < projectiles.Count; )
            {
                if (!projectiles[i].Update(gameTime))
                {
                    // Remove projectiles at the end of their life.
                    projectiles.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public void AddExplosion(Vector3 pos)
        {
            // The gameplay position is multiplied by SCALE_FACTOR into particle space, and the
            // particle starts with zero velocity.
            explosionParticles.AddParticle(pos * GraphicsManager.SCALE_FACTOR, Vector3.Zero);
        }

        void UpdateSmokePlume(int player)
        {
            Vector3 pos = GameManager.Instance.players[player].position;
            // Vector3.UnitY is added after scaling, so the smoke starts one particle-space unit
            // above the player.
            smokePlumeParticles.AddParticle(pos * GraphicsManager.SCALE_FACTOR + Vector3.UnitY, Vector3.Zero);
        }
        void UpdateDiscTrail()
        {
            float lenY = (GameManager.Instance.stadiumMaxY - GameManager.Instance.stadiumMinY);
            // percentageDown is the disc's Y shifted by stadiumMinY and divided by the stadium
            // height. It lifts the trail on Z by twice its value; for example, 0.5 gives 1 unit.
            float percentageDown = (Disc.Instance.Position2D.Y + GameManager.Instance.stadiumMinY) / lenY;
            // Only even frameCount values emit, which halves the trail density.
            if (frameCount % 2 != 0)
            {
                return;
            }
                discParticles.AddParticle(Disc.Instance.position * GraphicsManager.SCALE_FACTOR + new Vector3(0, 0f, 2.0f * percentageDown), Vector3.Zero);

        }

        void UpdateFire()
        {
            // Each active source emits 10 particles per frame, so a burning disc and a burning
            // character together add 20 to selectedFire.
            int fireParticlesPerFrame = 10;
            if (discBurning)
            {
                for (int i = 0; i < fireParticlesPerFrame; i++)
                {
                    selectedFire.AddParticle(Disc.Instance.position * GraphicsManager.SCALE_FACTOR, Vector3.Zero);
                }
            }
            if (fireAroundCharacter)
            {
                for (int i = 0; i < fireParticlesPerFrame; i++)
                {
                    selectedFire.AddParticle(RandomPointOnCircle(), Vector3.Zero);
                }
            }

        }
        Vector3 RandomPointOnCircle()
        {
            // r is a uniform angle in [0, 2π). For example, r = 0 gives (15, 5, 0) plus
            // fireCenter, so the points form a radius-15 ring raised 5 units.
            double r = random.NextDouble() * Math.PI * 2;
            float x = (float)Math.Cos(r);
            float z = (float)Math.Sin(r);
            Vector3 pos = new Vector3(x * 15, 5, z *15);
            pos += fireCenter;
            return pos;
        }




        public void burnCharacter(Vector3 position, int firetype)
        {
            fireColor = firetype;
            // 0 selects the normal fire, 1 selects the blue system, and every other value selects
            // the system loaded from FireBlackSettings.
            switch (fireColor)
            {
                case (0):
                    selectedFire = fireParticles;
                    break;
                case (1):
                    selectedFire = blueParticles;
                    break;
                default:
                    selectedFire = greenParticles;
                    break;

            }
            fireAroundCharacter = true;
            fireCenter = position * GraphicsManager.SCALE_FACTOR;
        }
        public void unBurnCharacter()
        {
            fireAroundCharacter = false;
        }

        public void Draw(GameTime gameTime)
        {
            // The systems draw themselves as game components; this only hands each of the eight
            // the current camera matrices from GraphicsManager.
            Matrix view = GraphicsManager.Instance.view;
            Matrix projection = GraphicsManager.Instance.projection;
            explosionParticles.SetCamera(view, projection);
            explosionSmokeParticles.SetCamera(view, projection);
            projectileTrailParticles.SetCamera(view, projection);
            smokePlumeParticles.SetCamera(view, projection);
            fireParticles.SetCamera(view, projection);
            discParticles.SetCamera(view, projection);
            blueParticles.SetCamera(view, projection);
            greenParticles.SetCamera(view, projection);
        }
        ParticleSystem fireTypeFromSuperShotClass(DiscTrajectory t)
        {
            // SpiralTrajectory is tested first. Any trajectory that is neither it nor
            // SpanishSuperShotTrajectory burns with the normal fire.
            if (t is SpiralTrajectory)
            {
                return greenParticles;
            }else if (t is SpanishSuperShotTrajectory)
            {
                return blueParticles;
            }
            return fireParticles;
        }
    }
}
