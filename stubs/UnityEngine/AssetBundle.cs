// Stand-in for Unity's asset bundles: reads a placeholder model file (the art isn't here). One object a
// line, one leading space a level under the line above: "name;x y z;Component ...". The first line,
// "shader;Name;_Prop ...", names the materials' shader and its properties.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>
        /// A missing file gives null, as in Unity, which also logs an error.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            var lines = File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray();
            var head = lines[0].Split(';');
            var shader = new Shader { name = head[1], properties = head[2].Split(' ') };
            var materials = new Dictionary<string, Material>();
            var bundle = new AssetBundle();
            var chain = new List<Transform>();
            var skins = new List<(SkinnedMeshRenderer, Transform)>();
            var humanoids = new List<Animator>();

            // Each material's texture has the material's name.
            Material[] Materials(string names) => names.Split(',').Select(n =>
            {
                if (materials.TryGetValue(n, out var m))
                    return m;
                m = materials[n] = new Material(shader) { name = n };
                foreach (var prop in new[] { "_MainTex", "_BaseMap" })
                    if (m.HasProperty(prop))
                        m.SetTexture(prop, new Texture { name = n });
                return m;
            }).ToArray();

            foreach (var line in lines.Skip(1))
            {
                int depth = line.Length - line.TrimStart(' ').Length;
                var parts = line.Trim().Split(';');
                var go = new GameObject(parts[0]);
                if (parts.Length > 1 && parts[1] != "")
                {
                    var p = parts[1].Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
                }
                chain.RemoveRange(depth, chain.Count - depth);
                if (depth == 0)
                    bundle.roots.Add(go);
                else
                    go.transform.SetParent(chain[depth - 1], false);
                chain.Add(go.transform);

                foreach (var component in parts.Length > 2 ? parts[2].Split(' ') : new string[0])
                {
                    var arg = component.Substring(component.IndexOf(':') + 1);
                    if (component.StartsWith("Animator"))
                    {
                        var animator = go.AddComponent<Animator>();
                        animator.runtimeAnimatorController = new RuntimeAnimatorController { name = parts[0] };
                        if (arg == "Humanoid")
                            humanoids.Add(animator);
                    }
                    else if (component.StartsWith("MeshRenderer"))
                        go.AddComponent<MeshRenderer>().sharedMaterials = Materials(arg);
                    else if (component.StartsWith("SkinnedMeshRenderer"))
                    {
                        var skin = go.AddComponent<SkinnedMeshRenderer>();
                        skin.sharedMaterials = Materials(arg);
                        skins.Add((skin, chain[0]));
                    }
                }
            }

            // Once the models stand: a skin binds every other transform of its model in the pose as loaded,
            // and a humanoid's avatar maps the transforms named as human bones.
            foreach (var (skin, root) in skins)
            {
                // The bind poses come from the pose the file sets up at load time, while a mesh in
                // a Unity bundle carries the bind poses it was imported with.
                skin.bones = root.GetComponentsInChildren<Transform>().Where(t => t != skin.transform).ToArray();
                skin.sharedMesh = new Mesh
                {
                    name = skin.name,
                    bindposes = skin.bones.Select(b => b.localToWorldMatrix.inverse * skin.transform.localToWorldMatrix).ToArray(),
                };
            }
            foreach (var animator in humanoids)
            {
                var all = animator.GetComponentsInChildren<Transform>();
                // The avatar is made here at load time from transforms named like HumanBodyBones
                // members; in Unity, a humanoid's avatar is an asset made at import from the rig's
                // mapping.
                animator.avatar = AvatarBuilder.BuildHumanAvatar(animator.gameObject, new HumanDescription
                {
                    human = all.Where(t => System.Enum.IsDefined(typeof(HumanBodyBones), t.name))
                        .Select(t => new HumanBone { humanName = t.name, boneName = t.name }).ToArray(),
                    skeleton = all.Select(t => new SkeletonBone
                    {
                        name = t.name, position = t.localPosition, rotation = t.localRotation, scale = t.localScale,
                    }).ToArray(),
                });
            }
            return bundle;
        }

        /// <summary>
        /// Only the file's top-level objects are returned, and only when they are of type T;
        /// Unity's LoadAllAssets returns every asset of that type in the bundle, including meshes,
        /// materials and textures.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object => roots.OfType<T>().ToArray();
    }
}
