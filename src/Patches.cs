using HarmonyLib;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

namespace FF7Customers;

[HarmonyPatch(typeof(NPC_Info), nameof(NPC_Info.CreateNPCCharacter))]
internal static class CustomerPatch
{
    private static readonly Dictionary<int, int> Choice = [];

    private static int Decide(NPC_Info npc)
    {
        if (npc == null || Plugin.Prefabs.Count == 0) return -1;

        // The choice is remembered per object, so every call for the same NPC agrees.
        int instance = npc.GetInstanceID();
        // A cached -1 sticks, so an NPC refused while the crowd was small stays vanilla.
        if (Choice.TryGetValue(instance, out int choice)) return choice;

        // Employees are hashed by their NPCID, everyone else by their netId.
        uint basis = (npc.isEmployee ? (uint)(npc.NPCID + 7919) : npc.netId) * 0x9E3779B1u;
        int chance = (npc.isEmployee ? Plugin.EmployeePercent : Plugin.ReplacePercent).Value;
        // Bits from 16 up give a roll of 0 to 99, so a chance of 0 never replaces and 100 always
        // tries; bits from 8 up set where the prefab scan starts.
        choice = (basis >> 16) % 100 < (uint)chance ? InPlay.Pick(basis >> 8, false) : -1;

        Choice[instance] = choice;
        return choice;
    }

    // Lets the original run only for NPCs that keep their vanilla look.
    internal static bool SkipGenshin(NPC_Info __0) => Decide(__0) < 0;

    private static void Postfix(NPC_Info __instance)
    {
        int index = Decide(__instance);
        if (index >= 0) InPlay.Apply(__instance, index, false);
    }
}

// The debt collector is always replaced when there are prefabs, regardless of chance.
[HarmonyPatch(typeof(DebtCollector), nameof(DebtCollector.CreateNPCCharacter))]
internal static class DebtCollectorPatch
{
    private static void Postfix(DebtCollector __instance)
    {
        if (Plugin.Prefabs.Count == 0) return;
        // A forced pick never yields -1 here, since the list is not empty.
        InPlay.Apply(__instance, InPlay.Pick(__instance.netId, true), true);
    }
}

internal static class PlayerSkins
{
    // Where a character id lands in our list, or -1 if it is not one of ours.
    internal static int Ff7Index(int id, int vanillaCount)
    {
        int index = id - vanillaCount;
        // With 4 vanilla characters, id 5 maps to index 1 and id 2 to -1.
        return index < 0 || index >= Plugin.Prefabs.Count ? -1 : index;
    }
}

[HarmonyPatch(typeof(PlayerNetwork), nameof(PlayerNetwork.SavePlayerSkins))]
internal static class SaveSkinsPatch
{
    private static void Prefix(PlayerNetwork __instance, out int __state)
    {
        __state = __instance.characterID;

        // One of our ids must not reach the vanilla save, so a vanilla character stands in while saving.
        if (PlayerSkins.Ff7Index(__state, __instance.playerCharacter.Length) >= 0)
            __instance.characterID = Plugin.VanillaCharacter.Value;
    }

    // Restores the real id after saving, so play continues with our character.
    private static void Postfix(PlayerNetwork __instance, int __state) => __instance.characterID = __state;
}

[HarmonyPatch(typeof(PlayerNetwork), nameof(PlayerNetwork.OnChangeCharacter))]
internal static class PlayerChangeCharacterPatch
{
    private static void Prefix(PlayerNetwork __instance, ref int newID, out int __state)
    {
        __state = PlayerSkins.Ff7Index(newID, __instance.playerCharacter.Length);

        // Vanilla builds its first character; the postfix replaces that model.
        if (__state >= 0) newID = 0;
    }

    private static void Postfix(PlayerNetwork __instance, int __state)
    {
        if (__state < 0) return;

        Transform parent = __instance.transform;
        // The model just built is expected to be the last child; anything else is left untouched.
        Transform model = parent.GetChild(parent.childCount - 1);
        if (model.name != "Character") return;

        Skin.ReplaceMirrored(model.gameObject, Plugin.Prefabs[__state], __instance.isLocalPlayer, false, false);
    }
}
