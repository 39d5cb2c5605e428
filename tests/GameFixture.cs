using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Particle3DSample.Network;
using SkinningSample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One game for the whole run, created as Main creates it and driven on one thread,
    /// since the graphics device belongs to the thread that made it.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        TimeSpan total;
        internal GameStateManagementGame Game;
        /// <summary>
        /// The screens on show after the first frame, as Main starts the game.
        /// </summary>
        internal GameScreen[] StartScreens;
        internal bool StartMusicPlaying;

        internal ScreenManager Screens { get { return ScreenManager.instance; } }

        public GameFixture()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            Run(() =>
            {
                Game = new GameStateManagementGame();
                Game.RunOneFrame();
                StartScreens = Screens.GetScreens();
                SoundEffectInstance music = AudioManager.getInstance().menuMusic;
                StartMusicPlaying = music != null && music.State == SoundState.Playing;
            });
        }

        /// <summary>
        /// Runs the action on the game's thread and rethrows what it throws.
        /// </summary>
        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs frames of 1/60 s as the game's loop does: every component updates, then
        /// every component draws in its draw order, then the network line.
        /// </summary>
        internal void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                total += Step;
                GameTime gameTime = new GameTime(total, Step);
                foreach (IUpdateable component in Game.Components.OfType<IUpdateable>().ToList())
                    component.Update(gameTime);
                Game.GraphicsDevice.Clear(Color.Black);
                foreach (IDrawable component in Game.Components.OfType<IDrawable>().OrderBy(c => c.DrawOrder).ToList())
                    component.Draw(gameTime);
                NetworkGameStarter.instance.Draw(gameTime);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given number of frames.
        /// </summary>
        internal void FramesUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            Assert.True(condition(), "condition not reached after " + maxFrames + " frames");
        }

        /// <summary>
        /// Leaves the game on the main menu over the background screen, as at the start.
        /// </summary>
        internal void Reset()
        {
            foreach (GameScreen screen in Screens.GetScreens())
                Screens.RemoveScreen(screen);
            Screens.AddScreen(new BackgroundScreen(), null);
            Screens.AddScreen(new MainMenuScreen(), null);
            Frames(60);
        }

        /// <summary>
        /// The top screen of the given type, or null.
        /// </summary>
        internal T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public void Dispose()
        {
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
