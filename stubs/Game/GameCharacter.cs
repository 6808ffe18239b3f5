// Stand-in for the game's own character art, which isn't here: the placeholder file gamecharacter
// beside this DLL, a biped that NPCs and players alike are built from.
using System.IO;
using UnityEngine;

public static class GameCharacter
{
    static GameObject prefab;

    public static GameObject Prefab => prefab ??= AssetBundle.LoadFromFile(
        Path.Combine(Path.GetDirectoryName(typeof(GameCharacter).Assembly.Location), "gamecharacter")).LoadAllAssets<GameObject>()[0];
}
