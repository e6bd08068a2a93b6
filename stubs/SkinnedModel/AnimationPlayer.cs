// Stand-in for the skinned-animation library that the game imports (namespace SkinnedModel):
// written from the game's calls.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>Plays a SkinningData's clips, giving bone, world and skin transforms.</summary>
    public class AnimationPlayer
    {
        public AnimationPlayer(SkinningData skinningData) { }

        public AnimationClip CurrentClip { get; private set; }
        public double AnimationSpeed { get; set; } = 1.0;

        public void StartClip(AnimationClip clip, bool loop) { CurrentClip = clip; }
        public bool IsAnimFinished() { return false; }
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform) { }
        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime) { }
        public void UpdateWorldTransforms(Matrix rootTransform) { }
        public void UpdateSkinTransforms() { }
        public Matrix[] GetSkinTransforms() { return new Matrix[0]; }
    }
}
