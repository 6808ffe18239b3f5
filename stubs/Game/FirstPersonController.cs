// Stand-in for the game's first-person controller: only the local player has one.
using UnityEngine;

namespace StarterAssets
{
    public class FirstPersonController : MonoBehaviour
    {
        public static FirstPersonController Instance;

        void Awake() => Instance = this;
    }
}
