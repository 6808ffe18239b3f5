// Stand-in for Unity's animation: an Animator animates nothing by itself (the game's animation is the
// host's); avatars map human bones by name, and a pose handler carries a pose from one skeleton to another.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    // The bones a humanoid import maps from transforms of the same name.
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck,
        Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand,
        RightHand, LeftToes, RightToes,
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            avatar != null && avatar.isHuman ? avatar.Find(transform, humanBoneId.ToString()) : null;
    }

    public class Avatar : Object
    {
        // Human bone name to transform name, and each transform's rest rotation by name.
        internal Dictionary<string, string> bones;
        internal Dictionary<string, Quaternion> rest = new Dictionary<string, Quaternion>();

        public bool isHuman { get; internal set; }
        public bool isValid => isHuman;

        internal Transform Find(Transform root, string human) => bones.TryGetValue(human, out var bone)
            ? root.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == bone) : null;
    }

    public struct HumanLimit
    {
        public bool useDefaultValues;
    }

    public struct HumanBone
    {
        public string humanName, boneName;
        public HumanLimit limit;
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position, scale;
        public Quaternion rotation;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist, lowerArmTwist, upperLegTwist, lowerLegTwist, armStretch, legStretch, feetSpacing;
        public bool hasTranslationDoF;
    }

    public static class AvatarBuilder
    {
        static readonly string[] Required = new[] { "Hips", "Spine", "Head" }.Concat(
            from side in new[] { "Left", "Right" }
            from part in new[] { "UpperLeg", "LowerLeg", "Foot", "UpperArm", "LowerArm", "Hand" }
            select side + part).ToArray();

        // The avatar is human and valid only when the description maps every bone Unity requires.
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var avatar = new Avatar { name = go.name, bones = new Dictionary<string, string>() };
            foreach (var bone in humanDescription.human)
                avatar.bones[bone.humanName] = bone.boneName;
            foreach (var bone in humanDescription.skeleton)
                avatar.rest.TryAdd(bone.name, bone.rotation);
            avatar.isHuman = Required.All(avatar.bones.ContainsKey);
            return avatar;
        }
    }

    public struct HumanPose
    {
        // Each human bone's turn from its rest rotation, in the skeleton root's space.
        internal Dictionary<string, Quaternion> rotations;
    }

    public class HumanPoseHandler : System.IDisposable
    {
        readonly Transform root;
        readonly List<(string human, Transform bone, Quaternion rest)> bones = new List<(string, Transform, Quaternion)>();

        public HumanPoseHandler(Avatar avatar, Transform root)
        {
            this.root = root;
            // Depth first, so a parent is posed before its children.
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                string human = avatar.bones.FirstOrDefault(kv => kv.Value == t.name).Key;
                if (human == null || t == root)
                    continue;
                // The rest rotation relative to the root, from the skeleton's rotations up the hierarchy.
                var rest = Quaternion.identity;
                for (var x = t; x != root; x = x.parent)
                    rest = (avatar.rest.TryGetValue(x.name, out var q) ? q : x.localRotation) * rest;
                bones.Add((human, t, rest));
            }
        }

        public void GetHumanPose(ref HumanPose humanPose)
        {
            humanPose.rotations ??= new Dictionary<string, Quaternion>();
            var toRoot = Quaternion.Inverse(root.rotation);
            foreach (var (human, bone, rest) in bones)
                humanPose.rotations[human] = toRoot * bone.rotation * Quaternion.Inverse(rest);
        }

        public void SetHumanPose(ref HumanPose humanPose)
        {
            foreach (var (human, bone, rest) in bones)
                if (humanPose.rotations != null && humanPose.rotations.TryGetValue(human, out var turn))
                    bone.rotation = root.rotation * turn * rest;
        }

        public void Dispose() { }
    }
}
