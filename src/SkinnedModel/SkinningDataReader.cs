using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Reads SkinningData from an XNB file (the Tag of the character models). Layout: bone count,
    /// then per bone its name, parent index, bind pose and inverse bind pose; clip count, then per
    /// clip its name, keyframe count and per keyframe bone index, time in ticks and transform.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            int boneCount = input.ReadInt32();
            List<Matrix> bindPose = new List<Matrix>(boneCount);
            List<Matrix> inverseBindPose = new List<Matrix>(boneCount);
            List<int> hierarchy = new List<int>(boneCount);
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            for (int i = 0; i < boneCount; i++)
            {
                boneIndices[input.ReadString()] = i;
                hierarchy.Add(input.ReadInt32());
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
            }

            int clipCount = input.ReadInt32();
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                int keyframeCount = input.ReadInt32();
                List<Keyframe> keyframes = new List<Keyframe>(keyframeCount);
                for (int k = 0; k < keyframeCount; k++)
                {
                    int bone = input.ReadInt32();
                    TimeSpan time = new TimeSpan(input.ReadInt64());
                    keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
                }
                clips[name] = new AnimationClip(keyframes);
            }

            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy, boneIndices);
        }
    }
}
