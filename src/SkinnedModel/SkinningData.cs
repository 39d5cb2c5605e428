using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Skeleton and animation clips of a skinned model, carried in Model.Tag.
    /// Bone i's parent is SkeletonHierarchy[i] and always comes before it (bone 0 is the root).
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy, Dictionary<string, int> boneIndices)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
        }

        /// <summary>Clips by take name, such as "Take 001".</summary>
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>Each bone's rest transform relative to its parent.</summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>Inverse of each bone's rest transform in model space.</summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>Parent index of each bone (-1 for the root).</summary>
        public List<int> SkeletonHierarchy { get; private set; }

        /// <summary>Bone index by bone name.</summary>
        public Dictionary<string, int> BoneIndices { get; private set; }
    }
}
