// Small replacement for the ItemManager library: a mod's items join the game's ZNetScene and
// ObjectDB, each recipe becomes a game Recipe, and drops and trades join the creature's
// CharacterDrop and the trader's Trader. The library's per-item config entries are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    [Flags]
    public enum Configurability { Disabled = 0, Recipe = 1, Stats = 2 }

    public enum CraftingTable { Forge, Workbench, ArtisanTable }

    public enum Trader { None, Haldor }

    public class RequiredResourceList
    {
        public readonly List<(string itemName, int amount)> Requirements = new();

        public void Add(string itemName, int amount) => Requirements.Add((itemName, amount));
    }

    public class CraftingStationList
    {
        private static readonly Dictionary<CraftingTable, string> _stationPrefabs = new()
        {
            [CraftingTable.Forge] = "forge",
            [CraftingTable.Workbench] = "piece_workbench",
            [CraftingTable.ArtisanTable] = "piece_artisanstation"
        };

        public readonly List<(string stationPrefab, int level)> Stations = new();

        public void Add(CraftingTable table, int level) => Stations.Add((_stationPrefabs[table], level));

        public void Add(string customTable, int level) => Stations.Add((customTable, level));
    }

    public class ItemRecipe
    {
        public readonly RequiredResourceList RequiredItems = new();
        public readonly RequiredResourceList RequiredUpgradeItems = new();
        public readonly CraftingStationList Crafting = new();
        public int CraftAmount = 1;
    }

    public class Trade
    {
        public Trader Trader = Trader.None;
        public int Price;
        public int Stack = 1;
        public string RequiredGlobalKey = "";
    }

    public class DropTargets
    {
        public readonly List<(string creature, float chance, int min, int max, bool levelMultiplier)> Drops = new();

        public void Add(string creatureName, float chance, int min, int max, bool levelMultiplier) => Drops.Add((creatureName, chance, min, max, levelMultiplier));
    }

    [HarmonyPatch]
    public class Item
    {
        private static readonly List<Item> _items = new();

        public readonly GameObject Prefab;
        /// <summary>
        /// No code in this stub reads Configurable; in the library it selects which of the item's
        /// settings get config entries.
        /// </summary>
        public Configurability Configurable = Configurability.Recipe | Configurability.Stats;
        public readonly DropTargets DropsFrom = new();
        public readonly Trade Trade = new();
        // The item's own recipe is the one named "".
        private readonly Dictionary<string, ItemRecipe> _recipes = new();

        public Item(AssetBundle bundle, string prefabName)
        {
            Prefab = PrefabManager.RegisterPrefab(bundle, prefabName);
            _items.Add(this);
        }

        public ItemRecipe this[string recipeName] => _recipes.TryGetValue(recipeName, out ItemRecipe recipe) ? recipe : _recipes[recipeName] = new ItemRecipe();

        public CraftingStationList Crafting => this[""].Crafting;
        public RequiredResourceList RequiredItems => this[""].RequiredItems;
        public RequiredResourceList RequiredUpgradeItems => this[""].RequiredUpgradeItems;
        public int CraftAmount { get => this[""].CraftAmount; set => this[""].CraftAmount = value; }

        [HarmonyPrefix, HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static void AddToObjectDB(ObjectDB __instance)
        {
            ZNetScene scene = ZNetScene.instance;
            foreach (Item item in _items)
            {
                __instance.m_items.Add(item.Prefab);
                foreach (KeyValuePair<string, ItemRecipe> recipe in item._recipes)
                {
                    foreach ((string stationPrefab, int level) in recipe.Value.Crafting.Stations)
                    {
                        __instance.m_recipes.Add(item.CreateRecipe(scene, recipe.Key, recipe.Value, stationPrefab, level));
                    }
                }
                foreach ((string creature, float chance, int min, int max, bool levelMultiplier) in item.DropsFrom.Drops)
                {
                    scene.GetPrefab(creature).GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop
                    {
                        m_prefab = item.Prefab,
                        m_chance = chance,
                        m_amountMin = min,
                        m_amountMax = max,
                        m_levelMultiplier = levelMultiplier
                    });
                }
                if (item.Trade.Trader != Trader.None)
                {
                    scene.GetPrefab(item.Trade.Trader.ToString()).GetComponent<global::Trader>().m_items.Add(new global::Trader.TradeItem
                    {
                        m_prefab = item.Prefab.GetComponent<ItemDrop>(),
                        m_price = item.Trade.Price,
                        m_stack = item.Trade.Stack,
                        m_requiredGlobalKey = item.Trade.RequiredGlobalKey
                    });
                }
            }
        }

        private Recipe CreateRecipe(ZNetScene scene, string recipeName, ItemRecipe itemRecipe, string stationPrefab, int level)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + Prefab.name + (recipeName == "" ? "" : "_" + recipeName);
            recipe.m_item = Prefab.GetComponent<ItemDrop>();
            recipe.m_amount = itemRecipe.CraftAmount;
            GameObject station = scene.GetPrefab(stationPrefab);
            // A recipe whose station prefab doesn't exist can't be crafted anywhere.
            recipe.m_enabled = station != null;
            recipe.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
            recipe.m_minStationLevel = level;
            recipe.m_resources = itemRecipe.RequiredItems.Requirements.Concat(itemRecipe.RequiredUpgradeItems.Requirements)
                .Select(requirement => requirement.itemName).Distinct()
                .Select(itemName => new Piece.Requirement
                {
                    m_resItem = scene.GetPrefab(itemName).GetComponent<ItemDrop>(),
                    m_amount = itemRecipe.RequiredItems.Requirements.Where(r => r.itemName == itemName).Sum(r => r.amount),
                    m_amountPerLevel = itemRecipe.RequiredUpgradeItems.Requirements.Where(r => r.itemName == itemName).Sum(r => r.amount)
                })
                .ToArray();
            return recipe;
        }
    }

    [HarmonyPatch]
    public static class PrefabManager
    {
        private static readonly List<GameObject> _prefabs = new();

        public static GameObject RegisterPrefab(AssetBundle assets, string prefabName)
        {
            GameObject prefab = assets.LoadAsset<GameObject>(prefabName);
            _prefabs.Add(prefab);
            return prefab;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static void AddToZNetScene(ZNetScene __instance) => __instance.m_prefabs.AddRange(_prefabs);
    }
}
