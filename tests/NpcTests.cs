/*
 * Tests of which NPCs get a model and how it is put on them. Models must be unique until the crowd
 * reaches CrowdSize. Employees and the debt collector count toward that, and leaving customers
 * free their model. Other tests cover how Skin.ReplaceNpc hands the animator over when it sits on
 * the NPC rather than its character. They also check that PoseMirror copies the game's pose onto
 * the model, that BipedAvatar rejects a rig missing a bone, and that cutout materials are rebuilt.
 */
using FF7Customers;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class NpcTests : Host
{
    [Fact]
    public void CustomersWearAModelNobodyWearsYet()
    {
        // Host sets CrowdSize to 25, so four customers leave the crowd well below it.
        var customers = Enumerable.Range(1, 4).Select(n => Customer((uint)n)).ToArray();
        Assert.Equal(new[] { 0, 1, 2 }, customers.Take(3).Select(Worn).OrderBy(i => i));
        // All three are worn and the crowd is small, so the fourth stays as it is.
        Assert.Equal(-1, Worn(customers[3]));

        string model = Plugin.Prefabs[Worn(customers[0])].name;
        // Only enabled renderers are listed: the game's cap and basket stay shown, then the
        // model's body and hair, while the game's own body renderers are hidden.
        Assert.Equal(new[] { "npc_cap", "npc_basket", model + "_body", model + "_hair_cutout" }, Shown(customers[0]));
        Assert.All(customers[0].GetComponentsInChildren<Renderer>().Where(r => r.enabled),
            r => Assert.Equal("Game/Lit", r.sharedMaterial.shader.name));
    }

    [Fact]
    public void EmployeesWearModelsAndCountTowardOneOfEach()
    {
        // Three employees take indices 0, 1 and 2, so no model is left for a customer.
        Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(1, 3).Select(Employee).Select(Worn).OrderBy(i => i));
        Assert.Equal(-1, Worn(Customer(1)));
    }

    [Fact]
    public void TheDebtCollectorAlwaysWearsAModelWithItsHatHidden()
    {
        // Even with every model worn and the crowd small.
        foreach (int n in new[] { 1, 2, 3 })
            Employee(n);
        // Spawned outside the customers' parent object; its list lacks npc_cap, unlike a
        // customer's.
        var debt = Spawn<DebtCollector>(9);
        debt.CreateNPCCharacter();
        string model = Plugin.Prefabs[Worn(debt)].name;
        Assert.Equal(new[] { "npc_basket", model + "_body", model + "_hair_cutout" }, Shown(debt));
    }

    [Fact]
    public void ModelsAreReusedOnlyInACrowdAndFreedWhenACustomerLeaves()
    {
        var customers = Enumerable.Range(1, 4).Select(n => Customer((uint)n)).ToArray();
        // Destroy acts at once, so the index is free before customer 5 walks in.
        int freed = Worn(customers[0]);
        Object.Destroy(customers[0].gameObject);
        Assert.Equal(freed, Worn(Customer(5)));

        // Four in the store, the fifth walking in makes five.
        Plugin.CrowdSize.Value = 5;
        Assert.NotEqual(-1, Worn(Customer(6)));

        // Range(10, 20) makes customers 10 to 29, so even in a crowd none wears a model at 0%.
        Plugin.ReplacePercent.Value = 0;
        Assert.All(Enumerable.Range(10, 20), n => Assert.Equal(-1, Worn(Customer((uint)n))));
    }

    [Fact]
    public void ANpcWhoseAnimatorIsNotOnItsCharacterGetsTheModelWithItsOwnAnimator()
    {
        // Built by hand rather than through CreateNPCCharacter, so the Animator sits on the NPC
        // root rather than on its character.
        var npc = Spawn<NPC_Info>(1);
        npc.characterOBJ = Object.Instantiate(GameCharacter.Prefab, npc.transform);
        npc.npcAnimator = npc.gameObject.AddComponent<Animator>();
        npc.npcAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
        // Prefabs[1] is Cloud, since the models are sorted by name.
        Skin.ReplaceNpc(npc, Plugin.Prefabs[1], true);

        // Child 0 is the game character, so the model's clone comes next.
        var clone = npc.transform.GetChild(1).gameObject;
        Assert.Equal("Cloud(Clone)", clone.name);
        // npcAnimator now points at the clone's Animator, which shares the NPC's controller. The
        // NPC's own Animator is disabled, and no PoseMirror is needed.
        Assert.Same(clone.GetComponent<Animator>(), npc.npcAnimator);
        Assert.Same(npc.GetComponent<Animator>().runtimeAnimatorController, npc.npcAnimator.runtimeAnimatorController);
        Assert.False(npc.GetComponent<Animator>().enabled);
        Assert.Null(clone.GetComponent<PoseMirror>());
        Assert.Equal(new[] { "npc_cap", "npc_basket", "Cloud_body", "Cloud_hair_cutout" }, Shown(npc));
    }

    [Fact]
    public void TheModelTakesTheNpcsPoseWithItsFeetLevelAndPropsInHand()
    {
        var character = Customer(1).characterOBJ;
        var model = character.GetComponentInChildren<PoseMirror>().gameObject;
        // The game animates its character: the left arm points forward and the body rises.
        var arm = Bone(character, "Bip01 L UpperArm");
        // Turns the upper arm's world rotation so that a bone pointing down now points forward
        // (+z).
        arm.rotation = Quaternion.FromToRotation(new Vector3(0f, -1f, 0f), new Vector3(0f, 0f, 1f)) * arm.rotation;
        Bone(character, "Bip01").localPosition = new Vector3(0f, 1.2f, 0f);
        // One frame lets PoseMirror copy the pose onto the model.
        Run(0.1f);

        var forward = Bone(model, "LeftHand").position - Bone(model, "LeftUpperArm").position;
        Assert.True(forward.z > 0.4f && System.Math.Abs(forward.x) < 0.01f && System.Math.Abs(forward.y) < 0.01f, forward.ToString());
        var down = Bone(model, "RightHand").position - Bone(model, "RightUpperArm").position;
        Assert.True(down.y < -0.4f && System.Math.Abs(down.x) < 0.01f, down.ToString());

        float Lowest(string left, string right) => Mathf.Min(Bone(character, left).position.y, Bone(character, right).position.y);
        // The lower foot of each rig must match to three decimals, so the model's feet rest where
        // the character's do.
        Assert.Equal(Lowest("Bip01 L Foot", "Bip01 R Foot"), Lowest("LeftFoot", "RightFoot"), 3);

        // The basket keeps its place in hand, now the model's hand (a few centimetres from the NPC's).
        Assert.Equal(0f, Distance(Bone(character, "Basket").position - Bone(model, "RightHand").position, new Vector3(0f, -0.15f, 0.1f)), 3);
    }

    [Fact]
    public void BipedAvatarNeedsTheBonesAHumanAvatarRequires()
    {
        var legless = Object.Instantiate(GameCharacter.Prefab, null);
        legless.name = "Legless";
        // Destroy removes the thigh from the hierarchy at once, so the leg bones are gone before
        // For looks for them.
        Object.Destroy(Bone(legless, "Bip01 L Thigh").gameObject);
        Assert.Null(BipedAvatar.For(legless));
    }

    [Fact]
    public void CutoutMaterialsAreRebuiltAlphaTestedOnTheGameShader()
    {
        var npc = Customer(1);
        // The materials come from the model's skinned renderer, found under the PoseMirror.
        var materials = npc.characterOBJ.GetComponentInChildren<PoseMirror>().gameObject.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
        string model = Plugin.Prefabs[Worn(npc)].name;
        Assert.Equal(new[] { model + "_body", model + "_hair_cutout" }, materials.Select(m => m.GetTexture("_BaseMap").name));
        // Only the second material, the hair cutout, gets alpha testing, with _AlphaClip 1 and
        // _Cutoff 0.5.
        Assert.False(materials[0].IsKeywordEnabled("_ALPHATEST_ON"));
        Assert.True(materials[1].IsKeywordEnabled("_ALPHATEST_ON"));
        Assert.Equal((1f, 0.5f), (materials[1].GetFloat("_AlphaClip"), materials[1].GetFloat("_Cutoff")));
    }
}
