// Small replacement for the PieceManager library: a mod's build piece joins the game's ZNetScene
// and the hammer's build table, with its station, category and requirements.
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace PieceManager
{
    /// <summary>
    /// Only Workbench is offered here, while the library's CraftingTable also names other stations
    /// such as Forge.
    /// </summary>
    public enum CraftingTable { Workbench }

    public enum BuildPieceCategory { Misc = (int)Piece.PieceCategory.Misc }

    public class PieceSetting<T>
    {
        public T Value;

        public void Set(T value) => Value = value;
    }

    public class RequiredResourcesList
    {
        public readonly List<(string itemName, int amount, bool recover)> Requirements = new();

        public void Add(string itemName, int amount, bool recover) => Requirements.Add((itemName, amount, recover));
    }

    public struct SpecialProperties
    {
        public bool AdminOnly;
        public bool NoConfig;
    }

    [HarmonyPatch]
    public class BuildPiece
    {
        private static readonly List<BuildPiece> _pieces = new();
        private static readonly Dictionary<CraftingTable, string> _stationPrefabs = new() { [CraftingTable.Workbench] = "piece_workbench" };

        public readonly GameObject Prefab;
        public readonly PieceSetting<CraftingTable> Crafting = new();
        public readonly PieceSetting<BuildPieceCategory> Category = new();
        public readonly RequiredResourcesList RequiredItems = new();
        /// <summary>
        /// This stub stores SpecialProperties but never reads it, so AdminOnly doesn't limit who
        /// can build the piece, as it does in the library.
        /// </summary>
        public SpecialProperties SpecialProperties;

        public BuildPiece(AssetBundle bundle, string prefabName)
        {
            Prefab = bundle.LoadAsset<GameObject>(prefabName);
            _pieces.Add(this);
        }

        [HarmonyPrefix, HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static void AddToZNetScene(ZNetScene __instance) => __instance.m_prefabs.AddRange(_pieces.Select(piece => piece.Prefab));

        [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static void AddToHammer(ZNetScene __instance)
        {
            PieceTable hammerTable = __instance.GetPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            foreach (BuildPiece buildPiece in _pieces)
            {
                Piece piece = buildPiece.Prefab.GetComponent<Piece>();
                piece.m_craftingStation = __instance.GetPrefab(_stationPrefabs[buildPiece.Crafting.Value]).GetComponent<CraftingStation>();
                piece.m_category = (Piece.PieceCategory)buildPiece.Category.Value;
                piece.m_resources = buildPiece.RequiredItems.Requirements.Select(requirement => new Piece.Requirement
                {
                    m_resItem = __instance.GetPrefab(requirement.itemName).GetComponent<ItemDrop>(),
                    m_amount = requirement.amount,
                    m_recover = requirement.recover
                }).ToArray();
                hammerTable.m_pieces.Add(buildPiece.Prefab);
            }
        }
    }
}
