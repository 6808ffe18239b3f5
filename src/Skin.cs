using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace FF7Customers
{
    // Borrows the game's own shader instead of shipping one.
    internal static class Skin
    {
        static bool loggedShader;
        static bool loggedNpc;

        static readonly Dictionary<(Material, Shader), Material> Converted = new Dictionary<(Material, Shader), Material>();

        internal static Shader HideOriginal(GameObject original, bool keepProps = false, bool hideHats = false)
        {
            Shader shader = null;

            // With keepProps the original's rigid props stay visible, except those on the
            // head when hideHats is set.
            foreach (var r in original.GetComponentsInChildren<Renderer>())
            {
                // Any renderer that isn't a skinned mesh counts as a prop.
                bool prop = !(r is SkinnedMeshRenderer);
                bool hat = hideHats && OnHead(r.transform);
                if (keepProps && prop && !hat)
                    continue;
                // The shader comes from the first renderer hidden here with a material; props left
                // visible don't supply it.
                if (shader == null && r.sharedMaterial != null)
                    shader = r.sharedMaterial.shader;
                r.enabled = false;
            }

            if (!loggedShader && shader != null)
            {
                loggedShader = true;
                Plugin.Log.LogInfo("Game character shader: " + shader.name);
            }
            return shader;
        }

        static bool OnHead(Transform t)
        {
            // True if the transform or any ancestor is the biped head bone.
            for (; t != null; t = t.parent)
                if (t.name == "Bip01 Head")
                    return true;
            return false;
        }

        internal static GameObject Spawn(GameObject prefab, Transform parent, Shader shader)
        {
            var clone = Object.Instantiate(prefab, parent);
            clone.transform.localPosition = Vector3.zero;
            // The prefab's own rotation is kept, not reset to identity.
            clone.transform.localRotation = prefab.transform.localRotation;
            // Without a game shader the bundled materials are left as they are.
            if (shader == null)
                return clone;

            foreach (var r in clone.GetComponentsInChildren<Renderer>())
            {
                // sharedMaterials returns an array that has to be assigned back for changes to
                // apply.
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null)
                        mats[i] = Convert(mats[i], shader);
                r.sharedMaterials = mats;
            }
            return clone;
        }

        // Puts the FF7 model on an NPC. When the NPC's animator sits on its character and
        // has a humanoid avatar, the pose is mirrored onto the model; otherwise the model
        // gets its own animator running the NPC's controller.
        internal static void ReplaceNpc(Component owner, GameObject prefab, bool keepProps, bool hideHats = false)
        {
            var t = Traverse.Create(owner);
            var character = t.Field("characterOBJ").GetValue<GameObject>();
            var anim = t.Field("npcAnimator").GetValue<Animator>();
            if (character == null || anim == null)
                return;

            // Pose mirroring is used only when the animator is on the character object itself.
            var avatar = anim.gameObject == character ? HumanAvatar(anim) : null;
            if (!loggedNpc)
            {
                loggedNpc = true;
                Plugin.Log.LogInfo(string.Format(
                    "NPC swap: {0}, game character scale {1}",
                    avatar != null ? "pose mirror" : "direct animator", character.transform.lossyScale));
            }
            if (avatar != null)
            {
                ReplaceMirrored(character, prefab, shadowsOnly: false, keepProps, hideHats);
                return;
            }

            // The NPC's field is pointed at the clone's animator, so the NPC's own code drives the
            // clone from then on.
            var clone = Spawn(prefab, owner.transform, HideOriginal(character, keepProps, hideHats));
            var a = clone.GetComponent<Animator>();
            a.runtimeAnimatorController = anim.runtimeAnimatorController;
            a.applyRootMotion = anim.applyRootMotion;
            a.cullingMode = anim.cullingMode;
            t.Field("npcAnimator").SetValue(a);
            anim.enabled = false;
        }

        // The game's own avatar, or one built from a biped skeleton the model actually has.
        internal static Avatar HumanAvatar(Animator a)
        {
            if (a.avatar != null && a.avatar.isHuman)
                return a.avatar;
            return BipedAvatar.For(a.gameObject);
        }

        internal static void ReplaceMirrored(GameObject character, GameObject prefab, bool shadowsOnly,
            bool keepProps = false, bool hideHats = false)
        {
            var source = character.GetComponent<Animator>();
            var avatar = source != null ? HumanAvatar(source) : null;
            if (avatar == null)
            {
                Plugin.Log.LogWarning("Game character isn't a readable humanoid; can't apply FF7 model to " + character.name);
                return;
            }

            // The model takes the layer of the original's skinned mesh, or else the character's own.
            int meshLayer = character.GetComponentInChildren<SkinnedMeshRenderer>(true)?.gameObject.layer
                ?? character.layer;

            var clone = Spawn(prefab, character.transform, HideOriginal(character, keepProps, hideHats));
            // Never cull the source animator, so the pose is mirrored whether or not the mesh can be seen.
            source.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            foreach (var t in clone.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = meshLayer;
            if (shadowsOnly)
                foreach (var r in clone.GetComponentsInChildren<Renderer>())
                    r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            var mirror = clone.AddComponent<PoseMirror>();
            mirror.Init(source, avatar, keepProps);
        }

        // Rebuilds a bundled material on the game's shader, keeping its texture.
        static Material Convert(Material src, Shader shader)
        {
            // One converted material per source material and shader, so all clones share it.
            if (Converted.TryGetValue((src, shader), out var done))
                return done;

            var mat = new Material(shader) { name = src.name };
            Texture texture = src.mainTexture;
            // Both texture and colour names are tried, since only the one the shader defines is
            // set.
            foreach (string prop in new[] { "_BaseMap", "_MainTex" })
                if (mat.HasProperty(prop))
                    mat.SetTexture(prop, texture);
            foreach (string prop in new[] { "_BaseColor", "_Color" })
                if (mat.HasProperty(prop))
                    mat.SetColor(prop, Color.white);
            // A "_cutout" suffix marks alpha-tested materials; culling 0 draws both faces.
            if (src.name.EndsWith("_cutout") && mat.HasProperty("_Cutoff"))
            {
                mat.SetFloat("_AlphaClip", 1f);
                mat.SetFloat("_Cutoff", 0.5f);
                mat.EnableKeyword("_ALPHATEST_ON");
                mat.SetFloat("_Cull", 0f);
            }
            Converted[(src, shader)] = mat;
            return mat;
        }
    }
}
