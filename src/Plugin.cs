/*
 * BepInEx plugin that loads the FF7 character prefabs from an asset bundle next to its DLL,
 * registers its settings and applies its Harmony patches. When the Genshin Impact Overhaul is
 * present, it also hooks that mod's ReplaceModel. Every frame it handles the cycle key for the
 * local player's model. At most once a second it sends the chosen character over the network,
 * where IDs past the vanilla character count stand for FF7 prefabs. OnGUI briefly shows the chosen
 * model after each key press.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using StarterAssets;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FF7Customers
{
    [BepInPlugin("local.ff7customers", "FF7 Customers", "0.5.0")]
    [BepInDependency("GenshinImpactOverhaul", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        const string GenshinGuid = "GenshinImpactOverhaul";

        internal static ManualLogSource Log;
        /// <summary>
        /// These entries are static so that code outside this class can read the settings.
        /// </summary>
        internal static ConfigEntry<int> ReplacePercent, CrowdSize, EmployeePercent, VanillaCharacter;
        internal static ConfigEntry<string> PlayerModel;
        internal static ConfigEntry<KeyCode> CycleKey;
        /// <summary>
        /// The list order is the cycle order, and it is also the offset added to the vanilla count
        /// to form network character IDs.
        /// </summary>
        internal static readonly List<GameObject> Prefabs = new List<GameObject>();
        float nextSync;
        float noteUntil;

        void Awake()
        {
            Log = Logger;
            ReplacePercent = Config.Bind("General", "ReplacePercent", 70,
                "Chance (0-100) that a customer is an FF7 character, if one of them is free. " +
                "The rest use the Genshin Impact Overhaul if it is installed, otherwise the normal customers.");
            EmployeePercent = Config.Bind("General", "EmployeePercent", 70,
                "Chance (0-100) that an employee is an FF7 character, if one of them is free " +
                "(employees count towards the one-of-each limit).");
            CrowdSize = Config.Bind("General", "CrowdSize", 25,
                "Only one of each FF7 character is in the store at a time, unless at least this many customers are in at once.");
            PlayerModel = Config.Bind("Player", "PlayerModel", "Normal", new ConfigDescription(
                "Your own character model. Cycle in game with CycleKey.",
                new AcceptableValueList<string>("Normal", "Aerith", "Cloud", "Tifa")));
            VanillaCharacter = Config.Bind("Player", "VanillaCharacter", 0,
                "Normal character to go back to (remembered automatically).");
            CycleKey = Config.Bind("Player", "CycleKey", KeyCode.F8, "Key that cycles your player model.");

            string path = Path.Combine(Path.GetDirectoryName(Info.Location), "ff7customers");
            var bundle = AssetBundle.LoadFromFile(path);
            // If the bundle is missing, the method returns before any patching. Prefabs then stays
            // empty, so Update does nothing.
            if (bundle == null)
            {
                Log.LogError("Bundle not found: " + path);
                return;
            }
            foreach (var asset in bundle.LoadAllAssets<GameObject>())
                Prefabs.Add(asset);
            // An ordinal sort by name gives the same order on every machine with the same bundle,
            // which the character IDs depend on.
            Prefabs.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            Log.LogInfo("Loaded FF7 characters: " + string.Join(", ", Prefabs.ConvertAll(p => p.name)));

            var harmony = new Harmony("local.ff7customers");
            harmony.PatchAll();

            // PluginInfos is keyed by GUID. The soft dependency only affects load order and does
            // not require the other mod.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GenshinGuid))
            {
                var method = AccessTools.Method("GenshinImpactOverhaulSupermarketTogether.NPCModification:ReplaceModel");
                if (method != null)
                {
                    // CustomerPatch.SkipGenshin runs as a prefix before Genshin's ReplaceModel.
                    harmony.Patch(method, prefix: new HarmonyMethod(typeof(CustomerPatch), nameof(CustomerPatch.SkipGenshin)));
                    Log.LogInfo("Sharing customers with Genshin Impact Overhaul");
                }
                else
                    Log.LogWarning("Genshin Impact Overhaul found but its ReplaceModel method wasn't; the two mods will overlap");
            }
        }

        /// <summary>
        /// Returns -1 for "Normal" or for any name that is not a loaded prefab.
        /// </summary>
        int ModelIndex()
        {
            return Prefabs.FindIndex(p => p.name == PlayerModel.Value);
        }

        void Update()
        {
            if (Prefabs.Count == 0 || FirstPersonController.Instance == null)
                return;
            var network = FirstPersonController.Instance.GetComponent<PlayerNetwork>();
            if (network == null)
                return;

            // IDs 0 to vanilla-1 are game characters, and vanilla + k means Prefabs[k].
            int vanilla = network.playerCharacter.Length;
            bool fromFf7 = PlayerSkins.Ff7Index(network.characterID, vanilla) >= 0;

            if (Input.GetKeyDown(CycleKey.Value))
            {
                // The vanilla character is saved only while a vanilla character is worn, so
                // cycling through FF7 models keeps the original one.
                if (!fromFf7)
                    VanillaCharacter.Value = network.characterID;
                // Starting from -1, the cycle runs Normal → Aerith → Cloud → Tifa → Normal.
                int i = ModelIndex() + 1;
                PlayerModel.Value = i >= Prefabs.Count ? "Normal" : Prefabs[i].name;
                noteUntil = Time.time + 2.5f;
                // Clearing nextSync makes the change go out in this same frame.
                nextSync = 0f;
            }

            // Send the chosen character through the network at most once a second.
            if (Time.time < nextSync)
                return;
            nextSync = Time.time + 1f;
            int ff7 = ModelIndex();
            // A command is sent only when the ID differs. Going back to Normal clamps the saved ID
            // into range; for example, with vanilla = 4, a saved 7 becomes 3.
            if (ff7 >= 0 && network.characterID != vanilla + ff7)
                network.CmdChangeCharacter(vanilla + ff7);
            else if (ff7 < 0 && fromFf7)
                network.CmdChangeCharacter(Mathf.Clamp(VanillaCharacter.Value, 0, vanilla - 1));
        }

        void OnGUI()
        {
            // The note stays up for 2.5 seconds after the key is pressed.
            if (Time.time > noteUntil)
                return;
            var style = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.UpperCenter };
            GUI.Label(new Rect(0, 40, Screen.width, 40), "Player model: " + PlayerModel.Value, style);
        }
    }
}
