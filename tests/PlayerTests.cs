/*
 * Tests of the player's own model. F8 cycles through the models and back, showing a notice. The
 * chosen model goes out as a character ID: Aerith is 4, Cloud 5 and Tifa 6. A choice made in the
 * settings is sent without a key press. The local player sees only the shadow of its own model,
 * and saving keeps the game's normal character ID.
 */
using FF7Customers;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class PlayerTests : Host
{
    [Fact]
    public void CycleKeyRunsThroughTheModelsAndBackToTheNormalCharacter()
    {
        var player = Player(true);
        // Starts as game character 2, which Normal must return to at the end of the cycle.
        player.CmdChangeCharacter(2);
        foreach (var (model, id) in new[] { ("Aerith", 4), ("Cloud", 5), ("Tifa", 6), ("Normal", 2) })
        {
            Input.Press(KeyCode.F8);
            Run(0.1f);
            Assert.Equal(model, Plugin.PlayerModel.Value);
            Assert.Equal(id, player.characterID);
            Assert.Equal(new[] { "Player model: " + model }, GUI.Drawn);
        }
        // The character worn before the first model is remembered in the settings.
        Assert.Equal(2, Plugin.VanillaCharacter.Value);
        // By 2.6 s after the last press the notice is no longer drawn.
        Run(2.6f);
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void TheChosenModelIsSentAndShownShadowsOnlyToItsOwnPlayer()
    {
        var player = Player(true);
        // As if written in the settings file: no key is pressed, and it goes out within a second.
        Plugin.PlayerModel.Value = "Cloud";
        Run(1.1f);
        Assert.Equal(5, player.characterID);
        var character = Character(player);
        Assert.NotNull(character.GetComponentInChildren<PoseMirror>());
        Assert.Equal(new[] { "Cloud_body", "Cloud_hair_cutout" }, Shown(character.transform));
        // The local player's own model only casts shadows, where a remote player's model is drawn
        // normally.
        Assert.All(character.GetComponentsInChildren<Renderer>().Where(r => r.enabled),
            r => Assert.Equal(ShadowCastingMode.ShadowsOnly, r.shadowCastingMode));

        // A steady choice sends nothing more, so the character isn't built again.
        Run(2f);
        // The very same object is still the last child, so nothing was rebuilt.
        Assert.Same(character, Character(player));
    }

    [Fact]
    public void AnotherPlayersModelIsSeen()
    {
        var remote = Player(false);
        // Character ID 6 alone is enough to show Tifa on a remote player.
        remote.CmdChangeCharacter(6);
        Assert.Equal(new[] { "Tifa_body", "Tifa_hair_cutout" }, Shown(Character(remote).transform));
        Assert.All(Character(remote).GetComponentsInChildren<Renderer>().Where(r => r.enabled),
            r => Assert.Equal(ShadowCastingMode.On, r.shadowCastingMode));
    }

    [Fact]
    public void SavingKeepsTheNormalCharacterInTheSave()
    {
        var player = Player(true);
        player.CmdChangeCharacter(3);
        // One press moves character 3 on to Aerith (4).
        Input.Press(KeyCode.F8);
        Run(0.1f);
        player.SavePlayerSkins();
        // The save keeps 3 while the live character stays 4.
        Assert.Equal(3, player.savedCharacterID);
        Assert.Equal(4, player.characterID);
    }
}
