// Small replacement for the LocationManager library: a mod's location prefab joins the game's
// world locations with its settings, and named creature spawners in it get their creatures.
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LocationManager
{
    public enum Rotation { Fixed, Slope }

    public struct Range
    {
        public float min;
        public float max;

        public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [HarmonyPatch]
    public class Location
    {
        // The library's own per-location config entries are not rebuilt; the flag is kept.
        public static bool ConfigurationEnabled = true;

        private static readonly List<Location> _registeredLocations = new();

        public readonly GameObject Prefab;
        public bool CanSpawn = true;
        public bool ClearArea;
        public Heightmap.Biome Biome = Heightmap.Biome.Meadows;
        public Heightmap.BiomeArea SpawnArea = Heightmap.BiomeArea.Everything;
        public int Count = 1;
        public string GroupName = "";
        public float MinimumDistanceFromGroup;
        public Rotation Rotation = Rotation.Fixed;
        public Range HeightDelta = new(0, 2);
        public Range ForestThreshold = new(0, 1);
        public Range SpawnAltitude = new(-1000, 1000);
        public Range SpawnDistance = new(0, 10000);
        // Spawner child name to the creature prefab it spawns.
        public readonly Dictionary<string, string> CreatureSpawner = new();

        public Location(GameObject location)
        {
            Prefab = location;
            _registeredLocations.Add(this);
        }

        [HarmonyPrefix, HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.SetupLocations))]
        private static void AddLocations(ZoneSystem __instance)
        {
            foreach (Location location in _registeredLocations)
            {
                __instance.m_locations.Add(new ZoneSystem.ZoneLocation
                {
                    m_prefab = location.Prefab,
                    m_enable = location.CanSpawn,
                    m_biome = location.Biome,
                    m_biomeArea = location.SpawnArea,
                    m_quantity = location.Count,
                    m_group = location.GroupName,
                    m_minDistanceFromSimilar = location.MinimumDistanceFromGroup,
                    m_slopeRotation = location.Rotation == Rotation.Slope,
                    m_minTerrainDelta = location.HeightDelta.min,
                    m_maxTerrainDelta = location.HeightDelta.max,
                    m_forestTresholdMin = location.ForestThreshold.min,
                    m_forestTresholdMax = location.ForestThreshold.max,
                    m_minAltitude = location.SpawnAltitude.min,
                    m_maxAltitude = location.SpawnAltitude.max,
                    m_minDistance = location.SpawnDistance.min,
                    m_maxDistance = location.SpawnDistance.max,
                    m_clearArea = location.ClearArea
                });
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static void AssignCreatures(ZNetScene __instance)
        {
            foreach (Location location in _registeredLocations)
            {
                foreach (global::CreatureSpawner spawner in location.Prefab.GetComponentsInChildren<global::CreatureSpawner>(true))
                {
                    if (location.CreatureSpawner.TryGetValue(spawner.name, out string creature)) spawner.m_creaturePrefab = __instance.GetPrefab(creature);
                }
            }
        }

        public static class PrefabManager
        {
            private static readonly Dictionary<string, AssetBundle> _bundles = new();

            // Loads the bundle embedded in the mod as <assembly>.assets.<fileName>, once.
            public static AssetBundle RegisterAssetBundle(string fileName)
            {
                if (_bundles.TryGetValue(fileName, out AssetBundle bundle)) return bundle;
                Assembly assembly = Assembly.GetExecutingAssembly();
                bundle = AssetBundle.LoadFromStream(assembly.GetManifestResourceStream(assembly.GetName().Name + ".assets." + fileName));
                _bundles[fileName] = bundle;
                return bundle;
            }
        }
    }
}
