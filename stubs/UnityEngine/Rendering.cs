// Stand-in for Unity's renderers and materials: they keep what is set on them; nothing draws.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh here holds only bind poses, and the getter hands back the stored array, where Unity
    /// returns a copy, so in-place edits stick here.
    /// </summary>
    public class Mesh : Object
    {
        public Matrix4x4[] bindposes { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial => materials.Length > 0 ? materials[0] : null;

        // A copy each way, as in Unity, so changes apply only once assigned back.
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the stored array, unlike Unity's getter, which gives a copy that must be
        /// assigned back.
        /// </summary>
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class Shader : Object
    {
        internal string[] properties = new string[0];
    }

    public class Texture : Object { }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; set; }
        public Texture mainTexture => GetTexture("_MainTex") ?? GetTexture("_BaseMap");
        public bool HasProperty(string name) => System.Array.IndexOf(shader.properties, name) >= 0;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public Texture GetTexture(string name) => values.GetValueOrDefault(name) as Texture;
        public float GetFloat(string name) => values.GetValueOrDefault(name) is float f ? f : 0f;
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
