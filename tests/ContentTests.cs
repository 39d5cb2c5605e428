using System;
using Microsoft.Xna.Framework;
using SkinningSample;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture game;

        public ContentTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void OneShotRangeEndsInNextStateAndLoopsQueuedRange()
        {
            game.Run(() =>
            {
                // tia's shot is frames 186..200; the range queued after it is the rest loop, 32..61.
                Character tia = new Character("tia", 1);
                tia.currentState = PlayerState.Shooting;
                tia.updateState();
                bool playedShot = false;
                for (int i = 0; tia.animationState == PlayerState.Shooting && i < 120; i++)
                {
                    tia.clipPlayer.Update(TimeSpan.FromMilliseconds(16), true, Matrix.Identity);
                    playedShot |= !tia.clipPlayer.isSwitching && tia.clipPlayer.inRange(199, 200);
                }
                Assert.True(playedShot);
                Assert.Equal(PlayerState.Rest, tia.currentState);

                // Past the blend the player stays in 32..61, reaching its end and coming back to its start.
                bool nearEnd = false, wrapped = false;
                for (int i = 0; i < 200; i++)
                {
                    tia.clipPlayer.Update(TimeSpan.FromMilliseconds(16), true, Matrix.Identity);
                    if (tia.clipPlayer.isSwitching)
                        continue;
                    Assert.True(tia.clipPlayer.inRange(32, 61));
                    nearEnd |= tia.clipPlayer.inRange(55, 61);
                    wrapped |= nearEnd && tia.clipPlayer.inRange(32, 38);
                }
                Assert.True(wrapped);
            });
        }
    }
}
