// Stand-in for the game's NPC manager: customers in the store are children of customersnpcParentOBJ.
using UnityEngine;

public class NPC_Manager : MonoBehaviour
{
    public static NPC_Manager Instance;
    public GameObject customersnpcParentOBJ;

    void Awake()
    {
        Instance = this;
        customersnpcParentOBJ = new GameObject("Customers");
    }
}
