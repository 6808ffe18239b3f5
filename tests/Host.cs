/*
 * Test base class that loads both plug-ins once, captures what they print, and gives tests helpers
 * that put NPCs and players into a running store. The static constructor runs first and fills
 * LoadLog. Before each test, the instance constructor destroys what the previous test spawned and
 * resets the plug-in's settings. Spawn records each object it makes in the shared Spawned list so
 * that this cleanup can find it. Run advances frames so that per-frame plug-in code can act
 * between a setup and its asserts.
 */
using FF7Customers;
using GenshinImpactOverhaulSupermarketTogether;
using Mirror;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in and its Harmony patches are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the other mod and the plug-in once, as the loader does with both installed, and sets up the
// store; each test starts from an empty store with every chance at 100.
public abstract class Host
{
    protected static readonly string LoadLog;
    static readonly List<GameObject> Spawned = new List<GameObject>();

    static Host()
    {
        // Removes any BepInEx folder in the working directory, so the plug-ins start without
        // whatever an earlier run left there.
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        // The other mod is added first; LoadTests expects the plug-in's log to report sharing
        // customers with it.
        LoadLog = Logged(() =>
        {
            new GameObject("Genshin Impact Overhaul").AddComponent<GenshinPlugin>();
            new GameObject("FF7 Customers").AddComponent<Plugin>();
        });
        // Customer() parents its NPCs under this manager's customersnpcParentOBJ, so it must exist
        // before any test runs.
        new GameObject("NPC_Manager").AddComponent<NPC_Manager>();
    }

    protected Host()
    {
        // xUnit builds a new test-class instance for each test, so this runs before every test.
        // Destroy acts at once here, so models held by the last test's NPCs are free again.
        foreach (var go in Spawned)
            Object.Destroy(go);
        Spawned.Clear();
        // The settings are static and would otherwise carry one test's changes into the next.
        Plugin.ReplacePercent.Value = 100;
        Plugin.EmployeePercent.Value = 100;
        Plugin.CrowdSize.Value = 25;
        Plugin.PlayerModel.Value = "Normal";
    }

    protected static string Logged(Action action)
    {
        // The finally block restores the console even when the action throws, so later output
        // isn't swallowed.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// netId is set only after AddComponent, so anything that runs while the component is being
    /// added sees it unset.
    /// </summary>
    protected static T Spawn<T>(uint netId, Transform parent = null) where T : NetworkBehaviour, new()
    {
        var go = new GameObject(typeof(T).Name + " " + netId);
        go.transform.SetParent(parent, false);
        Spawned.Add(go);
        var npc = go.AddComponent<T>();
        npc.netId = netId;
        return npc;
    }

    protected static NPC_Info Customer(uint netId)
    {
        var npc = Spawn<NPC_Info>(netId, NPC_Manager.Instance.customersnpcParentOBJ.transform);
        npc.CreateNPCCharacter();
        return npc;
    }

    protected static NPC_Info Employee(int id)
    {
        // Employees all get netId 0 and are told apart by NPCID.
        var npc = Spawn<NPC_Info>(0);
        npc.isEmployee = true;
        npc.NPCID = id;
        npc.CreateNPCCharacter();
        return npc;
    }

    protected static PlayerNetwork Player(bool local)
    {
        // The local player gets netId 1 and a remote player gets 2; only the local one gets a
        // FirstPersonController.
        var player = Spawn<PlayerNetwork>(local ? 1u : 2u);
        player.isLocalPlayer = local;
        if (local)
            player.gameObject.AddComponent<StarterAssets.FirstPersonController>();
        return player;
    }

    protected static void Run(float seconds)
    {
        // Steps 0.1 s per frame: Run(0.1f) gives one frame, and longer spans give about ten per
        // second, the exact count depending on how the float sum rounds.
        for (float t = 0f; t < seconds; t += 0.1f)
            MonoBehaviour.RunFrame(0.1f);
    }

    // The model an NPC wears, as an index into the sorted models, or -1.
    protected static int Worn(Component npc) => npc.GetComponent<InPlay>()?.Index ?? -1;

    /// <summary>
    /// First throws when no transform has that name.
    /// </summary>
    protected static Transform Bone(GameObject root, string name) =>
        root.GetComponentsInChildren<Transform>().First(t => t.name == name);

    /// <summary>
    /// Takes the player's last child as its character.
    /// </summary>
    protected static GameObject Character(PlayerNetwork player) => player.transform.GetChild(player.transform.childCount - 1).gameObject;

    // The materials of every renderer shown.
    protected static string[] Shown(Component owner) => owner.GetComponentsInChildren<Renderer>()
        .Where(r => r.enabled).SelectMany(r => r.sharedMaterials.Select(m => m.name)).ToArray();

    /// <summary>
    /// Euclidean length of a − b; for example, (3, 4, 0) − (0, 0, 0) gives 5.
    /// </summary>
    protected static float Distance(Vector3 a, Vector3 b)
    {
        var d = a - b;
        return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }
}
