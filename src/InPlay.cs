using System.Collections.Generic;
using UnityEngine;

namespace FF7Customers;

internal class InPlay : MonoBehaviour
{
    // One entry per live replaced character, with the prefab it wears.
    internal static readonly List<InPlay> All = [];
    internal int Index;

    private void OnEnable() => All.Add(this);
    private void OnDisable() => All.Remove(this);

    // Prefer a prefab nobody wears yet; failing that the least used one, but only when forced or once the
    // customer crowd has reached its configured size.
    internal static int Pick(uint start, bool always)
    {
        int count = Plugin.Prefabs.Count, best = -1, min = int.MaxValue;
        for (int n = 0; n < count; n++)
        {
            // Scanning from start means ties go to whichever prefab comes first after it; with 3
            // prefabs and start 5 the order is 2, 0, 1.
            int k = (int)((start + n) % (uint)count), used = 0;
            foreach (InPlay p in All)
            {
                // Unity reports destroyed entries as null, so they are not counted.
                if (p != null && p.Index == k) used++;
            }

            if (used < min)
            {
                min = used;
                best = k;
            }
        }

        if (min == 0 || always) return best;

        // Reuse a prefab only once the crowd is full; before that, leave the customer as it is.
        NPC_Manager npcs = NPC_Manager.Instance;
        return (npcs != null && npcs.customersnpcParentOBJ != null ? npcs.customersnpcParentOBJ.transform.childCount : 0) < Plugin.CrowdSize.Value ? -1 : best;
    }

    internal static void Apply(Component owner, int index, bool hideHats)
    {
        // The marker is added before the swap so the next Pick already counts this prefab.
        owner.gameObject.AddComponent<InPlay>().Index = index;
        Skin.ReplaceNpc(owner, Plugin.Prefabs[index], true, hideHats);
    }
}
