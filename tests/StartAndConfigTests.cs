/*
 * Checks the plug-in's start-up and configuration: the config file it writes, the smelter patch,
 * the values read from the edited file that TestWorld writes, and entries changed at run time. The
 * file is read again from disk after changes to confirm that clamped values are saved. Run-time
 * changes are undone in finally blocks, so the shared plug-in keeps its file values for the other
 * facts.
 */
using System.IO;
using System.Linq;
using MithrilMine;
using Xunit;

public class StartAndConfigTests
{
    [Fact]
    public void Awake_WritesConfigFileAndAppliesPatches()
    {
        _ = TestWorld.Scene;
        string config = File.ReadAllText(GameWorld.Plugin.Config.ConfigFilePath);
        Assert.Contains("[1- ServerSync]", config);
        Assert.Contains("[6- Belts]", config);
        Assert.Contains("Lock Configuration = On", config);
        // Every description line that starts with "## " must end with the synced tag.
        Assert.All(config.Split('\n').Where(line => line.StartsWith("## ")), line => Assert.EndsWith("[Synced with Server]", line));

        // The postfix on ZNetScene.Awake gives the game's smelter the three ores.
        Assert.Equal(new[] { "BMM_MithrilOre>BMM_Mithril", "BMM_MeteoriteOre>BMM_Meteorite", "BMM_WarpstoneOre>BMM_Warpstone" },
            TestWorld.Scene.GetPrefab("smelter").GetComponent<Smelter>().m_conversion.Select(c => c.m_from.name + ">" + c.m_to.name));
    }

    [Fact]
    public void EditedConfigFile_ReachesTheJobs()
    {
        // The quantity of 20 comes from the Mine Max Count line in the edited file.
        Assert.All(GameWorld.ZoneSystem.m_locations, location => Assert.Equal(20, location.m_quantity));
        TestWorld.Wearing("BMM_Earring_Eitr").GetTotalFoodValue(out _, out _, out float eitr);
        Assert.Equal(50f, eitr);

        ZoneSystem.ZoneVegetation mithril = GameWorld.ZoneSystem.m_vegetation.Single(v => v.m_prefab.name == "BMM_MineRock_Mithril");
        // "Mountain, Plains" in the file is read as both biome flags combined.
        Assert.Equal(Heightmap.Biome.Mountain | Heightmap.Biome.Plains, mithril.m_biome);
        // 5000 is past the range's top, so the radius is kept at 1000.
        Assert.Equal(1000f, mithril.m_groupRadius);
        // The clamped value is also written back to the file.
        Assert.Contains("Group Radius = 1000", File.ReadAllText(GameWorld.Plugin.Config.ConfigFilePath));
    }

    [Fact]
    public void SettingChangedAtRunTime_IsClampedAndRaisedOnlyOnARealChange()
    {
        _ = TestWorld.Scene;
        int changes = 0;
        Plugin._eitrBeltEitrBonus.SettingChanged += (_, _) => changes++;
        try
        {
            Plugin._eitrBeltEitrBonus.Value = 72f;
            // Setting the value the entry already holds raises no SettingChanged.
            Assert.Equal(0, changes);

            Plugin._eitrBeltEitrBonus.Value = 500f;
            Assert.Equal(1, changes);
            // A value of 500 is clamped to 200 and the event fires once; the tooltip and the file
            // then show the clamped value.
            Assert.Equal(200f, Plugin._eitrBeltEitrBonus.Value);
            Assert.Equal("Eitr +200", GameWorld.Shared("BMM_EitrBelt").m_equipStatusEffect.m_tooltip);
            Assert.Contains("Eitr Belt Eitr Bonus = 200", File.ReadAllText(GameWorld.Plugin.Config.ConfigFilePath));

            Plugin._dvergrBeltEitrRegen.Value = 1.5f;
            // A run-time change also reaches the Dvergr belt's eitr regen.
            Assert.Equal(1.5f, GameWorld.Shared("BMM_DvergrBelt").m_eitrRegenModifier);
        }
        finally
        {
            Plugin._eitrBeltEitrBonus.Value = 72f;
            Plugin._dvergrBeltEitrRegen.Value = 1f;
        }
    }
}
