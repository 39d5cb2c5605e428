/*
 * Draws a scoreboard as one backing model followed by a left-to-right row of small models for
 * round marks, two-digit scores and a two-digit timer. The constructor loads ten score-digit
 * models, ten time-digit models, the backing, a round mark and a blank cell. Draw must run before
 * the private helpers, because it sets the technique, the graphics manager and ScorePosition that
 * they read. Each helper draws at ScorePosition and then moves it 5.6 units along X, so the order
 * of calls in Draw fixes the layout.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SkinningSample;
using SkinningSample.Graphics;

namespace Particle3DSample.Stadium
{
    class ScoreboardPanel
    {

        Model marcador;
        Model[] scoreNumbers;
        Model[] timeNumbers;
        Model blank;
        Model roundMark;
        Vector3 ScorePosition;
        string technique;

        GraphicsManager g;

        public ScoreboardPanel(ContentManager Content)
        {
            scoreNumbers = new Model[10];
            timeNumbers = new Model[10];
            for (int i = 0; i < 10; i++)
            {
                scoreNumbers[i] = Content.Load<Model>(i + "");
                timeNumbers[i] = Content.Load<Model>("v" + i);
            }
            marcador = Content.Load<Model>("marcador");
            roundMark = Content.Load<Model>("roundMark");
            blank = Content.Load<Model>("fondo_marcador");

        }

        /// <summary>
        /// Lays out 12 cells from X = -31.1: two player-0 marks, the player-0 score, a blank, the
        /// timer, a blank, the player-1 score and two player-1 marks. ScorePosition is reset on
        /// each call, so the row starts in the same place every frame.
        /// </summary>
        public void Draw(string technique)
        {
            this.technique = technique;
            g = GraphicsManager.Instance;

            Matrix world = Matrix.Identity;
            // Scales, rotates -90 degrees about X, then translates, so the backing lies at a fixed
            // spot in the world.
            world *= Matrix.CreateScale(0.78f, 0.5f, 0.5f) * Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateTranslation(-2.5f, 40f, -65f);
            g.DrawModel(marcador, technique, world);

            /* the numbers have to lay on top of the marcador
             position them just before the start rendering*/
            ScorePosition = new Vector3(-31.1f, 46f, -52.5f);

            GameManager gameManager = GameManager.Instance;

            DrawRoundMark(gameManager.roundsWon[0] > 0);
            DrawRoundMark(gameManager.roundsWon[0] > 1);
            // A score of 37 is drawn as 3 then 7; a score of 100 or more gives a tens value of 10
            // or above, which DrawDigit leaves empty.
            DrawDigit(gameManager.scores[0]/10);
            DrawDigit(gameManager.scores[0]%10);
            DrawBlank();
            // The time is divided by 1000 and truncated: 87400 gives 87, drawn as 8 then 7, and
            // the %100 keeps only two digits, so 125 shows as 25.
            int time = (int)(gameManager.roundTime / 1000.0f);
            DrawDigit((time % 100) / 10, true);
            DrawDigit((time % 10), true);
            DrawBlank();
            DrawDigit(gameManager.scores[1]/10);
            DrawDigit(gameManager.scores[1]%10);
            // The player-1 marks are checked in reverse, so each side's first won round sits at
            // the outer edge of the row.
            DrawRoundMark(gameManager.roundsWon[1] > 1);
            DrawRoundMark(gameManager.roundsWon[1] > 0);
        }

        private void DrawDigit(int digit, bool isTime=false)
        {

            // A value of 10 or more draws nothing but still moves the position one cell, so the
            // cells after it stay aligned.
            if( digit < 10)
            {

                Matrix world = Matrix.Identity;
                world *= Matrix.CreateScale(8f, 10f, 10f) * Matrix.CreateRotationX(1.05f * (float)Math.PI / 3) * Matrix.CreateTranslation(ScorePosition);
                if (isTime)
                {
                    g.DrawModel(timeNumbers[digit], technique, world);
                }
                else
                {
                    g.DrawModel(scoreNumbers[digit], technique, world);
                }
                ScorePosition.X += 5.6f;
            }else {
                System.Console.WriteLine(digit);
                ScorePosition.X += 5.6f;
            }
        }

        /// <summary>
        /// An inactive mark draws a blank, so the cell is filled and the position still advances.
        /// </summary>
        private void DrawRoundMark(bool active)
        {
            if (!active)
            {
                DrawBlank();
            }
            else
            {
                Matrix world = Matrix.Identity;
                world *= Matrix.CreateScale(8f, 10f, 10f) * Matrix.CreateRotationX(1.05f * (float)Math.PI / 3) * Matrix.CreateTranslation(ScorePosition);
                g.DrawModel(roundMark, technique, world);
                ScorePosition.X += 5.6f;
            }
        }

        private void DrawBlank()
        {
            Matrix world = Matrix.Identity;
            world *= Matrix.CreateScale(8f, 10f, 10f) * Matrix.CreateRotationX(1.05f * (float)Math.PI / 3) * Matrix.CreateTranslation(ScorePosition);
            g.DrawModel(blank, technique, world);

            ScorePosition.X += 5.6f;
        }
    }
}
