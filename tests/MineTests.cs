/*
 * Checks the two mine locations, the rocks in their veins, the morning reset of veins, the console
 * command that forces a reset, and running deposit validation a second time. A reset is detected
 * when each mine's hidden second vein becomes active again. Mornings are simulated by calling
 * EnvMan.OnMorning in a loop, and config entries changed through TestWorld.Entry are restored in
 * finally blocks, so later facts still see the values from the edited file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MineTests
{
    // Places both mines, each with its second vein hidden as an earlier roll would leave it.
    private static List<GameObject> PlaceMinesWithAHiddenVein()
    {
        _ = TestWorld.Scene;
        List<GameObject> mines = GameWorld.PlaceMines();
        // Index 1 is each mine's second vein; SetSpawned(false) hides it, so only a reset can show
        // it again.
        foreach (GameObject mine in mines) Veins(mine)[1].SetSpawned(false);
        return mines;
    }

    /// <summary>
    /// Inactive children are included, so a hidden vein is still found and the indices stay stable.
    /// </summary>
    private static RandomSpawn[] Veins(GameObject mine) => mine.GetComponentsInChildren<RandomSpawn>(true);

    /// <summary>
    /// True only when the second vein of every mine is active.
    /// </summary>
    private static bool HiddenVeinShown(List<GameObject> mines) => mines.All(mine => Veins(mine)[1].gameObject.activeSelf);

    private static void PlayMornings(EnvMan envMan, int mornings)
    {
        for (int morning = 0; morning < mornings; morning++) envMan.OnMorning();
    }

    [Fact]
    public void MineLocations_JoinTheWorldWithTheirSpawnersCreatures()
    {
        _ = TestWorld.Scene;
        ZoneSystem.ZoneLocation[] locations = GameWorld.ZoneSystem.m_locations.ToArray();
        // Both locations must be present, in this order; the biome and altitude lists that follow
        // rely on the same order.
        Assert.Equal(new[] { "BMM_MithrilMine01", "BMM_MithrilMine02" }, locations.Select(l => l.m_prefab.name));
        Assert.Equal(new[] { Heightmap.Biome.DeepNorth, Heightmap.Biome.Plains }, locations.Select(l => l.m_biome));
        Assert.Equal(new[] { 150f, 1000f }, locations.Select(l => l.m_maxAltitude));
        Assert.All(locations, location =>
        {
            // Both mines share the OreMines group, must be at least 500 apart, lie between 500 and
            // 10000 from the centre, and sit no lower than 0.5.
            Assert.Equal(("OreMines", 500f, 500f, 10000f, 0.5f), (location.m_group, location.m_minDistanceFromSimilar, location.m_minDistance, location.m_maxDistance, location.m_minAltitude));
            Assert.True(location.m_slopeRotation && location.m_clearArea && location.m_enable);
        });
        // The creature names are read in location order, then in spawner order, with inactive
        // spawners included.
        Assert.Equal(new[] { "Wolf", "Fenring_Cultist", "Fenring", "Goblin", "GoblinShaman", "GoblinBrute" },
            locations.SelectMany(l => l.m_prefab.GetComponentsInChildren<CreatureSpawner>(true)).Select(s => s.m_creaturePrefab.name));
    }

    [Fact]
    public void MineVeins_DropMithrilOreAndStone()
    {
        MineRock[] rocks = GameWorld.ZoneSystem.m_locations.SelectMany(l => l.m_prefab.GetComponentsInChildren<MineRock>(true)).ToArray();
        // There are four rocks across both locations, counting inactive ones.
        Assert.Equal(4, rocks.Length);
        Assert.All(rocks, rock =>
        {
            Assert.Equal((6, 8), (rock.m_dropItems.m_dropMin, rock.m_dropItems.m_dropMax));
            // Ore has a weight of 0.85 against 1 for stone, and each break drops six to eight
            // items.
            Assert.Equal(new[] { ("BMM_MithrilOre", 0.85f), ("Stone", 1f) }, rock.m_dropItems.m_drops.Select(d => (d.m_item.name, d.m_weight)));
        });

        // Changed while the game runs, as the config manager or the server does.
        TestWorld.Entry("_mithrilMineDropMin").BoxedValue = 2;
        TestWorld.Entry("_mithrilMineDropMax").BoxedValue = 4;
        try
        {
            // The rocks collected before the change already report 2 to 4, so a new range reaches
            // rocks that are already built.
            Assert.All(rocks, rock => Assert.Equal((2, 4), (rock.m_dropItems.m_dropMin, rock.m_dropItems.m_dropMax)));
        }
        finally
        {
            // The values are restored in finally, so a failed check cannot leave the other facts
            // with a range of 2 to 4.
            TestWorld.Entry("_mithrilMineDropMin").BoxedValue = 6;
            TestWorld.Entry("_mithrilMineDropMax").BoxedValue = 8;
        }
    }

    [Fact]
    public void MorningOfAResetDay_DestroysLiveVeinsAndShowsHiddenOnes()
    {
        List<GameObject> mines = PlaceMinesWithAHiddenVein();
        EnvMan envMan = new GameObject("_EnvMan").AddComponent<EnvMan>();
        // Reset Day is 10 in the edited file, so after nine mornings the live vein still has its
        // rock and the hidden vein stays hidden.
        PlayMornings(envMan, 9);
        Assert.All(mines, mine => Assert.Single(Veins(mine)[0].GetComponentsInChildren<MineRock>(true)));
        Assert.False(HiddenVeinShown(mines));

        // The tenth morning is a reset day.
        PlayMornings(envMan, 1);
        Assert.All(mines, mine =>
        {
            Assert.Empty(Veins(mine)[0].GetComponentsInChildren<MineRock>(true));
            // Neither a MineRock nor a Destructible is left under the first vein.
            Assert.Empty(Veins(mine)[0].GetComponentsInChildren<Destructible>(true));
            // Ore Veins Spawn Chance 100 always shows the vein, with its rocks.
            Assert.True(Veins(mine)[1].gameObject.activeSelf);
            Assert.Equal(100f, Veins(mine)[1].m_chanceToSpawn);
            Assert.True(Veins(mine)[1].GetComponentsInChildren<MineRock>(false).Single().isActiveAndEnabled);
        });
    }

    [Fact]
    public void ResetDays_AreMultiplesOfResetDayUpTo1000_AndNoneWhileResetIsOff()
    {
        List<GameObject> mines = PlaceMinesWithAHiddenVein();
        EnvMan envMan = new GameObject("_EnvMan").AddComponent<EnvMan>();
        // After 999 mornings the vein is hidden again, so only morning 1000, a multiple of 10, can
        // show it.
        PlayMornings(envMan, 999);
        mines.ForEach(mine => Veins(mine)[1].SetSpawned(false));
        PlayMornings(envMan, 1);
        Assert.True(HiddenVeinShown(mines));

        mines.ForEach(mine => Veins(mine)[1].SetSpawned(false));
        // Ten more mornings, up to day 1010, must not reset, because only days up to 1000 count.
        PlayMornings(envMan, 10);
        Assert.False(HiddenVeinShown(mines));

        var enableReset = TestWorld.Entry("_enableReset");
        // Enum.ToObject builds a value of the entry's own enum type from 0, which BoxedValue
        // requires; 0 turns the reset off.
        enableReset.BoxedValue = Enum.ToObject(enableReset.SettingType, 0);
        try
        {
            // A new EnvMan starts counting mornings again, so its tenth morning would reset if
            // resets were on.
            PlayMornings(new GameObject("_EnvMan").AddComponent<EnvMan>(), 10);
            Assert.False(HiddenVeinShown(mines));
        }
        finally
        {
            enableReset.BoxedValue = Enum.ToObject(enableReset.SettingType, 1);
        }
    }

    [Fact]
    public void ConsoleCommand_ResetsOnAnyCaseAndTrailingSpaces_OtherInputFallsThrough()
    {
        List<GameObject> mines = PlaceMinesWithAHiddenVein();
        Terminal terminal = new GameObject("Console").AddComponent<Terminal>();
        // A leading space, an extra word and ordinary chat must not trigger the command, and each
        // one is echoed to the chat buffer unchanged.
        foreach (string input in new[] { " /mithrilmines reset", "/mithrilmines resetting", "hello" })
        {
            terminal.m_input.text = input;
            terminal.InputText();
            Assert.Equal(input, terminal.m_chatBuffer.Last());
        }
        Assert.False(HiddenVeinShown(mines));

        // Mixed case and trailing spaces are still accepted as the command.
        terminal.m_input.text = "/MithrilMines RESET   ";
        terminal.InputText();
        // Exactly one line follows the three earlier echoes, and it is the reply, so the command
        // itself is not echoed.
        Assert.Equal("Resetting mines.. Done!", Assert.Single(terminal.m_chatBuffer.Skip(3)));
        Assert.True(HiddenVeinShown(mines));
    }

    [Fact]
    public void ValidatingVegetationAgain_ReplacesTheDepositsWithoutDoubling()
    {
        _ = TestWorld.Scene;
        // Running validation again after the scene has woken must leave one entry per deposit,
        // three in all, replacing the entries rather than adding to them.
        GameWorld.ZoneSystem.ValidateVegetation();
        Assert.Equal(new[] { "BMM_MineRock_Mithril", "BMM_MineRock_Warpstone", "BMM_MineRock_Meteorite" }, GameWorld.ZoneSystem.m_vegetation.Select(v => v.m_prefab.name));
        ZoneSystem.ZoneVegetation warpstone = GameWorld.ZoneSystem.m_vegetation[1];
        // The warpstone deposit keeps its full settings, including a ground offset of -5 and a
        // group size of 1 to 3.
        Assert.Equal((3f, 5f, Heightmap.Biome.All, Heightmap.BiomeArea.Median, -5f, 1, 3, 666f),
            (warpstone.m_min, warpstone.m_max, warpstone.m_biome, warpstone.m_biomeArea, warpstone.m_groundOffset, warpstone.m_groupSizeMin, warpstone.m_groupSizeMax, warpstone.m_groupRadius));
    }
}
