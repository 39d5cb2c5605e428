using System.Collections.Generic;

namespace SkinnedModel
{
    /// <summary>
    /// One animation take: keyframes for all bones, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(List<Keyframe> keyframes)
        {
            Keyframes = keyframes;
        }

        public List<Keyframe> Keyframes { get; private set; }
    }
}
