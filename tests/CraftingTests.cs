/*
 * Checks that the plug-in's items, recipes, build pieces, tool tables, boss drop and trade entry
 * are registered in the game's databases once the shared test scene has woken. Most facts first
 * read TestWorld.Scene so that its static setup runs, then look up ObjectDB entries and prefabs by
 * name. RecipesFor filters the recipe list by item name, so a fact can tell no recipe, one recipe
 * and several recipes apart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CraftingTests
{
    /// <summary>
    /// Returns every recipe whose item prefab has the given name: an empty array means the item has
    /// no recipe, and two entries mean two recipes make it.
    /// </summary>
    private static Recipe[] RecipesFor(string item) => GameWorld.ObjectDB.m_recipes.Where(r => r.m_item.name == item).ToArray();

    [Fact]
    public void Items_JoinObjectDBWithTheirRecipes()
    {
        // Reading the scene runs TestWorld's static constructor, which loads the plug-in and wakes
        // the scenes, before ObjectDB is inspected.
        _ = TestWorld.Scene;
        Assert.Contains(GameWorld.ObjectDB.m_items, item => item.name == "BMM_MithrilCoins");

        // Assert.Single fails unless there is exactly one recipe, and it returns that recipe so
        // the later lines can read its fields.
        Recipe coins = Assert.Single(RecipesFor("BMM_MithrilCoins"));
        Assert.Equal(10, coins.m_amount);
        Assert.Equal("forge", coins.m_craftingStation.name);
        Assert.Equal(1, coins.m_minStationLevel);
        // The coins must have exactly one requirement, and it must be the mithril bar.
        Assert.Equal("BMM_Mithril", Assert.Single(coins.m_resources).m_resItem.name);

        Recipe axe = Assert.Single(RecipesFor("BMM_MithrilAxe"));
        Assert.Equal(4, axe.m_minStationLevel);
        Assert.Equal("piece_artisanstation", Assert.Single(RecipesFor("BMM_DvergrBelt")).m_craftingStation.name);

        Piece.Requirement mithril = Assert.Single(RecipesFor("BMM_MithrilGreatSword")).m_resources.Single(r => r.m_resItem.name == "BMM_Mithril");
        // The tuple checks the base amount of 35 and the per-level amount of 17 in one assertion,
        // so a failure shows both values.
        Assert.Equal((35, 17), (mithril.m_amount, mithril.m_amountPerLevel));

        // The ore has no recipe, while the bone powder has exactly two.
        Assert.Empty(RecipesFor("BMM_MithrilOre"));
        Assert.Equal(2, RecipesFor("BMM_CorpseBonePowder").Length);
    }

    [Fact]
    public void ChitinPowderRecipe_IsDisabledWhileItsStationIsMissing()
    {
        _ = TestWorld.Scene;
        Recipe[] powder = RecipesFor("BMM_CorpseBonePowder");
        // The two powder recipes are told apart by the item of their first requirement, so each
        // recipe must list that item first.
        Recipe bone = powder.Single(r => r.m_resources[0].m_resItem.name == "BoneFragments");
        Recipe chitin = powder.Single(r => r.m_resources[0].m_resItem.name == "Chitin");
        Assert.True(bone.m_enabled);
        Assert.Equal("piece_workbench", bone.m_craftingStation.name);
        Assert.False(chitin.m_enabled);
        // The check uses == rather than Assert.Null, so it goes through UnityEngine.Object's
        // equality operator.
        Assert.True(chitin.m_craftingStation == null);
        Assert.Equal(2, chitin.m_amount);
    }

    [Fact]
    public void Stacks_AreInTheHammerTable()
    {
        GameObject[] pieces = GameWorld.Shared("Hammer").m_buildPieces.m_pieces.ToArray();
        // The three stacks must appear in this exact order, because Assert.Equal compares the two
        // sequences element by element.
        Assert.Equal(new[] { "BMM_MithrilStack", "BMM_MeteoriteStack", "BMM_WarpstoneStack" }, pieces.Select(p => p.name));
        Assert.All(pieces.Select(p => p.GetComponent<Piece>()), piece =>
        {
            Assert.Equal("piece_workbench", piece.m_craftingStation.name);
            Assert.Equal(Piece.PieceCategory.Misc, piece.m_category);
            Piece.Requirement metal = Assert.Single(piece.m_resources);
            // Each stack costs 30 of a single metal, and that metal is recovered when the piece is
            // removed.
            Assert.Equal((30, true), (metal.m_amount, metal.m_recover));
        });
    }

    [Fact]
    public void MithrilTools_UseTheGameTablesAndTerrainPrefab()
    {
        Assert.Equal("_CultivatorPieceTable", GameWorld.Shared("BMM_MithrilCultivator").m_buildPieces.name);
        Assert.Equal("_HammerPieceTable", GameWorld.Shared("BMM_MithrilHammer").m_buildPieces.name);
        Assert.Equal("_HoePieceTable", GameWorld.Shared("BMM_MithrilHoe").m_buildPieces.name);
        // Assert.Same requires the mithril pickaxe to hold the same terrain-hit object as the
        // black metal pickaxe, not just an equal one.
        Assert.Same(GameWorld.Shared("PickaxeBlackMetal").m_spawnOnHitTerrain, GameWorld.Shared("BMM_MithrilPickaxe").m_spawnOnHitTerrain);
    }

    [Fact]
    public void GoldenWishbone_DropsFromEikthyrAndIsSoldByHaldor()
    {
        CharacterDrop.Drop drop = Assert.Single(TestWorld.Scene.GetPrefab("Eikthyr").GetComponent<CharacterDrop>().m_drops);
        // A chance of 1 with an amount range of 1 to 1 means exactly one wishbone drops on every
        // kill, and the creature's level does not scale the drop.
        Assert.Equal(("BMM_GoldenWishbone", 1f, 1, 1, false), (drop.m_prefab.name, drop.m_chance, drop.m_amountMin, drop.m_amountMax, drop.m_levelMultiplier));
        Trader.TradeItem trade = Assert.Single(TestWorld.Scene.GetPrefab("Haldor").GetComponent<Trader>().m_items);
        // Haldor sells one wishbone for 2500, and only after the global key for Eikthyr's defeat
        // is set.
        Assert.Equal(("BMM_GoldenWishbone", 2500, 1, "defeated_eikthyr"), (trade.m_prefab.name, trade.m_price, trade.m_stack, trade.m_requiredGlobalKey));
    }
}
