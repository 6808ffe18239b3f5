// Small replacement for the other model mod that the plug-in cooperates with, which can't be had here:
// loaded under its GUID, it dresses every NPC that NPC_Info builds in a look of its own.
using BepInEx;
using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GenshinImpactOverhaulSupermarketTogether
{
    [BepInPlugin("GenshinImpactOverhaul", "Genshin Impact Overhaul", "1.0.0")]
    public class GenshinPlugin : BaseUnityPlugin
    {
        void Awake() => new Harmony("GenshinImpactOverhaul").Patch(
            AccessTools.Method(typeof(NPC_Info), nameof(NPC_Info.CreateNPCCharacter)),
            postfix: new HarmonyMethod(typeof(NPCModification), "Postfix"));
    }

    public static class NPCModification
    {
        static void Postfix(NPC_Info __instance) => ReplaceModel(__instance);

        // Hides the character's renderers and shows its own look on the same shader.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReplaceModel(NPC_Info npc)
        {
            var shader = npc.characterOBJ.GetComponentInChildren<Renderer>().sharedMaterial.shader;
            foreach (var r in npc.characterOBJ.GetComponentsInChildren<Renderer>())
                r.enabled = false;
            var look = new GameObject("GenshinModel");
            look.transform.SetParent(npc.characterOBJ.transform, false);
            look.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(shader) { name = "genshin_look" } };
        }
    }
}
