// Stand-in for the Unity engine's objects (UnityEngine.Object and GameObject): the engine isn't here,
// so this keeps a plain object hierarchy that the plug-in and the host can run on.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        internal bool destroyed;

        public virtual string name { get; set; }
        public int GetInstanceID() => id;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Copies the whole hierarchy; a copied skin's bones point at the copy's transforms.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Transform, Transform>();
            var copy = Copy(original, parent, map);
            copy.name = original.name + "(Clone)";
            foreach (var skin in copy.GetComponentsInChildren<SkinnedMeshRenderer>())
                skin.bones = skin.bones.Select(b => b != null && map.TryGetValue(b, out var t) ? t : b).ToArray();
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>())
                behaviour.Wake();
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Transform, Transform> map)
        {
            var go = new GameObject(original.name) { layer = original.layer };
            Transform from = original.transform, to = go.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.SetParent(parent, false);
            foreach (var c in original.components.Skip(1))
            {
                var clone = (Component)c.MemberwiseClone();
                clone.id = ++lastId;
                clone.gameObject = go;
                go.components.Add(clone);
            }
            foreach (var child in from.children)
                Copy(child.gameObject, to, map);
            return go;
        }

        // Immediate, unlike Unity's end of frame: behaviours get OnDisable and OnDestroy, and a
        // destroyed object leaves its parent.
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            var go = obj as GameObject;
            foreach (var c in go is null ? new[] { (Component)obj } : go.GetComponentsInChildren<Component>())
            {
                (c as MonoBehaviour)?.Kill();
                c.destroyed = true;
                if (go is null)
                    c.gameObject.components.Remove(c);
                else
                    c.gameObject.destroyed = true;
            }
            go?.transform.SetParent(null, false);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public int layer { get; set; }
        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            (c as MonoBehaviour)?.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Depth first, this object first; nothing here is ever inactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>().FirstOrDefault();

        static void Collect<T>(Transform t, List<T> found)
        {
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children)
                Collect(child, found);
        }
    }
}
