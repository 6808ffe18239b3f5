// The start: does the host's part, the mod loader's and the game's, feeding the plug-in the game's
// events from standard input and printing what every NPC and player shows.
using FF7Customers;
using GenshinImpactOverhaulSupermarketTogether;
using Mirror;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

// Each frame moves game time on by a tenth of a second, so "wait 1.5" runs 1.5 / 0.1 = 15 frames.
const float Frame = 0.1f;

// The other mod is a soft dependency, so the loader loads it first.
if (args.Contains("--genshin"))
    new GameObject("Genshin Impact Overhaul").AddComponent<GenshinPlugin>();
new GameObject("FF7 Customers").AddComponent<Plugin>();

// The manager has to exist before any "customer" event, because that case parents the new NPC
// under NPC_Manager.Instance.customersnpcParentOBJ, which the manager's Awake sets.
new GameObject("NPC_Manager").AddComponent<NPC_Manager>();
// Only the local player gets a FirstPersonController from Player; the remote one is told apart
// from it by isLocalPlayer and its netId of 2.
var local = Player("Player", 1, true);
var remote = Player("Remote player", 2, false);
var npcs = new List<NetworkBehaviour>();
// The other player has the same bundle, so it can choose the game's characters and the bundle's models.
int models = AssetBundle.LoadFromFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "ff7customers"))
    ?.LoadAllAssets<GameObject>().Length ?? 0;

string line;
// Events are read one per line until standard input ends, and each line's words are split on
// spaces.
while ((line = System.Console.ReadLine()) != null)
{
    var words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    // n is parsed only when the line has exactly two words: "customer 3" gives n = 3, while
    // "customer" or "customer 3 x" leaves number false, so the line drops to the default case.
    bool number = int.TryParse(words.Length == 2 ? words[1] : "", out int n);
    int frames = 1;
    switch (words[0])
    {
        case "customer" when number:
            Spawn<NPC_Info>("Customer " + n, (uint)n, NPC_Manager.Instance.customersnpcParentOBJ.transform).CreateNPCCharacter();
            break;
        case "employee" when number:
            var employee = Spawn<NPC_Info>("Employee " + n, 0, null);
            employee.isEmployee = true;
            employee.NPCID = n;
            employee.CreateNPCCharacter();
            break;
        case "debt" when number:
            Spawn<DebtCollector>("Debt collector " + n, (uint)n, null).CreateNPCCharacter();
            break;
        // Only a customer matches, by netId: employees are excluded by isEmployee, and debt
        // collectors are not NPC_Info, so OfType skips them.
        case "leave" when number && npcs.OfType<NPC_Info>().FirstOrDefault(c => !c.isEmployee && c.netId == n) is NPC_Info leaving:
            npcs.Remove(leaving);
            Object.Destroy(leaving.gameObject);
            break;
        case "key" when words.Length == 2 && System.Enum.TryParse(words[1], out KeyCode key):
            Input.Press(key);
            break;
        case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
            // "wait 1.5" gives 15 frames, while "wait 0.04" rounds 0.4 to 0 frames; the event is
            // then still printed, but time does not move.
            frames = (int)System.Math.Round(seconds / Frame);
            break;
        // The valid ids are the game's characters followed by the bundle's models, so 4 stub
        // characters and 3 models accept 0 to 6; without the bundle, models is 0 and only 0 to 3
        // pass.
        case "remote" when number && n >= 0 && n < remote.playerCharacter.Length + models:
            remote.CmdChangeCharacter(n);
            break;
        case "save" when words.Length == 1:
            local.SavePlayerSkins();
            break;
        default:
            System.Console.WriteLine("Unknown event: " + line);
            // The continue skips both the frames and the report, so an unknown event takes no game
            // time.
            continue;
    }
    // Every known event runs at least one frame, because a key pressed by "key" reads as down only
    // during the frame after the press.
    for (int i = 0; i < frames; i++)
        MonoBehaviour.RunFrame(Frame);

    System.Console.WriteLine($"> {line}  (t = {Time.time:F1} s)");
    foreach (var npc in npcs)
        System.Console.WriteLine($"  {npc.name}: {Shows(npc.gameObject)}");
    foreach (var player in new[] { local, remote })
        System.Console.WriteLine($"  {player.name} (character {player.characterID}, saved {player.savedCharacterID}): {Shows(player.gameObject)}");
    // Only labels from the last frame appear here, because RunFrame clears GUI.Drawn before it
    // sends OnGUI.
    foreach (var text in GUI.Drawn)
        System.Console.WriteLine("  On screen: " + text);
}

PlayerNetwork Player(string name, uint netId, bool isLocal)
{
    var go = new GameObject(name);
    var player = go.AddComponent<PlayerNetwork>();
    player.netId = netId;
    player.isLocalPlayer = isLocal;
    if (isLocal)
        go.AddComponent<StarterAssets.FirstPersonController>();
    return player;
}

// Every NPC goes through this method, so it is added to npcs and is listed in each report; an
// employee gets netId 0, so "leave" can never match it.
T Spawn<T>(string name, uint netId, Transform parent) where T : NetworkBehaviour, new()
{
    var go = new GameObject(name);
    go.transform.SetParent(parent, false);
    var npc = go.AddComponent<T>();
    npc.netId = netId;
    npcs.Add(npc);
    return npc;
}

// Each renderer shown: its object, materials and shader.
static string Shows(GameObject go) => string.Join(", ", go.GetComponentsInChildren<Renderer>().Where(r => r.enabled).Select(r =>
    $"{r.name} [{string.Join(" ", r.sharedMaterials.Select(m => m.name))} | {r.sharedMaterial.shader.name}]"
    + (r.shadowCastingMode == ShadowCastingMode.ShadowsOnly ? " shadows only" : "")));
