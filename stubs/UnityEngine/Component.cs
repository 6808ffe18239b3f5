// Stand-in for Unity's components and MonoBehaviour messages, with the one call that runs a frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                (this as MonoBehaviour)?.Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        internal void Wake()
        {
            Live.Add(this);
            Send("Awake");
            if (enabled)
                Send("OnEnable");
        }

        internal void Kill()
        {
            if (enabled)
                Send("OnDisable");
            Send("OnDestroy");
            Live.Remove(this);
        }

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        // The host's call for one frame: time moves on, keys pressed since the last frame read as down,
        // then every live enabled behaviour gets Update, LateUpdate and OnGUI in turn.
        public static void RunFrame(float deltaTime)
        {
            Time.time += deltaTime;
            Input.NextFrame();
            GUI.Drawn.Clear();
            foreach (var message in new[] { "Update", "LateUpdate", "OnGUI" })
                foreach (var behaviour in Live.ToArray())
                    if (!behaviour.destroyed && behaviour.enabled)
                        behaviour.Send(message);
        }
    }
}
