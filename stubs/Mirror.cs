// Stand-in for the Mirror networking library: only what the plug-in reads; the host sets both.
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public uint netId { get; set; }
        public bool isLocalPlayer { get; set; }
    }
}
