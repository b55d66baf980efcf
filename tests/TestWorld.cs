using System;
using System.IO;
using BepInEx.Configuration;
using MithrilMine;
using UnityEngine;
using Xunit;

// The plug-in is loaded once per process, as the game does: its patches would apply twice.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestWorld
{
    public static readonly Shader GameShader = new() { name = "Custom/Item" };
    public static readonly Material WishboneMaterial;
    public static readonly Material PingMaterial;

    // A user's edited config file, read when the plug-in is made.
    static TestWorld()
    {
        string folder = Path.Combine(Path.GetTempPath(), "mithrilmine-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        Directory.SetCurrentDirectory(folder);
        File.WriteAllText("BepInEx/config/seltetor.MithrilMine.cfg",
            "[2- General]\nReset Day = 10\nMine Max Count = 20\nEarrings Eitr = 50\nOre Veins Spawn Chance = 100\n\n"
            + "[3- Mithril Deposit]\nBiome = Mountain, Plains\nGroup Radius = 5000\n");
        GameWorld.LoadPlugin();
        WishboneMaterial = GameWorld.GiveRenderer("BMM_GoldenWishbone", GameShader.name);
        PingMaterial = GameWorld.GiveRenderer("_bmm_vfx_WishbonePing", "Custom/NotInGame");
        GameWorld.WakeScenes();
    }

    public static ZNetScene Scene => GameWorld.Scene;

    // A private entry, set as the in-game config manager would.
    public static ConfigEntryBase Entry(string field) => (ConfigEntryBase)typeof(Plugin).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

    public static Player Wearing(params string[] items)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        foreach (string item in items) player.GetSEMan().AddStatusEffect(GameWorld.Shared(item).m_equipStatusEffect);
        return player;
    }
}
