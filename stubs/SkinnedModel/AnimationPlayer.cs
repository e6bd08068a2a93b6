// The skinned-animation library that the game imports (namespace SkinnedModel), written from
// the game's calls.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays a SkinningData's clips: the keyframes over time give the bone transforms, the
    /// skeleton hierarchy the world transforms and the inverse bind pose the skin transforms.
    /// </summary>
    public class AnimationPlayer
    {
        SkinningData skinningData;
        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        TimeSpan currentTime;
        int currentKeyframe;
        bool loop;
        bool finished;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int bones = skinningData.BindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
            skinningData.BindPose.CopyTo(boneTransforms, 0);
        }

        public AnimationClip CurrentClip { get; private set; }

        /// <summary>Scales the time that Update and UpdateBoneTransforms are given.</summary>
        public double AnimationSpeed { get; set; } = 1.0;

        public void StartClip(AnimationClip clip, bool loop)
        {
            CurrentClip = clip;
            this.loop = loop;
            finished = false;
            currentTime = TimeSpan.Zero;
            currentKeyframe = 0;
            skinningData.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>True once a clip that doesn't loop has reached its end.</summary>
        public bool IsAnimFinished()
        {
            return finished;
        }

        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (CurrentClip == null)
                return;

            if (relativeToCurrentTime)
                time = currentTime + TimeSpan.FromTicks((long)(time.Ticks * AnimationSpeed));

            TimeSpan duration = CurrentClip.Duration;
            if (time >= duration)
            {
                if (loop && duration > TimeSpan.Zero)
                {
                    time = TimeSpan.FromTicks(time.Ticks % duration.Ticks);
                }
                else
                {
                    time = duration;
                    finished = true;
                }
            }

            // Going back in time replays the keyframes from the start.
            if (time < currentTime)
            {
                currentKeyframe = 0;
                skinningData.BindPose.CopyTo(boneTransforms, 0);
            }
            currentTime = time;

            var keyframes = CurrentClip.Keyframes;
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentTime)
            {
                Keyframe keyframe = keyframes[currentKeyframe];
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }
        }

        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            worldTransforms[0] = boneTransforms[0] * rootTransform;
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * worldTransforms[parent];
            }
        }

        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
