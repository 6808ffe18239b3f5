// Stand-in for the game's debt collector: it builds the game's character.
using Mirror;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DebtCollector : NetworkBehaviour
{
    public GameObject characterOBJ;
    public Animator npcAnimator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateNPCCharacter()
    {
        characterOBJ = Object.Instantiate(GameCharacter.Prefab, transform);
        npcAnimator = characterOBJ.GetComponent<Animator>();
    }
}
