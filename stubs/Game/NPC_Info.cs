// Stand-in for the game's NPC_Info (customers and employees): it builds the game's character.
using Mirror;
using System.Runtime.CompilerServices;
using UnityEngine;

public class NPC_Info : NetworkBehaviour
{
    public bool isEmployee;
    public int NPCID;
    public GameObject characterOBJ;
    public Animator npcAnimator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateNPCCharacter()
    {
        characterOBJ = Object.Instantiate(GameCharacter.Prefab, transform);
        npcAnimator = characterOBJ.GetComponent<Animator>();
    }
}
