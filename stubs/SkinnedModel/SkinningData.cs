// The skinned-animation library that the game imports (namespace SkinnedModel), written from
// the game's calls. SkinningData is read from Model.Tag by MonoGame's reflective reader.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>What playing a skinned model's clips needs: the clips by name and the skeleton.</summary>
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips { get; set; }

        /// <summary>Each bone's transform relative to its parent, at rest.</summary>
        public List<Matrix> BindPose { get; set; }

        /// <summary>Each bone's inverse world transform at rest.</summary>
        public List<Matrix> InverseBindPose { get; set; }

        /// <summary>Each bone's parent index (-1 for the root); parents come before children.</summary>
        public List<int> SkeletonHierarchy { get; set; }
    }

    /// <summary>One animation: its length and its keyframes, sorted by time.</summary>
    public class AnimationClip
    {
        public System.TimeSpan Duration { get; set; }
        public List<Keyframe> Keyframes { get; set; }
    }

    /// <summary>A bone's transform relative to its parent at one time of a clip.</summary>
    public class Keyframe
    {
        public int Bone { get; set; }
        public System.TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }
}
