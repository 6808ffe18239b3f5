/*
 * Builds and caches a humanoid Avatar for a model whose skinned mesh is bound to a "Bip01" biped
 * skeleton. For picks the first skinned renderer that has a "Bip01 Pelvis" bone and places the
 * bones from their inverse bind poses. It then turns the arms and legs into a T-pose, records that
 * pose as the avatar's skeleton, and restores the live transforms before building. The static Map
 * pairs humanoid bone names with biped bone names, and only pairs whose biped bone exists on the
 * model are passed to the builder. Each result is cached per mesh and root name, and a failed
 * build is cached as null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FF7Customers
{
    // Lets the game animate a model that has no humanoid avatar of its own, by building one
    // from the model's own biped skeleton, posed from the mesh's bind poses.
    internal static class BipedAvatar
    {
        /// <summary>
        /// Keys are Unity humanoid bone names and values are biped transform names. The map is
        /// built once, when the class is first used.
        /// </summary>
        static readonly Dictionary<string, string> Map = BuildMap();

        static Dictionary<string, string> BuildMap()
        {
            var map = new Dictionary<string, string>
            {
                ["Hips"] = "Bip01 Pelvis", ["Spine"] = "Bip01 Spine", ["Chest"] = "Bip01 Spine1",
                ["UpperChest"] = "Bip01 Spine2", ["Neck"] = "Bip01 Neck", ["Head"] = "Bip01 Head",
            };
            // Both sides add the same set of bones. For example, ("L", "Left") turns the UpperArm
            // line into "LeftUpperArm" → "Bip01 L UpperArm".
            foreach ((string side, string word) in new[] { ("L", "Left"), ("R", "Right") })
            {
                map[word + "Shoulder"] = "Bip01 " + side + " Clavicle";
                map[word + "UpperArm"] = "Bip01 " + side + " UpperArm";
                map[word + "LowerArm"] = "Bip01 " + side + " Forearm";
                map[word + "Hand"] = "Bip01 " + side + " Hand";
                map[word + "UpperLeg"] = "Bip01 " + side + " Thigh";
                map[word + "LowerLeg"] = "Bip01 " + side + " Calf";
                map[word + "Foot"] = "Bip01 " + side + " Foot";
                map[word + "Toes"] = "Bip01 " + side + " Toe0";
                string[] fingers = { "Thumb", "Index", "Middle", "Ring", "Little" };
                for (int i = 0; i < 5; i++)
                {
                    // The finger keys contain spaces, as in "Left Index Proximal". Finger i maps
                    // to "Bip01 L Finger{i}" and its intermediate joint to "Finger{i}1", so Middle
                    // (i = 2) gives "Bip01 L Finger2" and "Bip01 L Finger21". Distal joints are
                    // not mapped.
                    map[word + " " + fingers[i] + " Proximal"] = $"Bip01 {side} Finger{i}";
                    map[word + " " + fingers[i] + " Intermediate"] = $"Bip01 {side} Finger{i}1";
                }
            }
            return map;
        }

        /// <summary>
        /// Two models that share a mesh and a root name get the same avatar. A null result is
        /// stored too, so a failed build is not tried again.
        /// </summary>
        static readonly Dictionary<(Mesh, string), Avatar> Cache = new Dictionary<(Mesh, string), Avatar>();

        internal static Avatar For(GameObject root)
        {
            // Inactive children are searched as well. A model with no Bip01 Pelvis among its bones
            // yields null before anything is cached.
            var skin = root.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                .FirstOrDefault(r => r.sharedMesh != null
                    && r.bones.Any(b => b != null && b.name == "Bip01 Pelvis"));
            if (skin == null)
                return null;

            var key = (skin.sharedMesh, root.name);
            if (Cache.TryGetValue(key, out var cached))
                return cached;

            // Setting every bone straight from the bind pose makes the built rest pose
            // exactly the one the mesh was skinned against.
            var binds = new Dictionary<Transform, Matrix4x4>();
            // The loop stops at whichever array is shorter. Multiplying the renderer's
            // localToWorld by an inverted bind pose gives that bone's world matrix where the mesh
            // was skinned, relative to the renderer's current placement.
            for (int i = 0; i < skin.bones.Length && i < skin.sharedMesh.bindposes.Length; i++)
                if (skin.bones[i] != null)
                    binds[skin.bones[i]] = skin.transform.localToWorldMatrix * skin.sharedMesh.bindposes[i].inverse;

            // Find scans this array from the start and returns the first transform with a matching
            // name.
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            Transform Find(string name) => all.FirstOrDefault(t => t.name == name);
            var names = new HashSet<string>(all.Select(t => t.name));
            (Vector3, Quaternion, Vector3)[] saved = all.Select(t => (t.localPosition, t.localRotation, t.localScale)).ToArray();

            // Pose every bone but the root from its bind pose.
            foreach (var t in all)
            {
                // The root is skipped so the model keeps its own placement. Bones without a bind
                // pose keep their current pose.
                if (t == root.transform || !binds.TryGetValue(t, out Matrix4x4 world))
                    continue;
                // Column 3 is the translation, and the rotation is rebuilt from the Z (forward)
                // and Y (up) columns. Any scale held in the matrix is ignored.
                t.SetPositionAndRotation(
                    world.GetColumn(3),
                    Quaternion.LookRotation(world.GetColumn(2), world.GetColumn(1)));
            }

            // Turn the arm bones to point straight out to their side and the leg bones
            // straight down, so the built rest pose is a T-pose.
            foreach ((string side, float sideX) in new[] { ("L", -1f), ("R", 1f) })
            {
                // In world space, the left arm points along the root's -X and the right arm along
                // its +X.
                Vector3 arm = root.transform.TransformDirection(new Vector3(sideX, 0f, 0f));
                Vector3 down = -root.transform.up;
                var limbs = new[]
                {
                    ("Bip01 " + side + " UpperArm", "Bip01 " + side + " Forearm", arm),
                    ("Bip01 " + side + " Forearm", "Bip01 " + side + " Hand", arm),
                    ("Bip01 " + side + " Hand", "Bip01 " + side + " Finger2", arm),
                    ("Bip01 " + side + " Thigh", "Bip01 " + side + " Calf", down),
                    ("Bip01 " + side + " Calf", "Bip01 " + side + " Foot", down),
                };
                // Each entry turns bone "from" so that its child "toward" lies along axis. The
                // upper arm comes before the forearm because turning it moves the forearm and
                // hand, and the forearm is then aimed from its new position. The hand aims at
                // Finger2, the middle finger's base.
                foreach ((string from, string toward, Vector3 axis) in limbs)
                {
                    Transform a = Find(from), b = Find(toward);
                    if (a == null || b == null)
                        continue;
                    // The world-space turn is applied before the bone's existing rotation. For
                    // example, if the child lies straight down (0,-1,0) and axis is (1,0,0), the
                    // bone turns 90° about Z.
                    a.rotation = Quaternion.FromToRotation(b.position - a.position, axis) * a.rotation;
                }
            }

            // The T-pose is captured in local terms here, before the restore below undoes it.
            var boneList = all.Select(t => new SkeletonBone
            {
                name = t.name, position = t.localPosition, rotation = t.localRotation, scale = t.localScale,
            }).ToList();
            // The saved values share indexes with all, so each transform gets back exactly its
            // earlier local pose and the visible model is unchanged.
            for (int i = 0; i < all.Length; i++)
            {
                (Vector3 p, Quaternion q, Vector3 s) = saved[i];
                all[i].localPosition = p;
                all[i].localRotation = q;
                all[i].localScale = s;
            }

            var desc = new HumanDescription
            {
                human = Map.Where(kv => names.Contains(kv.Value))
                    .Select(kv => new HumanBone
                    {
                        humanName = kv.Key, boneName = kv.Value, limit = new HumanLimit { useDefaultValues = true },
                    }).ToArray(),
                skeleton = boneList.ToArray(),
                upperArmTwist = 0.5f, lowerArmTwist = 0.5f, upperLegTwist = 0.5f, lowerLegTwist = 0.5f,
                armStretch = 0.05f, legStretch = 0.05f, feetSpacing = 0f, hasTranslationDoF = false,
            };
            var avatar = AvatarBuilder.BuildHumanAvatar(root, desc);
            // An avatar that is invalid or not human is treated like a failed build and cached as
            // null.
            if (avatar == null || !avatar.isValid || !avatar.isHuman)
                avatar = null;
            Cache[key] = avatar;
            return avatar;
        }
    }
}
