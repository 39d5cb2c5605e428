/*
 * Plays a skinned animation over a frame range of a clip and can cross-fade into a second range.
 * Frame numbers are turned into times through fps. Update moves the current playhead, scaled by
 * speed, and samples keyframes into bone poses. During a switch it also moves a second playhead
 * and blends linearly toward it until the blend factor reaches 1, when the second range becomes
 * the current one. The poses are then composed through the skeleton into world and skin matrices
 * for GetSkinTransforms. play must come first, since it sets the keyframe list that every sampling
 * and lookup reads.
 */
using System;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace SkinningSample {

    class ClipPlayer {

        Matrix[] boneTransforms;
        Matrix[] skinTransforms;
        Matrix[] worldTransforms;
        /// <summary>
        /// Holds the pose frozen when a critical switch interrupts a running blend; it is the from
        /// pose until that next blend ends.
        /// </summary>
        Matrix[] breakpointBoneTransforms;

        bool criticalTransition;
        AnimationClip currentClip;
        IList<Keyframe> keyframeList;


        public SkinningData skinData;

        public float fps;
        bool isLooping = true;

        int startKeyFrame;
        int startKeyFrameSwitch;
        int startKeyFrameNext;

        TimeSpan startTime;
        TimeSpan endTime;
        TimeSpan currentTime;
        /// <summary>
        /// Kept in frames, not time; switchToLoop converts them when the one-shot ends.
        /// </summary>
        float startTimeNext;
        float endTimeNext;

        TimeSpan startTimeSwitch;
        TimeSpan endTimeSwitch;
        TimeSpan currentTimeSwitch;

        bool isLoopingSwitch;

        /// <summary>
        /// Blend progress per millisecond: 1 / 0.005 gives a full cross-fade in 200 ms.
        /// </summary>
        float blend_speed = 0.005f;
        public bool isSwitching = false;
        public bool unStopable = false;
        float blend_factor;
        Character animated;

        public int doNotBlend = -1;

        float defaultSpeed = 1f;
        float speedCurrent = 1.0f;
        float speedSwitch = 1.0f;
        float speedNext = 1f;

        /// <summary>
        /// Two sample buffers used in turn, so the two poses of a blend are separate arrays. Each
        /// buffer keeps its bone values between calls.
        /// </summary>
        Matrix[] transformsft0;
        Matrix[] transformsft1;

        bool ftInterchange;

        public ClipPlayer(Character c, SkinningData skd, float frames_per_second) {
            animated = c;
            skinData = skd;
            boneTransforms = new Matrix[skd.BindPose.Count];
            skinTransforms = new Matrix[skd.BindPose.Count];
            worldTransforms = new Matrix[skd.BindPose.Count];
            fps = frames_per_second;

            transformsft0 = new Matrix[skinData.BindPose.Count];
            transformsft1 = new Matrix[skinData.BindPose.Count];

            startRangeTimeSpans = new TimeSpan[10];
            startRangeKeyFrames = new int[10];

        }

        TimeSpan[] startRangeTimeSpans;
        int[] startRangeKeyFrames;
        int totalRanges;
        /// <summary>
        /// Caches which keyframe index a given start time maps to. The arrays start with room for
        /// 10 distinct start times and double when they are full.
        /// </summary>
        private int startRangeTimeSpanSearch(TimeSpan ts)
        {
            int keyFrame = -1;
            // Linear scan of the filled slots; returns the slot index, or -1 if this time was
            // never cached.
            for (int i = 0; i < totalRanges && keyFrame == -1; i++)
            {
                if (startRangeTimeSpans[i] == ts)
                {
                    keyFrame = i;
                }
            }
            return keyFrame;
        }
        /// <summary>
        /// Returns the index of the first keyframe whose time is at or after ts, or the last index
        /// if none is. With times 0, 0.1 and 0.2 and ts = 0.15, key ends at 3 and is reduced to 2.
        /// The result is cached under ts; entries are matched by time alone and are never cleared.
        /// </summary>
        private int getKeyFrameNumber(TimeSpan ts)
        {
            int keyFrame = startRangeTimeSpanSearch(ts);
            if (keyFrame == -1)
            {
                int key = 0;
                Keyframe kf = keyframeList[0];
                while (key < keyframeList.Count && kf.Time < ts)
                {
                    kf = keyframeList[key++];
                }
                if (key > 1)
                {
                    key--;
                }
                // Doubles both arrays together when full, so they keep the same length.
                if (totalRanges == startRangeTimeSpans.Length)
                {
                    Array.Resize(ref startRangeTimeSpans, totalRanges * 2);
                    Array.Resize(ref startRangeKeyFrames, totalRanges * 2);
                }
                startRangeTimeSpans[totalRanges] = ts;
                startRangeKeyFrames[totalRanges++] = key;
                return key;
            }
            else
            {
                return startRangeKeyFrames[keyFrame];
            }
        }
        /// <summary>
        /// Frames become time as frame / fps seconds: frame 30 at 30 fps is 1000 ms.
        /// </summary>
        public void play(AnimationClip clip, float startFrame, float endFrame, bool loop) {

            currentClip = clip;
            startTime = TimeSpan.FromMilliseconds(startFrame / fps * 1000);
            endTime = TimeSpan.FromMilliseconds(endFrame / fps * 1000);
            currentTime = startTime;
            isLooping = loop;
            keyframeList = currentClip.Keyframes;
            startKeyFrame = getKeyFrameNumber(startTime);
        }

        /// <summary>
        /// Both ends are inclusive, and only the current playhead is compared, not the switch
        /// playhead.
        /// </summary>
        public bool inRange(float start, float end)
        {
            TimeSpan startTimeComp = TimeSpan.FromMilliseconds(start / fps * 1000);
            TimeSpan endTimeComp = TimeSpan.FromMilliseconds(end / fps * 1000);
            if (currentTime >= startTimeComp && currentTime <= endTimeComp)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the second playhead at blend factor 0; the current range keeps playing under it
        /// until Update finishes the blend.
        /// </summary>
        public void switchToLoop(float start, float end)
        {
            blend_factor = 0.0f;
            startTimeSwitch = TimeSpan.FromMilliseconds(start / fps * 1000);
            endTimeSwitch = TimeSpan.FromMilliseconds(end / fps * 1000);
            startKeyFrameSwitch = getKeyFrameNumber(startTimeSwitch);
            currentTimeSwitch = startTimeSwitch;
            // A loop plays at the default speed, whatever speed the switch before it had.
            speedSwitch = defaultSpeed;
            isLoopingSwitch = true;
            isSwitching = true;
        }
        /// <summary>
        /// Sets unStopable, which Update clears only when this one-shot reaches its end and the
        /// stored next range starts as a loop. speedSwitch is left as it was.
        /// </summary>
        public void switchToNotLoop(float start, float end, float startNext, float endNext)
        {
            blend_factor = 0.0f;
            startTimeSwitch = TimeSpan.FromMilliseconds(start / fps * 1000);
            endTimeSwitch = TimeSpan.FromMilliseconds(end / fps * 1000);
            startKeyFrameSwitch = getKeyFrameNumber(startTimeSwitch);
            currentTimeSwitch = startTimeSwitch;

            startTimeNext = startNext;
            endTimeNext = endNext;

            isLoopingSwitch = false;

            isSwitching = true;
            unStopable = true;
        }

        public void switchToNotLoopCritical(float start, float end, float startNext, float endNext)
        {
            switchToNotLoopCritical(start, end, startNext, endNext, defaultSpeed);
        }
        /// <summary>
        /// If a blend is running, the range fields of the switch target replace the current ones,
        /// and the pose at this moment (both playheads blended at the present factor) is frozen.
        /// The new blend then starts from that frozen pose instead of jumping.
        /// </summary>
        public void switchToNotLoopCritical(float start, float end, float startNext, float endNext, float newSpeed)
        {
            if (isSwitching)
            {
                startTime = startTimeSwitch;
                endTime = endTimeSwitch;
                startKeyFrame = startKeyFrameSwitch;
                breakpointBoneTransforms = BlendTransforms(GetTransformsFromTime(currentTime, startKeyFrame), GetTransformsFromTime(currentTimeSwitch, startKeyFrameSwitch));
                criticalTransition = true;
            }
            speedSwitch = newSpeed;
            switchToNotLoop(start, end, startNext, endNext);
        }


        /// <summary>
        /// For each buffer, the keyframe index where its last scan stopped.
        /// </summary>
        private int lastKeyNum0;
        private int lastkeyNum1;
        /// <summary>
        /// Applies, in order, every keyframe with time &lt;= ts to the chosen buffer's bone slots.
        /// The scan resumes from that buffer's last index unless ts has gone back before it; then
        /// it restarts at keyframeZero, or at 0 if ts is earlier still. Bones with no keyframe in
        /// the scanned span keep their earlier values. The buffer itself is returned, and the next
        /// call but one writes over it.
        /// </summary>
        public Matrix[] GetTransformsFromTime(TimeSpan ts, int keyframeZero)
        {

            int lastKeyNum;
            Matrix[] array;
            if (ftInterchange)
            {
                lastKeyNum = lastKeyNum0;
                array = transformsft0;
            }
            else
            {
                lastKeyNum = lastkeyNum1;
                array = transformsft1;
            }
            ftInterchange = !ftInterchange;

            int key;
            // An index equal to Count means the last scan ran off the end, so the scan restarts.
            if (lastKeyNum >= keyframeList.Count || ts < keyframeList[lastKeyNum].Time)
            {
                if (ts < keyframeList[keyframeZero].Time)
                {
                    key = 0;
                }
                else
                {
                    key = keyframeZero;
                }
            }
            else
            {
                key = lastKeyNum;
            }
            for (; key < keyframeList.Count; key++)
            {
                Keyframe kf = keyframeList[key];
                if (kf.Time > ts)
                {
                    break;
                }
                array[kf.Bone] = kf.Transform;
            }
            
            if (ts < keyframeList[keyframeZero].Time)
            {
                substitute(keyframeZero, key - 1);
            }

            // ftInterchange was flipped above, so false means this call read buffer 0.
            if (!ftInterchange)
            {
                lastKeyNum0 = key;
            }
            else
            {
                lastkeyNum1 = key;
            }
            return array;

        }

        private void substitute(int wrong, int right)
        {
        }
        /// <summary>
        /// Takes a time in frames and converts it with fps.
        /// </summary>
        public Matrix[] GetTransformsFromTime(float time, int keyframeZero)
        {
            return GetTransformsFromTime(TimeSpan.FromMilliseconds(time / fps * 1000), keyframeZero);
        }

        /// <summary>
        /// Blends matrix by matrix over the length of fromTransforms; at blend_factor 0.25 each
        /// result is 75% from and 25% to.
        /// </summary>
        public Matrix[] BlendTransforms(Matrix[] fromTransforms, Matrix[] toTransforms)
        {
            // The blend goes to a new array, so neither pose passed in is changed: both may be
            // the read buffers, whose bones carry over to later reads.
            Matrix[] blended = new Matrix[fromTransforms.Length];
            for (int i = 0; i < fromTransforms.Length; i++)
            {
                // A blend_factor of 0 gives the from pose and 1 gives the to pose.
                blended[i] = fromTransforms[i] * (1.0f - blend_factor) + toTransforms[i] * (blend_factor);
            }

            return blended;
        }

        /// <summary>
        /// When relative, the time passed in is a step: 16 ms at speed 1.5 moves the playhead 24
        /// ms. Otherwise it is an absolute time.
        /// </summary>
        public void Update(TimeSpan time, bool relative, Matrix root) {
            if (relative)
            {
                currentTime += TimeSpan.FromMilliseconds(time.TotalMilliseconds * speedCurrent);
            }
            else
            {
                currentTime = time;
            }


            // Sampling happens before the range-end check, so a wrap to startTime shows from the
            // next Update on.
            boneTransforms = GetTransformsFromTime(currentTime, startKeyFrame);

            // At the end, a looping range wraps. A one-shot holds on its last pose, and if no
            // switch is running it fades into the stored next range as a loop, restores the
            // default speed and tells the character to move to its next state.
            if (currentTime >= endTime)
            {
                if (isLooping)
                {
                    currentTime = startTime;
                }
                else
                {
                    currentTime = endTime;
                    if (!isSwitching)
                    {
                        unStopable = false;

                        switchToLoop(startTimeNext, endTimeNext);
                        speedCurrent = defaultSpeed;
                        animated.nextState();
                    }
                }
            }

            if (isSwitching)
            {
                currentTimeSwitch += TimeSpan.FromMilliseconds(time.TotalMilliseconds * speedSwitch);

                if (currentTimeSwitch >= endTimeSwitch)
                {
                    if (isLoopingSwitch)
                    {
                        currentTimeSwitch = startTimeSwitch;
                    }
                    else
                    {
                        currentTimeSwitch = endTimeSwitch;
                    }
                }

                // At 16 ms per update the factor grows 0.08 each time and passes 1 after 13
                // updates.
                blend_factor += blend_speed * (float)time.TotalMilliseconds;
                // During a critical transition the frozen pose replaces the live current pose as
                // the from side.
                if (criticalTransition)
                {
                    boneTransforms = breakpointBoneTransforms;
                }
                // The factor is clamped to 1, so the blend below returns exactly the switch pose
                // once the switch playhead has become the current one.
                if (blend_factor >= 1.0f)
                {
                    isSwitching = false;
                    isLooping = isLoopingSwitch;
                    currentTime = currentTimeSwitch;
                    startTime = startTimeSwitch;
                    endTime = endTimeSwitch;
                    blend_factor = 1.0f;
                    startKeyFrame = startKeyFrameSwitch;
                    speedCurrent = speedSwitch;
                    if (criticalTransition)
                    {
                        criticalTransition = false;
                    }
                }

                boneTransforms = BlendTransforms(boneTransforms, GetTransformsFromTime(currentTimeSwitch, startKeyFrameSwitch));
            }

            // Each bone is composed onto its parent's world matrix, so every parent index must be
            // lower than its child's index.
            worldTransforms[0] = boneTransforms[0] * root;
            for (int i = 1; i < worldTransforms.Length; i++) {
                int parent = skinData.SkeletonHierarchy[i];

                worldTransforms[i] = boneTransforms[i] * worldTransforms[parent];
            }




            // The inverse bind pose first moves each vertex into bone space, and then the world
            // matrix places it.
            for (int i = 0; i < skinTransforms.Length; i++) {
                skinTransforms[i] = skinData.InverseBindPose[i] * worldTransforms[i];
            }
        }

        /// <summary>
        /// Returns the internal array, which the next Update overwrites.
        /// </summary>
        public Matrix[] GetSkinTransforms() {


            return skinTransforms;
        }

    }
}
