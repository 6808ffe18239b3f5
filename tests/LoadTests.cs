/*
 * Checks what loading left behind: the models in name order, the log lines written, the error when
 * the asset bundle is missing, and customers split between this mod and the other one.
 */
using FF7Customers;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LoadTests : Host
{
    [Fact]
    public void LoadsTheModelsSortedAndPatches()
    {
        Assert.Equal(new[] { "Aerith", "Cloud", "Tifa" }, Plugin.Prefabs.Select(p => p.name));
        Assert.Contains("[Info   :FF7 Customers] Loaded FF7 characters: Aerith, Cloud, Tifa", LoadLog);
    }

    [Fact]
    public void WithoutTheBundleItSaysSoAndLoadsNothing()
    {
        // The bundle sits beside the plug-in's assembly. The finally block moves it back so that
        // later tests still load it.
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "ff7customers");
        File.Move(bundle, bundle + ".away");
        try
        {
            var go = new GameObject("FF7 Customers again");
            Assert.Contains("[Error  :FF7 Customers] Bundle not found: " + bundle, Logged(() => go.AddComponent<Plugin>()));
            Object.Destroy(go);
        }
        finally { File.Move(bundle + ".away", bundle); }
        // A failed second load leaves the three models from the first load in place.
        Assert.Equal(3, Plugin.Prefabs.Count);
    }

    [Fact]
    public void SharesCustomersWithTheOtherMod()
    {
        Assert.Contains("Sharing customers with Genshin Impact Overhaul", LoadLog);
        var dressed = Customer(1);
        // Customer 1 was made at 100% and wears a model; at 0%, customer 2 keeps the other mod's
        // look.
        Plugin.ReplacePercent.Value = 0;
        var vanilla = Customer(2);
        Assert.Equal(new[] { "genshin_look" }, Shown(vanilla));
        Assert.DoesNotContain("genshin_look", Shown(dressed));
        Assert.Contains("npc_cap", Shown(dressed));
    }
}
