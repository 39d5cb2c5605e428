using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;
using Particle3DSample.Stadium;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Graphics;
using SkinningSample.Network;

namespace SkinningSample
{
    /// <summary>
    /// The match scene that GameplayScreen drives: the stadium, the two characters and the disc.
    /// GameManager holds the rules.
    /// </summary>
    class SkinningSampleGame
    {
        const int FENCE_COPIES = 17;

        static readonly SkinningSampleGame instance = new SkinningSampleGame();
        public static SkinningSampleGame Instance { get { return instance; } }

        // fences[0] stands along stadiumMaxY, fences[1] along stadiumMinY.
        public Fence[] fences;
        ScoreboardPanel scoreboard;

        /// <summary>
        /// Builds the stadium, loads the disc and the landing marker, and sets the in-game
        /// camera.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            GameManager gm = GameManager.Instance;
            Fence.model = content.Load<Model>("fence");
            // Copies about 10 units apart cover the field from goal line to goal line.
            Vector3 offset = new Vector3((gm.stadiumMaxX - gm.stadiumMinX) / (FENCE_COPIES - 1) / 0.33f, 0, 0);
            fences = new Fence[2];
            fences[0] = new Fence(new Vector3(gm.stadiumMinX, 0, gm.stadiumMaxY), offset, 0, FENCE_COPIES, true);
            fences[1] = new Fence(new Vector3(gm.stadiumMinX, 0, gm.stadiumMinY), offset, MathHelper.Pi, FENCE_COPIES, false);
            scoreboard = new ScoreboardPanel(content);
            Disc.Instance.model = content.Load<Model>("disc");
            DiscLandingMarker.Instance.model = content.Load<Model>("landingMarker");

            GraphicsManager.Instance.setCamera(true);
            ParticleManager.instance.active = true;
        }

        public void Update(GameTime gameTime)
        {
            GameManager gm = GameManager.Instance;
            if (gm.isNetworkGame)
            {
                NetworkManager.instance.Update(gameTime);
                // The peer left during that update: nothing more of this frame is sent or played.
                if (!gm.isNetworkGame)
                    return;
            }

            foreach (Character p in gm.players)
                p.update(gameTime);
            Disc.Instance.update(gameTime);
            checkWalls();
            gm.update(gameTime);

            foreach (Fence f in fences)
                f.update(gameTime);
            ParticleManager.instance.Update(gameTime);
            foreach (Character p in gm.players)
            {
                if (p.inputManager != null)
                    p.inputManager.updateVibration(gameTime);
            }
        }

        /// <summary>
        /// A free disc past a wall bounces off it and shakes that side's fence.
        /// </summary>
        void checkWalls()
        {
            GameManager gm = GameManager.Instance;
            Disc disc = Disc.Instance;
            if (disc.attached || disc.beingReceived || disc.trajectory == null)
                return;
            if (disc.position.Z > gm.stadiumMaxY - gm.discRadius)
            {
                disc.hitWall(true, gm.stadiumMaxY - gm.discRadius);
                fences[0].hit(new Vector3(0, 0, 1.5f));
            }
            else if (disc.position.Z < gm.stadiumMinY + gm.discRadius)
            {
                disc.hitWall(false, gm.stadiumMinY + gm.discRadius);
                fences[1].hit(new Vector3(0, 0, -1.5f));
            }
        }

        /// <summary>
        /// Shadow pass, lit pass, the particles' camera and then the signs of the state on show.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            GraphicsManager g = GraphicsManager.Instance;
            g.ingame = true;
            g.Update(gameTime);

            g.startShadowMap();
            drawScene("CreateShadowMap");
            g.finishShadowMap();
            drawScene("DrawWithShadowMap");

            ParticleManager.instance.Draw(gameTime);
            drawSigns();
        }

        void drawScene(string technique)
        {
            GraphicsManager g = GraphicsManager.Instance;
            foreach (Fence f in fences)
                f.draw(technique);
            scoreboard.Draw(technique);
            foreach (Character p in GameManager.Instance.players)
                g.DrawCharacter(p, technique, p.charTransform);
            g.DrawModel(Disc.Instance.model, technique, Disc.Instance.discTransform);
            DiscLandingMarker.Instance.Draw(technique);
        }

        void drawSigns()
        {
            GameManager gm = GameManager.Instance;
            GraphicsManager g = GraphicsManager.Instance;
            switch (gm.drawState)
            {
                case GameState.startingMatch:
                    g.DrawStartingSet(0, gm.set);
                    break;
                case GameState.startingRound:
                    g.DrawStartingSet(gm.roundsWon[0] + gm.roundsWon[1] + 1, gm.set);
                    break;
                case GameState.scoring:
                    g.DrawPointScored(gm.lastScorer, gm.lastPoints, true, false);
                    break;
                case GameState.endingRound:
                    if (gm.roundWinner < 0)
                        g.DrawDrawRoundMatch();
                    else
                        g.DrawPointScored(gm.roundWinner, 0, true, gm.showOldRounds);
                    break;
                case GameState.endingMatch:
                    g.DrawWinner(gm.roundWinner);
                    break;
            }
        }
    }
}
