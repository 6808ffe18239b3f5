// Stand-in for the game's networked player: its character choice, the hook that builds the chosen
// character as the child "Character", and the save of the player's skin.
using Mirror;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerNetwork : NetworkBehaviour
{
    public int characterID;
    public GameObject[] playerCharacter;
    // The skin the game's save holds for this player.
    public int savedCharacterID;

    void Awake()
    {
        var c = GameCharacter.Prefab;
        playerCharacter = new[] { c, c, c, c };
        OnChangeCharacter(characterID, characterID);
    }

    // The command and its sync hook run at once, as on a host.
    public void CmdChangeCharacter(int id)
    {
        int old = characterID;
        characterID = id;
        OnChangeCharacter(old, id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnChangeCharacter(int oldID, int newID)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
            if (transform.GetChild(i).name == "Character")
                Object.Destroy(transform.GetChild(i).gameObject);
        Object.Instantiate(playerCharacter[newID], transform).name = "Character";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SavePlayerSkins() => savedCharacterID = characterID;
}
