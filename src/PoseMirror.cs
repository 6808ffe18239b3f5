/*
 * Copies the humanoid pose of the game character's animator onto an FF7 model every frame, while
 * the model's own animator stays disabled. Init must run first: it sets up one pose handler on the
 * source and one on the model, and finds the source's feet. LateUpdate reads the source pose,
 * applies it to the model, and then shifts the model so its lowest foot matches the source's. If
 * props are kept, the original's rigid props are also moved with the model's hands and head. Both
 * handlers are disposed when the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FF7Customers
{
    internal class PoseMirror : MonoBehaviour
    {
        /// <summary>
        /// Props parented under these biped bones follow the matching humanoid bone of the model.
        /// </summary>
        static readonly (string name, HumanBodyBones bone)[] PropBones =
        {
            ("Bip01 L Hand", HumanBodyBones.LeftHand),
            ("Bip01 R Hand", HumanBodyBones.RightHand),
            ("Bip01 Head", HumanBodyBones.Head),
        };

        Animator source, own;
        HumanPoseHandler from, to;
        HumanPose pose;
        Transform srcLFoot, srcRFoot;
        bool followProps;
        float nextScan;
        /// <summary>
        /// Keyed by the prop's transform, each entry holds the original bone it sits under, the
        /// model's matching bone, and the prop's local position when it was first found.
        /// </summary>
        readonly Dictionary<Transform, (Transform parent, Transform bone, Vector3 offset)> props
            = new Dictionary<Transform, (Transform, Transform, Vector3)>();

        internal void Init(Animator src, Avatar srcAvatar, bool keepProps)
        {
            source = src;
            followProps = keepProps;
            own = GetComponent<Animator>();
            // The animator is disabled so it cannot overwrite the pose set in LateUpdate. Its
            // avatar is still used for the bone lookups.
            own.enabled = false;
            // srcAvatar may be one built from the biped skeleton, so the source can be read even
            // when its own animator has no humanoid avatar.
            from = new HumanPoseHandler(srcAvatar, src.transform);
            to = new HumanPoseHandler(own.avatar, transform);

            // The source's feet, used to put the model's feet at the same height.
            bool human = src.avatar != null && src.avatar.isHuman;
            // A humanoid source uses the avatar lookup. Otherwise the bone is found by its biped
            // name, and a missing one stays null.
            srcLFoot = human ? src.GetBoneTransform(HumanBodyBones.LeftFoot)
                : FindIn(src.transform, "Bip01 L Foot");
            srcRFoot = human ? src.GetBoneTransform(HumanBodyBones.RightFoot)
                : FindIn(src.transform, "Bip01 R Foot");
        }

        static Transform FindIn(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name)
                    return t;
            return null;
        }

        void LateUpdate()
        {
            // Until Init has run, source is null and nothing happens.
            if (source == null)
                return;
            from.GetHumanPose(ref pose);

            // Reset the model onto its parent before applying the pose, then lift it so its
            // lowest foot is level with the source's lowest foot.
            transform.localPosition = Vector3.zero;
            to.SetHumanPose(ref pose);

            var ownLFoot = own.GetBoneTransform(HumanBodyBones.LeftFoot);
            var ownRFoot = own.GetBoneTransform(HumanBodyBones.RightFoot);
            if (srcLFoot != null && srcRFoot != null)
            {
                // For example, if the model's lowest foot is at y 0.12 and the source's lowest is
                // at 0.08, the model moves down 0.04.
                float ankleY = Mathf.Min(ownLFoot.position.y, ownRFoot.position.y);
                transform.position += Vector3.up * (Mathf.Min(srcLFoot.position.y, srcRFoot.position.y) - ankleY);
            }

            if (followProps)
                MoveProps();
        }

        // Moves the original character's rigid props along with the matching hand or head
        // bone of the model. New props are looked for once a second.
        void MoveProps()
        {
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 1f;
                // The scan includes inactive renderers and skips skinned meshes, anything under
                // the model itself, and props already recorded.
                foreach (var r in source.GetComponentsInChildren<Renderer>(true))
                {
                    if (r is SkinnedMeshRenderer || r.transform.IsChildOf(transform) || props.ContainsKey(r.transform))
                        continue;
                    // The walk climbs toward the source root, so the nearest matching ancestor
                    // bone wins.
                    for (var o = r.transform.parent; o != null && o != source.transform; o = o.parent)
                    {
                        int found = System.Array.FindIndex(PropBones, b => b.name == o.name);
                        if (found >= 0)
                        {
                            props[r.transform] = (o, own.GetBoneTransform(PropBones[found].bone),
                                r.transform.localPosition);
                            break;
                        }
                    }
                }
            }
            foreach (var kv in props)
            {
                var p = kv.Key;
                // Destroyed props and missing model bones are skipped, but their entries stay in
                // the dictionary.
                if (p == null || kv.Value.bone == null)
                    continue;
                // The prop is reset to its recorded local position and then shifted by the gap
                // between the model's bone and the original bone. Its rotation is left as it is.
                p.localPosition = kv.Value.offset;
                p.position += kv.Value.bone.position - kv.Value.parent.position;
            }
        }

        void OnDestroy()
        {
            // The null checks cover a component that was destroyed before Init ran.
            from?.Dispose();
            to?.Dispose();
        }
    }
}
