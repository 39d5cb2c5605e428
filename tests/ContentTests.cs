/*
 * Tests skeletal clip playback in ClipPlayer and the two passes of the shadow blur. Some tests
 * play a real character's ranges on the game thread. Others run without it on a synthetic two-bone
 * clip from TwoBonePlayer, whose bone 0 has its key time as its X translation, so the playhead can
 * be read from the M41 of its skin transform. Step advances a player by a given number of
 * milliseconds. The blur test reads the GaussianBlur effect back from the content manager and
 * checks which texture its final pass sampled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using SkinningSample;
using SkinningSample.Graphics;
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
                // Setting currentState and then calling updateState starts the shot range.
                tia.currentState = PlayerState.Shooting;
                tia.updateState();
                bool playedShot = false;
                // The loop stops when the shot hands over to another animation state, or after 120
                // frames of 16 ms.
                for (int i = 0; tia.animationState == PlayerState.Shooting && i < 120; i++)
                {
                    tia.clipPlayer.Update(TimeSpan.FromMilliseconds(16), true, Matrix.Identity);
                    // Counts only frames outside a blend that reach 199..200, the last frames of
                    // the shot range.
                    playedShot |= !tia.clipPlayer.isSwitching && tia.clipPlayer.inRange(199, 200);
                }
                Assert.True(playedShot);
                Assert.Equal(PlayerState.Rest, tia.currentState);

                // Past the blend the player stays in 32..61, reaching its end and coming back to its start.
                bool nearEnd = false, wrapped = false;
                for (int i = 0; i < 200; i++)
                {
                    tia.clipPlayer.Update(TimeSpan.FromMilliseconds(16), true, Matrix.Identity);
                    // During a blend the frame lies between two ranges, so those frames are
                    // skipped.
                    if (tia.clipPlayer.isSwitching)
                        continue;
                    Assert.True(tia.clipPlayer.inRange(32, 61));
                    nearEnd |= tia.clipPlayer.inRange(55, 61);
                    // A wrap counts only after the end was reached, so the first frames of the
                    // range at the start of the loop do not pass.
                    wrapped |= nearEnd && tia.clipPlayer.inRange(32, 38);
                }
                Assert.True(wrapped);
            });
        }

        /// <summary>
        /// A clip player over two bones at 1000 fps, so a frame is a millisecond. Bone 0 is keyed
        /// every 10 ms with its time as its X translation; bone 1, its child, only at 0 (scale 2)
        /// and at 1000 ms (scale 3).
        /// </summary>
        static ClipPlayer TwoBonePlayer(Character animated)
        {
            // Bone 0 gets 301 keys (0, 10, … 3000 ms). Bone 1 gets only two, so most updates bring
            // it no new key.
            List<Keyframe> keys = new List<Keyframe>();
            for (int t = 0; t <= 3000; t += 10)
            {
                keys.Add(new Keyframe(0, TimeSpan.FromMilliseconds(t), Matrix.CreateTranslation(t, 0, 0)));
                if (t == 0 || t == 1000)
                    keys.Add(new Keyframe(1, TimeSpan.FromMilliseconds(t), Matrix.CreateScale(t == 0 ? 2 : 3)));
            }
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            clips["Take 001"] = new AnimationClip(keys);
            List<Matrix> identity = new List<Matrix> { Matrix.Identity, Matrix.Identity };
            // Both bind and inverse bind poses are identity, and the parent list makes bone 0 the
            // root and bone 1 its child. Bone 1's skin M11 is therefore its own scale, while bone
            // 0's M41 is the key time.
            SkinningData data = new SkinningData(clips, identity, identity, new List<int> { -1, 0 }, new Dictionary<string, int>());
            // At 1000 frames per second, range bounds in frames are also milliseconds.
            ClipPlayer player = new ClipPlayer(animated, data, 1000);
            // The player starts looping 0..500 ms.
            player.play(clips["Take 001"], 0, 500, true);
            return player;
        }

        static void Step(ClipPlayer player, int milliseconds)
        {
            player.Update(TimeSpan.FromMilliseconds(milliseconds), true, Matrix.Identity);
        }

        [Fact]
        public void BonesWithoutNewKeyframesKeepTheirPoseInBothBuffersAndAfterABlend()
        {
            ClipPlayer player = TwoBonePlayer(null);
            // Two steps take the clip to 20 ms, and bone 1 passes no key after the one at 0 in
            // either step. Its scale must still read 2.
            Step(player, 10);
            Step(player, 10);
            Assert.Equal(2, player.GetSkinTransforms()[1].M11);

            // The new range starts on bone 1's 1000 ms key, so once the blend ends its scale is 3.
            player.switchToLoop(1000, 1500);
            while (player.isSwitching)
                Step(player, 16);
            Assert.Equal(3, player.GetSkinTransforms()[1].M11);
        }

        [Fact]
        public void CriticalSwitchDuringABlendFadesOutOfTheFrozenPose()
        {
            ClipPlayer player = TwoBonePlayer(null);
            // After 80 ms into 0..500, the switch to 1000..1500 is caught 48 ms into its blend.
            for (int i = 0; i < 5; i++)
                Step(player, 16);
            player.switchToLoop(1000, 1500);
            for (int i = 0; i < 3; i++)
                Step(player, 16);
            float frozen = player.GetSkinTransforms()[0].M41;

            // A critical switch to 2000..2500 is made during that blend, with 0..500 queued to
            // play after it.
            player.switchToNotLoopCritical(2000, 2500, 0, 500);
            Step(player, 16);
            // 16 ms of the 0.005-per-ms blend towards the new range, whose key at 2016 ms is 2010
            float expected = frozen * 0.92f + 2010 * 0.08f;
            Assert.InRange(player.GetSkinTransforms()[0].M41, expected - 0.5f, expected + 0.5f);
        }

        [Fact]
        public void EachOfManyStartTimesPlaysFromItsKeyframe()
        {
            ClipPlayer player = TwoBonePlayer(null);
            // Eleven overlapping switches are made, and only the last start, 1100 ms, should
            // decide where play continues.
            for (int start = 100; start <= 1100; start += 100)
                player.switchToLoop(start, 3000);
            while (player.isSwitching)
                Step(player, 16);
            // 13 steps of 16 ms from 1100 ms
            Assert.Equal(1300, player.GetSkinTransforms()[0].M41);
        }

        [Fact]
        public void TheLoopQueuedAfterAFastOneShotPlaysAtTheDefaultSpeed()
        {
            game.Run(() =>
            {
                // A real character is attached to this player, so the test runs on the game
                // thread.
                ClipPlayer player = TwoBonePlayer(new Character("tia", 1));
                // The one-shot 1000..1100 is given 3 as its last argument and has 2000..3000
                // queued after it.
                player.switchToNotLoopCritical(1000, 1100, 2000, 3000, 3);
                // The loop waits until no blend is running and the one-shot is no longer
                // unstoppable, so the queued loop is the one playing.
                while (player.isSwitching || player.unStopable)
                    Step(player, 16);
                float before = player.GetSkinTransforms()[0].M41;
                Step(player, 100);
                // A 100 ms step should move bone 0 by about 100, within one 10 ms key either way.
                // Three times that speed would give about 300.
                Assert.InRange(player.GetSkinTransforms()[0].M41 - before, 90, 110);
            });
        }

        [Fact]
        public void ShadowBlurVerticalPassReadsTheHorizontalPassResult()
        {
            game.Run(() =>
            {
                GraphicsManager g = GraphicsManager.Instance;
                BlurComponent blur = new BlurComponent(g.Content, g.device);
                blur.LoadContent();
                // The input is a render target of the component's own size.
                blur.InputTexture = new RenderTarget2D(g.device, blur.Dims, blur.Dims);
                blur.Draw();
                // ContentManager returns the same cached Effect for the same asset name, so this
                // is the effect Draw used. SceneTex holds what its last pass sampled.
                Texture2D read = g.Content.Load<Effect>("GaussianBlur").Parameters["SceneTex"].GetValueTexture2D();
                Assert.NotSame(blur.InputTexture, read);
                Assert.NotSame(blur.OutputRT, read);
                // The last pass must have read a third render target, neither the input nor the
                // output.
                Assert.IsType<RenderTarget2D>(read);
            });
        }
    }
}
