/*
 * Registers a mod with BepInEx. It adds two mine locations with creature spawners, plus items,
 * build pieces and effect prefabs, all loaded from one asset bundle. Its settings are bound
 * through a helper that also registers each one with ServerSync. Awake fills the static config
 * entries and prefab fields first and applies the Harmony patches last. The patches read those
 * fields later: on scene wake they set up smelting, mine drops and tool piece tables. They also
 * reset mine contents on certain mornings or on a console command, add the three ore deposits as
 * world vegetation, and add flat eitr to the food total while certain status effects are active.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using ItemManager;
using LocationManager;
using ServerSync;
using System.Reflection;
using MithrilMine.Functions;
using JetBrains.Annotations;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System.Diagnostics;

namespace MithrilMine 
{
    /// <summary>
    /// BepInEx loads this class as the plugin under modGUID. The same GUID also names the Harmony
    /// instance and the ConfigSync channel below.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        
        /// <summary>
        /// The GUID serves three roles: the BepInEx plugin id, the Harmony patch owner and the
        /// ServerSync identity. Changing it changes all three at once.
        /// </summary>
        private const string modGUID = "seltetor.MithrilMine";
        /// <summary>
        /// Besides being the display name, ResetMines and DestroyAllVeins use this text as a
        /// filter. They only touch locations whose object name contains it, which the mine prefabs
        /// loaded in Awake (BMM_MithrilMine01 and BMM_MithrilMine02) do.
        /// </summary>
        public const string modName = "MithrilMine";
        public const string modAuthor = "seltetor";
        /// <summary>
        /// Given to ServerSync as both the current and the minimum required version, so a peer
        /// reporting an older version does not meet the minimum.
        /// </summary>
        public const string modVersion = "420.101.5";
        public const string modLink = "";

        /// <summary>
        /// Patches are applied only at the end of Awake, after every static field that the patches
        /// read has been filled.
        /// </summary>
        private static readonly Harmony _harmony = new(modGUID);

        /// <summary>
        /// Every entry bound through config() is added to this ConfigSync. Because ModRequired is
        /// set, ServerSync treats the mod as required on both sides.
        /// </summary>
        private static readonly ConfigSync _configSync = new(modGUID) { DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion, ModRequired = true };

        /// <summary>
        /// Stored in the config file as On or Off. OnMorning only checks for Off, so any other
        /// value counts as enabled.
        /// </summary>
        private enum Toggle { On = 1, Off = 0
        }

        /// <summary>
        /// Handed to ServerSync as the locking entry, which decides whether synced values may be
        /// edited locally.
        /// </summary>
        private static ConfigEntry<Toggle> _serverConfigLocked = null!;
        /// <summary>
        /// The reset period in in-game days, limited to 1..200. OnMorning resets on its multiples.
        /// </summary>
        private static ConfigEntry<int> _resetDay = null!;
        /// <summary>
        /// Only the morning reset checks this. The console command resets regardless.
        /// </summary>
        private static ConfigEntry<Toggle> _enableReset = null!;
        /// <summary>
        /// A percentage, limited to 1..100. ResetMines copies it into every RandomSpawn it resets
        /// and rolls against it.
        /// </summary>
        private static ConfigEntry<float> _oreSpawnChance = null!;
        /// <summary>
        /// Becomes m_dropMin of every MineRock in both mine prefabs. InitMine applies it and
        /// reapplies it whenever it changes.
        /// </summary>
        private static ConfigEntry<int> _mithrilMineDropMin = null!;
        /// <summary>
        /// Becomes m_dropMax of the same MineRocks and is kept up to date the same way as the
        /// minimum.
        /// </summary>
        private static ConfigEntry<int> _mithrilMineDropMax = null!;
        /// <summary>
        /// Read only once, in Awake, as the Count of each of the two mine locations. Each location
        /// gets the full count on its own, and later changes do not reach them.
        /// </summary>
        private static ConfigEntry<int> _mithrilMineMaxCount = null!;
        /// <summary>
        /// The flat eitr bonus of the eitr earring. It is fed to the earring's status effect and
        /// also added in the GetTotalFoodValue postfix.
        /// </summary>
        private static ConfigEntry<float> _eitr = null!;
        /// <summary>
        /// The seven mithril deposit settings are read every time ValidateVegetation runs, not only
        /// at startup.
        /// </summary>
        private static ConfigEntry<int> _mithrilDepositMin = null!;
        private static ConfigEntry<int> _mithrilDepositMax = null!;
        private static ConfigEntry<Heightmap.Biome> _mithrilDepositBiome = null!;
        private static ConfigEntry<float> _mithrilDepositGroundOffset = null!;
        private static ConfigEntry<int> _mithrilDepositGroupSizeMin = null!;
        private static ConfigEntry<int> _mithrilDepositGroupSizeMax = null!;
        private static ConfigEntry<float> _mithrilDepositGroupRadius = null!;

        /// <summary>
        /// The warpstone deposit settings, read the same way as the mithril ones.
        /// </summary>
        private static ConfigEntry<int> _warpstoneDepositMin = null!;
        private static ConfigEntry<int> _warpstoneDepositMax = null!;
        private static ConfigEntry<Heightmap.Biome> _warpstoneDepositBiome = null!;
        private static ConfigEntry<float> _warpstoneDepositGroundOffset = null!;
        private static ConfigEntry<int> _warpstoneDepositGroupSizeMin = null!;
        private static ConfigEntry<int> _warpstoneDepositGroupSizeMax = null!;
        private static ConfigEntry<float> _warpstoneDepositGroupRadius = null!;

        /// <summary>
        /// The meteorite deposit settings, read the same way as the mithril ones.
        /// </summary>
        private static ConfigEntry<int> _meteoriteDepositMin = null!;
        private static ConfigEntry<int> _meteoriteDepositMax = null!;
        private static ConfigEntry<Heightmap.Biome> _meteoriteDepositBiome = null!;
        private static ConfigEntry<float> _meteoriteDepositGroundOffset = null!;
        private static ConfigEntry<int> _meteoriteDepositGroupSizeMin = null!;
        private static ConfigEntry<int> _meteoriteDepositGroupSizeMax = null!;
        private static ConfigEntry<float> _meteoriteDepositGroupRadius = null!;

        /// <summary>
        /// Written into the Dvergr belt's m_eitrRegenModifier by DvergrBelt, which also follows
        /// later changes.
        /// </summary>
        public static ConfigEntry<float> _dvergrBeltEitrRegen = null!;
        /// <summary>
        /// The flat eitr bonus of the eitr belt. Like the earring, it feeds both the status effect
        /// and the food postfix.
        /// </summary>
        public static ConfigEntry<float> _eitrBeltEitrBonus = null!;
        /// <summary>
        /// Copied once, in Awake, into the belt effect's m_skillLevelModifier. Changes after
        /// startup do not reach the effect.
        /// </summary>
        public static ConfigEntry<float> _elementalistBeltSkillBonus = null!;
        /// <summary>
        /// Copied once in Awake. It is used as the damage modifier directly and divided by 10 for
        /// each elemental percentage.
        /// </summary>
        public static ConfigEntry<float> _hogwartsBeltDmgMultiplier = null!;
        /// <summary>
        /// Copied once, in Awake, into the necromancer belt effect's skill modifier.
        /// </summary>
        public static ConfigEntry<float> _necromancerBeltSkillBonus = null!;

        /// <summary>
        /// The one bundle every location, item, piece and effect prefab in this plugin is loaded
        /// from. It is registered before the first asset is loaded.
        /// </summary>
        private static AssetBundle _mithrilBundle = null!;
        /// <summary>
        /// The two mine prefabs are kept so that InitMine can rewrite the drop tables of their
        /// MineRock children after the scene wakes.
        /// </summary>
        private static GameObject _mithrilMine01 = null!;
        private static GameObject _mithrilMine02 = null!;
        /// <summary>
        /// The deposit prefabs are kept for use as the m_prefab of the vegetation entries built in
        /// ValidateVegetation.
        /// </summary>
        private static GameObject _mithrilDeposit = null!;
        private static GameObject _warpstoneDeposit = null!;
        private static GameObject _meteoriteDeposit = null!;

        /// <summary>
        /// Binds one setting and registers it with ServerSync. A sync tag is appended to the
        /// description shown in the file, and the acceptable range and tags are kept. For example,
        /// "Minimum drops from coal deposits." becomes "Minimum drops from coal deposits. [Synced
        /// with Server]". Every call in this file leaves synchronizedConfig at true.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedConfig = true)
        {
            ConfigDescription extendedDescription = new ConfigDescription(description.Description + (synchronizedConfig ? " [Synced with Server]" : " [Not Synced with Server]"), description.AcceptableValues, description.Tags);
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);
            // The returned wrapper is used only to set the sync flag. Callers keep the plain
            // ConfigEntry, whose Value ServerSync overwrites when the server sends its values.
            SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedConfig;

            return configEntry;
        }

        /// <summary>
        /// The order of steps matters here. Settings are bound first, because the location counts,
        /// item effects and belt values below read them. The bundle is registered before anything
        /// is loaded from it. The config file is written once near the end, and Harmony patches go
        /// on last.
        /// </summary>
        public void Awake()
        {
            LocalizationManager.Localizer.Load();

            // Auto-save is off so that each Bind does not rewrite the file. It is turned back on,
            // with a single Save, after all entries exist.
            Config.SaveOnConfigSet = false;

            _serverConfigLocked = config("1- ServerSync", "Lock Configuration", Toggle.On, new ConfigDescription("If On, the configuration is locked and can be changed by server admins only."));
            // The lock entry is created first and registered as the locking entry before the other
            // settings are bound.
            _configSync.AddLockingConfigEntry(_serverConfigLocked);

            _enableReset = config("2- General", "Enable Mine Reset", Toggle.On, new ConfigDescription("If On, mines contents will be reset according to Reset Day value."));
            // AcceptableValueRange keeps the period at 1 or more, so the division in OnMorning
            // never divides by zero.
            _resetDay = config("2- General", "Reset Day", 15, new ConfigDescription("How many in-game days needed to reset the content of the mine.", new AcceptableValueRange<int>(1, 200)));
            _oreSpawnChance = config("2- General", "Ore Veins Spawn Chance", 50f, new ConfigDescription("Percentage chance that the ore veins will spawn upon mine generation and reset.", new AcceptableValueRange<float>(1f, 100f)));
            _mithrilMineDropMin = config("3- OreDeposits Drop Settings", "CoalMine DropMin", 6, new ConfigDescription("Minimum drops from coal deposits.", new AcceptableValueRange<int>(1, 10)));
            _mithrilMineDropMax = config("3- OreDeposits Drop Settings", "CoalMine DropMax", 8, new ConfigDescription("Maximum drops from coal deposits.", new AcceptableValueRange<int>(1, 15)));
            _mithrilMineMaxCount = config("2- General", "Mine Max Count", 50, new ConfigDescription("Maximum number of mines to be spawned per biome.", new AcceptableValueRange<int>(1, 100)));

            // Must run before any LoadAsset or Item/BuildPiece constructor below, since those all
            // read from this bundle.
            _mithrilBundle = LocationManager.Location.PrefabManager.RegisterAssetBundle("mithrilbundle");

            _eitr = config("2- General", "Earrings Eitr", 34f, new ConfigDescription("Additional eitr given to player when equip.", new AcceptableValueRange<float>(1f, 100f)));

            _mithrilDepositMin = config("3- Mithril Deposit", "Minimum", 3, new ConfigDescription("Minimum amount of mithril deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _mithrilDepositMax = config("3- Mithril Deposit", "Maximum", 5, new ConfigDescription("Maximum amount of mithril deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _mithrilDepositBiome = config("3- Mithril Deposit", "Biome", Heightmap.Biome.All, new ConfigDescription("Which biome does mithril deposits spawns to."));
            _mithrilDepositGroundOffset = config("3- Mithril Deposit", "Ground Offset", -5f, new ConfigDescription("How deep the mithril deposit will be spawned.", new AcceptableValueRange<float>(-5f, 0f)));
            _mithrilDepositGroupSizeMin = config("3- Mithril Deposit", "Group Size Min", 1, new ConfigDescription("Minimum amount of mithril deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _mithrilDepositGroupSizeMax = config("3- Mithril Deposit", "Group Size Max", 3, new ConfigDescription("Maximum amount of mithril deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _mithrilDepositGroupRadius = config("3- Mithril Deposit", "Group Radius", 666f, new ConfigDescription("How far each group will be spawned.", new AcceptableValueRange<float>(1f, 1000f)));

            _warpstoneDepositMin = config("4- Warpstone Deposit", "Minimum", 3, new ConfigDescription("Minimum amount of warpstone deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _warpstoneDepositMax = config("4- Warpstone Deposit", "Maximum", 5, new ConfigDescription("Maximum amount of warpstone deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _warpstoneDepositBiome = config("4- Warpstone Deposit", "Biome", Heightmap.Biome.All, new ConfigDescription("Which biome does warpstone deposits spawns to."));
            _warpstoneDepositGroundOffset = config("4- Warpstone Deposit", "Ground Offset", -5f, new ConfigDescription("How deep the warpstone deposit will be spawned.", new AcceptableValueRange<float>(-5f, 0f)));
            _warpstoneDepositGroupSizeMin = config("4- Warpstone Deposit", "Group Size Min", 1, new ConfigDescription("Minimum amount of warpstone deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _warpstoneDepositGroupSizeMax = config("4- Warpstone Deposit", "Group Size Max", 3, new ConfigDescription("Maximum amount of warpstone deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _warpstoneDepositGroupRadius = config("4- Warpstone Deposit", "Group Radius", 666f, new ConfigDescription("How far each group will be spawned.", new AcceptableValueRange<float>(1f, 1000f)));

            _meteoriteDepositMin = config("5- Meteorite Deposit", "Minimum", 3, new ConfigDescription("Minimum amount of meteorite deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _meteoriteDepositMax = config("5- Meteorite Deposit", "Maximum", 5, new ConfigDescription("Maximum amount of meteorite deposit to be spawned.", new AcceptableValueRange<int>(1, 20)));
            _meteoriteDepositBiome = config("5- Meteorite Deposit", "Biome", Heightmap.Biome.All, new ConfigDescription("Which biome does meteorite deposits spawns to."));
            _meteoriteDepositGroundOffset = config("5- Meteorite Deposit", "Ground Offset", -5f, new ConfigDescription("How deep the meteorite deposit will be spawned.", new AcceptableValueRange<float>(-5f, 0f)));
            _meteoriteDepositGroupSizeMin = config("5- Meteorite Deposit", "Group Size Min", 1, new ConfigDescription("Minimum amount of meteorite deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _meteoriteDepositGroupSizeMax = config("5- Meteorite Deposit", "Group Size Max", 3, new ConfigDescription("Maximum amount of meteorite deposit to be spawned in a group.", new AcceptableValueRange<int>(1, 10)));
            _meteoriteDepositGroupRadius = config("5- Meteorite Deposit", "Group Radius", 666f, new ConfigDescription("How far each group will be spawned.", new AcceptableValueRange<float>(1f, 1000f)));
            
            _dvergrBeltEitrRegen = config("6- Belts", "Dvergr Belt Eitr Regen", 1f, new ConfigDescription("Dvergr belt eitr regen bonus.", new AcceptableValueRange<float>(0f, 2f)));
            _eitrBeltEitrBonus = config("6- Belts", "Eitr Belt Eitr Bonus", 72f, new ConfigDescription("Eitr belt eitr bonus.", new AcceptableValueRange<float>(0f, 200f)));
            _elementalistBeltSkillBonus = config("6- Belts", "Elementalist Belt Skill Bonus", 30f, new ConfigDescription("Skill bonus added to ElementalMagic skill level.", new AcceptableValueRange<float>(1f, 50f)));
            _hogwartsBeltDmgMultiplier = config("6- Belts", "Hogwarts Belt Damage Multiplier", 3f, new ConfigDescription("Hogwarts belt elemental damage multiplier.", new AcceptableValueRange<float>(0.1f, 5f)));
            _necromancerBeltSkillBonus = config("6- Belts", "Necromancer Belt Skill Bonus", 30f, new ConfigDescription("Skill bonus added to BloodMagic skill level.", new AcceptableValueRange<float>(1f, 50f)));

            // Turns off LocationManager's own per-location configuration. The spawn rules below
            // come only from the literals and Mine Max Count.
            LocationManager.Location.ConfigurationEnabled = false;

            // Northern mine: placed only in the DeepNorth biome, on terrain with up to 40 height
            // difference and altitude 0.5 to 150. It stays 500 to 10000 units from the world
            // centre.
            _mithrilMine01 = _mithrilBundle.LoadAsset<GameObject>("BMM_MithrilMine01");
            // Both mines share the group name OreMines. With MinimumDistanceFromGroup at 500,
            // members of that group, from either mine, keep at least that distance from one
            // another.
            LocationManager.Location MithrilMine01 = new LocationManager.Location(_mithrilMine01)
            {
                CanSpawn = true,
                ClearArea = true,
                Biome = Heightmap.Biome.DeepNorth,
                SpawnArea = Heightmap.BiomeArea.Everything,
                Count = _mithrilMineMaxCount.Value,
                GroupName = "OreMines",
                MinimumDistanceFromGroup = 500,
                Rotation = Rotation.Slope,
                HeightDelta = new Range(0, 40),
                ForestThreshold = new Range(0, 1),
                SpawnAltitude = new Range(0.5f, 150),
                SpawnDistance = new Range(500, 10000)
                
            };
            ShaderReplacer.Replace(_mithrilMine01);
            // Each Add maps the name of a spawner object inside the mine prefab to the creature
            // prefab it should spawn. A name that does not match a child of the prefab gets no
            // creature assigned.
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (1)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (2)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (3)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (4)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (5)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (6)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (7)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (8)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (9)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (10)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (11)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (12)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (13)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (14)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (15)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (16)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (17)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (18)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (19)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (20)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (21)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (22)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (23)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (24)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (25)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (26)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (27)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (28)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (29)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (30)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (31)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (32)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (33)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (34)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (35)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (36)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (37)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (38)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (39)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (40)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (41)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (42)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (43)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (44)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (45)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (46)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (47)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (48)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (49)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (50)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (51)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (52)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (54)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (55)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (56)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (57)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (58)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (59)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (60)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (61)", "Wolf");
            MithrilMine01.CreatureSpawner.Add("Spawner_Ulv (62)", "Wolf");
            // Cultist spawners are listed separately from the wolf spawners, and the exterior
            // spawners follow after them.
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (1)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (2)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (3)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (4)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (5)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (6)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (7)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (8)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (9)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (10)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (11)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (12)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (13)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (14)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("Spawner_Cultist (15)", "Fenring_Cultist");
            // Exterior spawners, by their names, sit on the outside of the mine and are registered
            // the same way as the inner ones.
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Fenring", "Fenring");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Fenring (1)", "Fenring");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Fenring (2)", "Fenring");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Fenring (3)", "Fenring");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Fenring (4)", "Fenring");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Cultist", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Cultist (1)", "Fenring_Cultist");
            MithrilMine01.CreatureSpawner.Add("ExteriorSpawner_Cultist (2)", "Fenring_Cultist");

            // Plains mine: same rules as the northern one except the biome, and it allows
            // altitudes up to 1000.
            _mithrilMine02 = _mithrilBundle.LoadAsset<GameObject>("BMM_MithrilMine02");
            LocationManager.Location MithrilMine02 = new LocationManager.Location(_mithrilMine02)
            {
                CanSpawn = true,
                ClearArea = true,
                Biome = Heightmap.Biome.Plains,
                SpawnArea = Heightmap.BiomeArea.Everything,
                Count = _mithrilMineMaxCount.Value,
                GroupName = "OreMines",
                MinimumDistanceFromGroup = 500,
                Rotation = Rotation.Slope,
                HeightDelta = new Range(0, 40),
                ForestThreshold = new Range(0, 1),
                SpawnAltitude = new Range(0.5f, 1000),
                SpawnDistance = new Range(500, 10000)
            };
            ShaderReplacer.Replace(_mithrilMine02);
            // Goblins, shamans and exterior goblin and brute spawners for the Plains mine, mapped
            // by object name as above.
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (1)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (2)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (3)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (4)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (5)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (6)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (7)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (8)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (9)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (10)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (11)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (12)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (13)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (14)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (15)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (16)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (17)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (18)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (19)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (20)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (21)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (22)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (23)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (24)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (25)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (26)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (27)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (28)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (29)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (30)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (31)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (32)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (33)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (34)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (35)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (36)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (37)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (38)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (39)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (40)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (41)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (42)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (43)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (44)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (45)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (46)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (47)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (48)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (49)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (50)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (51)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (52)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (53)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (54)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (55)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (56)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (57)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (58)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (59)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_Goblin (60)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (1)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (2)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (3)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (4)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (5)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (6)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (7)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (8)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (9)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (10)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (11)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (12)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (13)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (14)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("Spawner_GoblinShaman (15)", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_Goblin", "Goblin");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_Goblin (1)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_Goblin (2)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_Goblin (3)", "Goblin");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_GoblinBrute", "GoblinBrute");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_GoblinBrute (1)", "GoblinBrute");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_GoblinShaman", "GoblinShaman");
            MithrilMine02.CreatureSpawner.Add("ExteriorSpawner_GoblinShaman (1)", "GoblinShaman");

            #region mithril

            // Smelted mithril has no recipe. It comes from the smelter conversion added in the
            // ZNetScene.Awake postfix.
            Item Mithril = new(_mithrilBundle, "BMM_Mithril") { Configurable = Configurability.Disabled };

            // One mithril bar crafts 10 coins at a level 1 forge.
            Item MithrilCoins = new(_mithrilBundle, "BMM_MithrilCoins");
            MithrilCoins.Crafting.Add(CraftingTable.Forge, 1);
            MithrilCoins.RequiredItems.Add("BMM_Mithril", 1);
            MithrilCoins.CraftAmount = 10;
            MithrilCoins.Configurable = Configurability.Recipe;

            // Mithril ore has no recipe. It drops from the mine MineRocks through the table built
            // in LinkDrop.
            Item MithrilOre = new(_mithrilBundle, "BMM_MithrilOre") { Configurable = Configurability.Disabled };

            #endregion

            #region earringitems

            // The earring's effect is built here in code rather than taken from the prefab.
            Item EitrEarring = new(_mithrilBundle, "BMM_Earring_Eitr");
            EitrEarring.Crafting.Add(CraftingTable.Forge, 1);
            EitrEarring.RequiredItems.Add("BMM_Mithril", 15);
            EitrEarring.RequiredItems.Add("Copper", 10);
            EitrEarring.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemDataEitr = EitrEarring.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_AddEitr SE_Eitr = ScriptableObject.CreateInstance<SE_AddEitr>();
            // This object name is load-bearing. The GetTotalFoodValue postfix finds the effect by
            // the stable hash of exactly "bmm_mithril_earring".
            SE_Eitr.name = "bmm_mithril_earring";
            SE_Eitr.m_name = "$bmm_earring_eitr";
            SE_Eitr.m_icon = itemDataEitr.GetIcon();
            // The handler keeps the effect in step with later edits, and the call after it sets
            // the starting value. Both read the same entry.
            _eitr.SettingChanged += (_, __) => SE_Eitr.SetEitr(_eitr.Value);
            SE_Eitr.SetEitr(_eitr.Value);
            // The game applies an item's equip status effect while the item is worn.
            itemDataEitr.m_shared.m_equipStatusEffect = SE_Eitr;

            // No status effect is attached here. Stats in Configurable lets ItemManager expose the
            // prefab's own stats as settings.
            Item EitrRegenEarring = new(_mithrilBundle, "BMM_Earring_EitrRegen");
            EitrRegenEarring.Crafting.Add(CraftingTable.Forge, 1);
            EitrRegenEarring.RequiredItems.Add("BMM_Mithril", 25);
            EitrRegenEarring.RequiredItems.Add("Bronze", 20);
            EitrRegenEarring.Configurable = Configurability.Stats | Configurability.Recipe;

            Item FireResistEarring = new(_mithrilBundle, "BMM_Earring_FireResist");
            FireResistEarring.Crafting.Add(CraftingTable.Forge, 1);
            FireResistEarring.RequiredItems.Add("BMM_Mithril", 35);
            FireResistEarring.RequiredItems.Add("Iron", 30);
            FireResistEarring.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemFire = FireResistEarring.Prefab.GetComponent<ItemDrop>().m_itemData;
            // The effect takes the item's name and icon, so it shows up under the earring's name
            // in the status list.
            SE_Stats statsFire = ScriptableObject.CreateInstance<SE_Stats>();
            statsFire.name = "bmm_mithrilearring_fireresist";
            statsFire.m_name = itemFire.m_shared.m_name;
            statsFire.m_icon = itemFire.GetIcon();
            // The single damage mod makes the wearer very resistant to fire damage.
            statsFire.m_mods = new List<HitData.DamageModPair>
                {
                    new()
                    {
                        m_type = HitData.DamageType.Fire,
                        m_modifier = HitData.DamageModifier.VeryResistant
                    }
                };
            itemFire.m_shared.m_equipStatusEffect = statsFire;

            // Same pattern as the fire earring, with frost as the damage type and a costlier
            // recipe.
            Item FrostResistEarring = new(_mithrilBundle, "BMM_Earring_FrostResist");
            FrostResistEarring.Crafting.Add(CraftingTable.Forge, 1);
            FrostResistEarring.RequiredItems.Add("BMM_Mithril", 45);
            FrostResistEarring.RequiredItems.Add("Silver", 40);
            FrostResistEarring.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemFrost = FrostResistEarring.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_Stats statsFrost = ScriptableObject.CreateInstance<SE_Stats>();
            statsFrost.name = "bmm_mithrilearring_frostresist";
            statsFrost.m_name = itemFrost.m_shared.m_name;
            statsFrost.m_icon = itemFrost.GetIcon();
            statsFrost.m_mods = new List<HitData.DamageModPair>
                {
                    new()
                    {
                        // Frost is the only damage type this effect changes.
                        m_type = HitData.DamageType.Frost,
                        m_modifier = HitData.DamageModifier.VeryResistant
                    }
                };
            itemFrost.m_shared.m_equipStatusEffect = statsFrost;

            #endregion

            #region tools

            // RequiredUpgradeItems sets the cost of each quality upgrade, which is half the
            // crafting amounts or close to it.
            Item MithrilGreatSword = new(_mithrilBundle, "BMM_MithrilGreatSword");
            MithrilGreatSword.Crafting.Add(CraftingTable.Forge, 1);
            MithrilGreatSword.RequiredItems.Add("BMM_Mithril", 35);
            MithrilGreatSword.RequiredItems.Add("Silver", 40);
            MithrilGreatSword.RequiredItems.Add("Iron", 34);
            MithrilGreatSword.RequiredUpgradeItems.Add("BMM_Mithril", 17);
            MithrilGreatSword.RequiredUpgradeItems.Add("Silver", 20);
            MithrilGreatSword.Configurable = Configurability.Stats | Configurability.Recipe;

            // Knife: as for the greatsword, the upgrade cost is about half of each crafting
            // amount.
            Item MithrilKnife = new(_mithrilBundle, "BMM_MithrilKnife");
            MithrilKnife.Crafting.Add(CraftingTable.Forge, 1);
            MithrilKnife.RequiredItems.Add("BMM_Mithril", 22);
            MithrilKnife.RequiredItems.Add("Silver", 16);
            MithrilKnife.RequiredItems.Add("Iron", 12);
            MithrilKnife.RequiredUpgradeItems.Add("BMM_Mithril", 11);
            MithrilKnife.RequiredUpgradeItems.Add("Silver", 8);
            MithrilKnife.RequiredUpgradeItems.Add("Iron", 6);
            MithrilKnife.Configurable = Configurability.Stats | Configurability.Recipe;

            Item MithrilSword = new(_mithrilBundle, "BMM_MithrilSword");
            MithrilSword.Crafting.Add(CraftingTable.Forge, 1);
            MithrilSword.RequiredItems.Add("BMM_Mithril", 28);
            MithrilSword.RequiredItems.Add("Silver", 34);
            MithrilSword.RequiredItems.Add("Iron", 26);
            MithrilSword.RequiredUpgradeItems.Add("BMM_Mithril", 14);
            MithrilSword.RequiredUpgradeItems.Add("Silver", 17);
            MithrilSword.RequiredUpgradeItems.Add("Iron", 13);
            MithrilSword.Configurable = Configurability.Stats | Configurability.Recipe;

            // The forge needs level 4. The vanilla black metal axe is itself an ingredient and is
            // consumed.
            Item MithrilAxe = new(_mithrilBundle, "BMM_MithrilAxe");
            MithrilAxe.Crafting.Add(CraftingTable.Forge, 4);
            MithrilAxe.RequiredItems.Add("AxeBlackMetal", 1);
            MithrilAxe.RequiredItems.Add("BMM_Mithril", 55);
            MithrilAxe.RequiredItems.Add("BlackMetal", 35);
            MithrilAxe.RequiredItems.Add("Silver", 40);
            MithrilAxe.Configurable = Configurability.Stats | Configurability.Recipe;

            // The cultivator, hammer and hoe only get their build menus in the ZNetScene.Awake
            // postfix, which points them at the vanilla piece tables.
            Item MithrilCultivator = new(_mithrilBundle, "BMM_MithrilCultivator");
            MithrilCultivator.Crafting.Add(CraftingTable.Forge, 4);
            MithrilCultivator.RequiredItems.Add("Cultivator", 1);
            MithrilCultivator.RequiredItems.Add("BMM_Mithril", 30);
            MithrilCultivator.RequiredItems.Add("Silver", 20);
            MithrilCultivator.RequiredItems.Add("Iron", 15);
            MithrilCultivator.Configurable = Configurability.Stats | Configurability.Recipe;

            Item MithrilHammer = new(_mithrilBundle, "BMM_MithrilHammer");
            MithrilHammer.Crafting.Add(CraftingTable.Forge, 4);
            MithrilHammer.RequiredItems.Add("Hammer", 1);
            MithrilHammer.RequiredItems.Add("BMM_Mithril", 25);
            MithrilHammer.RequiredItems.Add("Silver", 15);
            MithrilHammer.RequiredItems.Add("Iron", 10);
            MithrilHammer.Configurable = Configurability.Stats | Configurability.Recipe;

            Item MithrilHoe = new(_mithrilBundle, "BMM_MithrilHoe");
            MithrilHoe.Crafting.Add(CraftingTable.Forge, 4);
            MithrilHoe.RequiredItems.Add("Hoe", 1);
            MithrilHoe.RequiredItems.Add("BMM_Mithril", 15);
            MithrilHoe.RequiredItems.Add("Silver", 10);
            MithrilHoe.RequiredItems.Add("Iron", 10);
            MithrilHoe.Configurable = Configurability.Stats | Configurability.Recipe;

            // The pickaxe's terrain hit effect is copied from the black metal pickaxe in the
            // ZNetScene.Awake postfix.
            Item MithrilPickaxe = new(_mithrilBundle, "BMM_MithrilPickaxe");
            MithrilPickaxe.Crafting.Add(CraftingTable.Forge, 4);
            MithrilPickaxe.RequiredItems.Add("PickaxeBlackMetal", 1);
            MithrilPickaxe.RequiredItems.Add("BMM_Mithril", 40);
            MithrilPickaxe.RequiredItems.Add("BlackMetal", 25);
            MithrilPickaxe.RequiredItems.Add("Silver", 30);
            MithrilPickaxe.Configurable = Configurability.Stats | Configurability.Recipe;

            #endregion

            #region wishbone

            // The status effect type here is defined elsewhere. Only its icon is set, taken from
            // the wishbone item.
            Item Wishbone = new(_mithrilBundle, "BMM_GoldenWishbone");
            ItemDrop.ItemData itemDataWishbone = Wishbone.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_MithrilFinder statsWishbone = ScriptableObject.CreateInstance<SE_MithrilFinder>();
            statsWishbone.m_icon = itemDataWishbone.GetIcon();

            itemDataWishbone.m_shared.m_equipStatusEffect = statsWishbone;
            // ItemManager's arguments are the creature name, a drop chance of 1, a minimum and
            // maximum of 1, and false to turn off level scaling. So Eikthyr drops exactly one.
            Wishbone.DropsFrom.Add("Eikthyr", 1, 1, 1, false);
            // Haldor sells one for 2500, but only once the "defeated_eikthyr" global key is set.
            Wishbone.Trade.Trader = ItemManager.Trader.Haldor;
            Wishbone.Trade.Price = 2500;
            Wishbone.Trade.Stack = 1;
            Wishbone.Trade.RequiredGlobalKey = "defeated_eikthyr";
            ShaderReplacer.Replace(Wishbone.Prefab);
            #endregion

            #region mithrilstack

            // The three stack pieces are built at a workbench from 30 of their bar. The true flag
            // marks the material as given back when the piece is removed.
            PieceManager.BuildPiece MithrilStack = new(_mithrilBundle, "BMM_MithrilStack");
            MithrilStack.Crafting.Set(PieceManager.CraftingTable.Workbench);
            MithrilStack.Category.Set(PieceManager.BuildPieceCategory.Misc);
            MithrilStack.RequiredItems.Add("BMM_Mithril", 30, true);
            MithrilStack.SpecialProperties = new()
            {
                AdminOnly = false,
                NoConfig = false
            };

            PieceManager.BuildPiece MeteoriteStack = new(_mithrilBundle, "BMM_MeteoriteStack");
            MeteoriteStack.Crafting.Set(PieceManager.CraftingTable.Workbench);
            MeteoriteStack.Category.Set(PieceManager.BuildPieceCategory.Misc);
            MeteoriteStack.RequiredItems.Add("BMM_Meteorite", 30, true);
            MeteoriteStack.SpecialProperties = new()
            {
                AdminOnly = false,
                NoConfig = false
            };

            PieceManager.BuildPiece WarpstoneStack = new(_mithrilBundle, "BMM_WarpstoneStack");
            WarpstoneStack.Crafting.Set(PieceManager.CraftingTable.Workbench);
            WarpstoneStack.Category.Set(PieceManager.BuildPieceCategory.Misc);
            WarpstoneStack.RequiredItems.Add("BMM_Warpstone", 30, true);
            WarpstoneStack.SpecialProperties = new()
            {
                AdminOnly = false,
                NoConfig = false
            };

            Item WarpstoneOre = new(_mithrilBundle, "BMM_WarpstoneOre") { Configurable = Configurability.Disabled };
            
            Item MeteoriteOre = new(_mithrilBundle, "BMM_MeteoriteOre") { Configurable = Configurability.Disabled };

            // The item indexer gives the same item two separately named recipes. Bone fragments
            // make one powder at a workbench. Chitin makes two at the station named
            // BMM_MithrilTable.
            Item CorpseBone = new(_mithrilBundle, "BMM_CorpseBonePowder");
            CorpseBone["Corpse Bone Powder (BoneFragments)"].Crafting.Add(CraftingTable.Workbench,1);
            CorpseBone["Corpse Bone Powder (BoneFragments)"].RequiredItems.Add("BoneFragments",1);
            CorpseBone["Corpse Bone Powder (Chitin)"].Crafting.Add("BMM_MithrilTable", 1);
            CorpseBone["Corpse Bone Powder (Chitin)"].RequiredItems.Add("Chitin", 1);
            CorpseBone["Corpse Bone Powder (Chitin)"].CraftAmount = 2;
            CorpseBone.Configurable = Configurability.Recipe;

            // The three dusts follow one pattern: one ore plus one corpse bone powder at a level 1
            // workbench.
            Item MeteoriteDust = new(_mithrilBundle, "BMM_MeteoriteDust");
            MeteoriteDust.Crafting.Add(CraftingTable.Workbench, 1);
            MeteoriteDust.RequiredItems.Add("BMM_MeteoriteOre",1);
            MeteoriteDust.RequiredItems.Add("BMM_CorpseBonePowder",1);
            MeteoriteDust.Configurable = Configurability.Recipe;

            Item MithrilDust = new(_mithrilBundle, "BMM_MithrilDust");
            MithrilDust.Crafting.Add(CraftingTable.Workbench, 1);
            MithrilDust.RequiredItems.Add("BMM_MithrilOre",1);
            MithrilDust.RequiredItems.Add("BMM_CorpseBonePowder",1);
            MithrilDust.Configurable = Configurability.Recipe;

            Item WarpstoneDust = new(_mithrilBundle, "BMM_WarpstoneDust");
            WarpstoneDust.Crafting.Add(CraftingTable.Workbench, 1);
            WarpstoneDust.RequiredItems.Add("BMM_WarpstoneOre",1);
            WarpstoneDust.RequiredItems.Add("BMM_CorpseBonePowder",1);
            WarpstoneDust.Configurable = Configurability.Recipe;

            #endregion

            #region belts

            // The belt's eitr regen comes from the item data rather than a status effect.
            // DvergrBelt sets it and keeps it tied to the setting.
            Item DvergrBelt = new(_mithrilBundle, "BMM_DvergrBelt");
            DvergrBelt.Crafting.Add(CraftingTable.ArtisanTable, 1);
            DvergrBelt.RequiredItems.Add("Thunderstone", 6);
            DvergrBelt.RequiredItems.Add("Amber", 10);
            DvergrBelt.RequiredItems.Add("BlackMetal", 12);
            DvergrBelt.RequiredItems.Add("YggdrasilWood", 18);
            DvergrBelt.Configurable = Configurability.Recipe;
            Plugin.DvergrBelt(DvergrBelt.Prefab.GetComponent<ItemDrop>().m_itemData);

            // As with the earring, the food postfix looks this effect up by the name
            // "bmm_eitrbelt_se".
            Item EitrBelt = new(_mithrilBundle, "BMM_EitrBelt");
            EitrBelt.Crafting.Add(CraftingTable.ArtisanTable, 1);
            EitrBelt.RequiredItems.Add("Thunderstone", 6);
            EitrBelt.RequiredItems.Add("AmberPearl", 10);
            EitrBelt.RequiredItems.Add("BlackMetal", 12);
            EitrBelt.RequiredItems.Add("Eitr", 18);
            EitrBelt.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemDataEitrBelt = EitrBelt.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_AddEitr SE_EitrBelt = ScriptableObject.CreateInstance<SE_AddEitr>();
            SE_EitrBelt.name = "bmm_eitrbelt_se";
            SE_EitrBelt.m_name = "Wizards Belt";
            SE_EitrBelt.m_icon = itemDataEitrBelt.GetIcon();
            _eitrBeltEitrBonus.SettingChanged += (_, __) => SE_EitrBelt.SetEitr(_eitrBeltEitrBonus.Value);
            SE_EitrBelt.SetEitr(_eitrBeltEitrBonus.Value);
            itemDataEitrBelt.m_shared.m_equipStatusEffect = SE_EitrBelt;

            // The skill bonus is read once here, so editing the setting later does not change this
            // effect.
            Item ElementalistBelt = new(_mithrilBundle, "BMM_ElementalistBelt");
            ElementalistBelt.Crafting.Add(CraftingTable.ArtisanTable, 1);
            ElementalistBelt.RequiredItems.Add("Thunderstone", 6);
            ElementalistBelt.RequiredItems.Add("Ruby", 10);
            ElementalistBelt.RequiredItems.Add("BlackMetal", 12);
            ElementalistBelt.RequiredItems.Add("ElderBark", 18);
            ElementalistBelt.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemDataElementalistBelt = ElementalistBelt.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_Stats SE_ElementalistBelt = ScriptableObject.CreateInstance<SE_Stats>();
            SE_ElementalistBelt.name = "bmm_elementalistbelt_se";
            SE_ElementalistBelt.m_name = itemDataElementalistBelt.m_shared.m_name;
            SE_ElementalistBelt.m_icon = itemDataElementalistBelt.GetIcon();
            SE_ElementalistBelt.m_skillLevel = Skills.SkillType.ElementalMagic;
            SE_ElementalistBelt.m_skillLevelModifier = _elementalistBeltSkillBonus.Value;
            itemDataElementalistBelt.m_shared.m_equipStatusEffect = SE_ElementalistBelt;

            // The Hogwarts belt applies to ElementalMagic attacks. With the default 3,
            // m_damageModifier is 3 and each of fire, frost, lightning, poison and spirit gets 3 /
            // 10 = 0.3.
            Item HogwartsBelt = new(_mithrilBundle, "BMM_HogwartsBelt");
            HogwartsBelt.Crafting.Add(CraftingTable.ArtisanTable, 1);
            HogwartsBelt.RequiredItems.Add("Thunderstone", 6);
            HogwartsBelt.RequiredItems.Add("Ruby", 10);
            HogwartsBelt.RequiredItems.Add("BlackMetal", 12);
            HogwartsBelt.RequiredItems.Add("Eitr", 18);
            HogwartsBelt.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemDataHogwartsBelt = HogwartsBelt.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_Stats SE_HogwartsBelt = ScriptableObject.CreateInstance<SE_Stats>();
            SE_HogwartsBelt.name = "bmm_hogwartsbelt_se";
            SE_HogwartsBelt.m_name = itemDataHogwartsBelt.m_shared.m_name;
            SE_HogwartsBelt.m_icon = itemDataHogwartsBelt.GetIcon();
            SE_HogwartsBelt.m_modifyAttackSkill = Skills.SkillType.ElementalMagic;
            SE_HogwartsBelt.m_damageModifier = _hogwartsBeltDmgMultiplier.Value;
            SE_HogwartsBelt.m_percentigeDamageModifiers = new HitData.DamageTypes
            {
                m_fire = _hogwartsBeltDmgMultiplier.Value / 10,
                m_frost = _hogwartsBeltDmgMultiplier.Value / 10,
                m_lightning = _hogwartsBeltDmgMultiplier.Value / 10,
                m_poison = _hogwartsBeltDmgMultiplier.Value / 10,
                m_spirit = _hogwartsBeltDmgMultiplier.Value / 10
            };
            itemDataHogwartsBelt.m_shared.m_equipStatusEffect = SE_HogwartsBelt;

            // No status effect is attached to this belt in code. Only its recipe is configurable.
            Item LightBelt = new (_mithrilBundle, "BMM_LightBelt");
            LightBelt.Crafting.Add(CraftingTable.Workbench, 1);
            LightBelt.RequiredItems.Add("SurtlingCore", 4);
            LightBelt.RequiredItems.Add("GreydwarfEye", 20);
            LightBelt.RequiredItems.Add("Bronze", 22);
            LightBelt.RequiredItems.Add("Resin", 28);
            LightBelt.Configurable = Configurability.Recipe;

            // Like the elementalist belt, but it raises BloodMagic, and the bonus is read only
            // once.
            Item NecromancerBelt = new(_mithrilBundle, "BMM_NecromancerBelt");
            NecromancerBelt.Crafting.Add(CraftingTable.ArtisanTable, 1);
            NecromancerBelt.RequiredItems.Add("YmirRemains", 6);
            NecromancerBelt.RequiredItems.Add("Eitr", 18);
            NecromancerBelt.RequiredItems.Add("BlackMetal", 12);
            NecromancerBelt.RequiredItems.Add("YggdrasilWood", 18);
            NecromancerBelt.Configurable = Configurability.Recipe;
            ItemDrop.ItemData itemDataNecromancerBelt = NecromancerBelt.Prefab.GetComponent<ItemDrop>().m_itemData;
            SE_Stats SE_NecroBelt = ScriptableObject.CreateInstance<SE_Stats>();
            SE_NecroBelt.name = "bmm_necromancer_se";
            SE_NecroBelt.m_name = itemDataNecromancerBelt.m_shared.m_name;
            SE_NecroBelt.m_icon = itemDataNecromancerBelt.GetIcon();
            SE_NecroBelt.m_skillLevel = Skills.SkillType.BloodMagic;
            SE_NecroBelt.m_skillLevelModifier = _necromancerBeltSkillBonus.Value;
            itemDataNecromancerBelt.m_shared.m_equipStatusEffect = SE_NecroBelt;

            #endregion

            #region deposit

            // The smelted meteorite and warpstone bars have no recipe; the smelter makes them.
            // Each has a coin recipe giving 10 coins per bar.
            Item Meteorite = new(_mithrilBundle, "BMM_Meteorite") { Configurable = Configurability.Disabled };
            
            Item MeteoriteCoins = new(_mithrilBundle, "BMM_MeteoriteCoins");
            MeteoriteCoins.Crafting.Add(CraftingTable.Forge, 1);
            MeteoriteCoins.RequiredItems.Add("BMM_Meteorite", 1);
            MeteoriteCoins.CraftAmount = 10;
            MeteoriteCoins.Configurable = Configurability.Recipe;

            Item Warpstone = new(_mithrilBundle, "BMM_Warpstone") { Configurable = Configurability.Disabled };

            Item WarpstoneCoins = new(_mithrilBundle, "BMM_WarpstoneCoins");
            WarpstoneCoins.Crafting.Add(CraftingTable.Forge, 1);
            WarpstoneCoins.RequiredItems.Add("BMM_Warpstone", 1);
            WarpstoneCoins.CraftAmount = 10;
            WarpstoneCoins.Configurable = Configurability.Recipe;

            #endregion

            #region special_on_awake_only

            // The deposits are only registered here. They reach the world through the vegetation
            // entries that ValidateVegetation_Prefix adds.
            _mithrilDeposit = PrefabManager.RegisterPrefab(_mithrilBundle, "BMM_MineRock_Mithril");
            _warpstoneDeposit = PrefabManager.RegisterPrefab(_mithrilBundle, "BMM_MineRock_Warpstone");
            _meteoriteDeposit = PrefabManager.RegisterPrefab(_mithrilBundle, "BMM_MineRock_Meteorite");

            ShaderReplacer.Replace(PrefabManager.RegisterPrefab(_mithrilBundle, "bmm_InteriorEnvironmentZoneForce"));

            // Camera shake, sound and visual effect prefabs are registered from the bundle.
            // Nothing else in this file refers to them by name.
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_fx_block_camshake");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_fx_hit_camshake");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_fx_hit_camshake_knife");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_fx_swing_camshake");
            
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_arrow_hit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_axe_hit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_axe_swing");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_build_cultivator");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_build_hammer_default");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_build_hammer_metal");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_build_hoe");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_knife_swing");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_kromsword_swing");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_metal_blocked");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_metalgate_close");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_metalgate_open");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_pickaxe_hit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_pickaxe_swing");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_rock_destroyed");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_rock_hit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_sword_hit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_sfx_sword_swing");

            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_blocked");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_clubhit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_HitSparks");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_Place_stone_floor");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_RockDestroyed");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_RockDestroyed_Obsidian");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_RockHit");
            PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_RockHit_Obsidian");
            ShaderReplacer.Replace(PrefabManager.RegisterPrefab(_mithrilBundle, "_bmm_vfx_WishbonePing"));

            #endregion

            // Auto-save is turned back on, and Save then writes every entry bound above in one
            // pass.
            Config.SaveOnConfigSet = true;
            Config.Save();

            Assembly assembly = Assembly.GetExecutingAssembly();
            // PatchAll finds the nested Patches class through its [HarmonyPatch] attribute and
            // applies every patch in it.
            _harmony.PatchAll(assembly);

        }
        /// <summary>
        /// Writes the config on unload, so values changed while running are kept.
        /// </summary>
        private void OnDestroy()
        {
            Config.Save();
        }

        /// <summary>
        /// Every method here runs from a game call and reads the static settings and prefabs that
        /// Awake filled.
        /// </summary>
        [HarmonyPatch]
        static class Patches
        {
            /// <summary>
            /// Runs after each ZNetScene.Awake, which means once per world load. At that point the
            /// scene's prefab list can be searched by name, which is what every lookup below
            /// depends on.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), "Awake")]
            static void ZNetSceneAwake_Postfix(ZNetScene __instance)
            {
                // An empty prefab list means the lookups below would find nothing, so the postfix
                // stops.
                if (__instance == null || __instance.m_prefabs.Count <= 0) return;

                // Drops are linked before anything else, using the ore and Stone prefabs this
                // scene has just made available.
                InitMine(__instance);

                // Three conversions are added to the vanilla smelter prefab, turning each ore into
                // its bar. The ItemDrops come from this scene's prefabs.
                __instance.GetPrefab("smelter").GetComponent<Smelter>().m_conversion.AddRange(
                new List<Smelter.ItemConversion>()
                {
                    new Smelter.ItemConversion
                    {
                        m_from = __instance.GetPrefab("BMM_MithrilOre").GetComponent<ItemDrop>(),
                        m_to = __instance.GetPrefab("BMM_Mithril").GetComponent<ItemDrop>(),
                    },
                    new Smelter.ItemConversion
                    {
                        m_from = __instance.GetPrefab("BMM_MeteoriteOre").GetComponent<ItemDrop>(),
                        m_to = __instance.GetPrefab("BMM_Meteorite").GetComponent<ItemDrop>(),
                    },
                    new Smelter.ItemConversion
                    {
                        m_from = __instance.GetPrefab("BMM_WarpstoneOre").GetComponent<ItemDrop>(),
                        m_to = __instance.GetPrefab("BMM_Warpstone").GetComponent<ItemDrop>()
                    }
                });

                ItemDrop cultivatorComponent = __instance.GetPrefab("BMM_MithrilCultivator").GetComponent<ItemDrop>();
                // Resources.FindObjectsOfTypeAll also returns inactive and not-yet-placed objects,
                // which lets the vanilla piece table be found by name. If none matches, the tool
                // is left with no build pieces.
                GameObject cultivatorPieceTable = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "_CultivatorPieceTable");
                cultivatorComponent.m_itemData.m_shared.m_buildPieces = cultivatorPieceTable != null ? cultivatorPieceTable.GetComponent<PieceTable>() : null;

                ItemDrop hammerComponent = __instance.GetPrefab("BMM_MithrilHammer").GetComponent<ItemDrop>();
                // The same lookup is made for the hammer, against the vanilla _HammerPieceTable.
                GameObject hammerPieceTable = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "_HammerPieceTable");
                hammerComponent.m_itemData.m_shared.m_buildPieces = hammerPieceTable != null ? hammerPieceTable.GetComponent<PieceTable>() : null;

                ItemDrop hoeComponent = __instance.GetPrefab("BMM_MithrilHoe").GetComponent<ItemDrop>();
                // The same lookup is made for the hoe, against the vanilla _HoePieceTable.
                GameObject hoePieceTable = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "_HoePieceTable");
                hoeComponent.m_itemData.m_shared.m_buildPieces = hoePieceTable != null ? hoePieceTable.GetComponent<PieceTable>() : null;

                ItemDrop pickaxeComponent = __instance.GetPrefab("BMM_MithrilPickaxe").GetComponent<ItemDrop>();
                ItemDrop blackmetalPickaxeComponent = __instance.GetPrefab("PickaxeBlackMetal").GetComponent<ItemDrop>();
                // The mithril pickaxe shares whatever the black metal pickaxe spawns on terrain
                // hits.
                pickaxeComponent.m_itemData.m_shared.m_spawnOnHitTerrain = blackmetalPickaxeComponent != null ? blackmetalPickaxeComponent.m_itemData.m_shared.m_spawnOnHitTerrain : null;
            }

            /// <summary>
            /// Runs each in-game morning. It resets the mines when the day number is a multiple of
            /// Reset Day no greater than 1000. For example, with 15 the list holds 1000 / 15 = 66
            /// multiples, 15 to 990: day 30 resets, but day 1005 does not.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(EnvMan), "OnMorning")]
            static void OnMorning_Postfix(EnvMan __instance)
            {
                if (_enableReset.Value == Toggle.Off) return;

                // The list is rebuilt every morning from the current value, so a changed Reset Day
                // takes effect on the next morning.
                List<int> resetDays = new List<int>();

                for (int multiple = 1; multiple <= 1000 / _resetDay.Value; multiple++)
                {
                    resetDays.Add(_resetDay.Value * multiple);
                }

                // GetDay is compared to the multiples as an exact match, so a morning that skips
                // past a multiple does not reset.
                int currentDay = __instance.GetDay();

                // The multiples are all different, so this loop body runs at most once per
                // morning.
                foreach (int resetDay in resetDays.Where(day => day == currentDay))
                {
                    ResetMines();
                    Debug.Log("MithrilMine reset day! Current Day: " + currentDay + " / Reset Day: " + resetDay);
                }
            }

            /// <summary>
            /// This prefix catches console input equal to "/mithrilmines reset", ignoring case and
            /// trailing spaces. It resets at once and returns false so the game does not also
            /// handle the text. Any other input passes through unchanged.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(Terminal), "InputText")]
            private static bool InputText_Prefix(Terminal __instance)
            {
                if (__instance.m_input.text.TrimEnd().ToLower() != "/mithrilmines reset") return true;

                ResetMines();
                __instance.AddString("Resetting mines.. Done!");

                return false;
            }

            /// <summary>
            /// This list holds the three entries added last time. They are removed from
            /// m_vegetation before new ones are added, so repeated validation leaves one set that
            /// carries the current settings.
            /// </summary>
            private static readonly List<ZoneSystem.ZoneVegetation> _vegetationList = new();

            /// <summary>
            /// Runs before the game validates its vegetation list, so the deposit entries are
            /// already in place when that check happens.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(ZoneSystem), "ValidateVegetation")]
            private static void ValidateVegetation_Prefix(ZoneSystem __instance)
            {
                // Removal relies on these being the same object references added last time.
                // Entries from any other source are untouched.
                foreach (var vegetation in _vegetationList)
                {
                    __instance.m_vegetation.Remove(vegetation);
                }

                _vegetationList.Clear();

                // Scale 1 to 1.2, altitude -0.5 to 1000, at most 2 terrain delta and the Median
                // biome area are fixed. Count, biome, depth and grouping come from the Mithril
                // Deposit settings.
                var vegetationMithril = new ZoneSystem.ZoneVegetation()
                {
                    m_prefab = _mithrilDeposit,
                    m_enable = true,
                    m_min = _mithrilDepositMin.Value,
                    m_max = _mithrilDepositMax.Value,
                    m_scaleMin = 1f,
                    m_scaleMax = 1.2f,
                    m_biome = _mithrilDepositBiome.Value,
                    m_biomeArea = Heightmap.BiomeArea.Median,
                    m_blockCheck = true,
                    m_minAltitude = -0.5f,
                    m_maxAltitude = 1000f,
                    m_maxTerrainDelta = 2f,
                    m_groundOffset = _mithrilDepositGroundOffset.Value,
                    m_groupSizeMin = _mithrilDepositGroupSizeMin.Value,
                    m_groupSizeMax = _mithrilDepositGroupSizeMax.Value,
                    m_groupRadius = _mithrilDepositGroupRadius.Value
                };
                // Same fixed values as the mithril entry. The other values come from the Warpstone
                // Deposit settings.
                var vegetationWarpstone = new ZoneSystem.ZoneVegetation()
                {
                    m_prefab = _warpstoneDeposit,
                    m_enable = true,
                    m_min = _warpstoneDepositMin.Value,
                    m_max = _warpstoneDepositMax.Value,
                    m_scaleMin = 1f,
                    m_scaleMax = 1.2f,
                    m_biome = _warpstoneDepositBiome.Value,
                    m_biomeArea = Heightmap.BiomeArea.Median,
                    m_blockCheck = true,
                    m_minAltitude = -0.5f,
                    m_maxAltitude = 1000f,
                    m_maxTerrainDelta = 2f,
                    m_groundOffset = _warpstoneDepositGroundOffset.Value,
                    m_groupSizeMin = _warpstoneDepositGroupSizeMin.Value,
                    m_groupSizeMax = _warpstoneDepositGroupSizeMax.Value,
                    m_groupRadius = _warpstoneDepositGroupRadius.Value
                };
                // Same fixed values again. The other values come from the Meteorite Deposit
                // settings.
                var vegetationMeteorite = new ZoneSystem.ZoneVegetation()
                {
                    m_prefab = _meteoriteDeposit,
                    m_enable = true,
                    m_min = _meteoriteDepositMin.Value,
                    m_max = _meteoriteDepositMax.Value,
                    m_scaleMin = 1f,
                    m_scaleMax = 1.2f,
                    m_biome = _meteoriteDepositBiome.Value,
                    m_biomeArea = Heightmap.BiomeArea.Median,
                    m_blockCheck = true,
                    m_minAltitude = -0.5f,
                    m_maxAltitude = 1000f,
                    m_maxTerrainDelta = 2f,
                    m_groundOffset = _meteoriteDepositGroundOffset.Value,
                    m_groupSizeMin = _meteoriteDepositGroupSizeMin.Value,
                    m_groupSizeMax = _meteoriteDepositGroupSizeMax.Value,
                    m_groupRadius = _meteoriteDepositGroupRadius.Value
                };

                // The entries are recorded before being added, so the next run of this prefix can
                // remove exactly these three objects.
                _vegetationList.Add(vegetationMithril);
                _vegetationList.Add(vegetationWarpstone);
                _vegetationList.Add(vegetationMeteorite);

                foreach (var vegetation in _vegetationList)
                {
                    __instance.m_vegetation.Add(vegetation);
                }
            }

            /// <summary>
            /// After the game sums food values, this adds each flat bonus whose status effect the
            /// player has. For example, wearing the earring at 34 and the belt at 72 raises eitr by
            /// 106.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
            static void GetTotalFoodValue_Postfix(ref Player __instance, ref float eitr)
            {
                // Stops when there is no player instance, so there is no status effect manager to
                // query.
                if (__instance == null) return;

                // The names passed here must match the effect names set in Awake, because SetEitr
                // compares their stable hashes.
                SetEitr(__instance, "bmm_eitrbelt_se", _eitrBeltEitrBonus.Value, ref eitr);
                SetEitr(__instance, "bmm_mithril_earring", _eitr.Value, ref eitr);
            }
        }

        /// <summary>
        /// Reads every MineRock in both mine prefabs, including inactive children. It resubscribes
        /// the drop settings and then rewrites the drop tables. It runs on each scene wake and
        /// again when a drop setting changes.
        /// </summary>
        private static void InitMine(ZNetScene zNetScene)
        {
            int mineDropMin, mineDropMax;

            MineRock[] mithrilMine01MineRock = _mithrilMine01.GetComponentsInChildren<MineRock>(true);
            MineRock[] mithrilMine02MineRock = _mithrilMine02.GetComponentsInChildren<MineRock>(true);

            // A change at run time links the drops again. Each handler is removed before it is
            // added, so a world loaded again leaves only one.
            _mithrilMineDropMin.SettingChanged -= MineDropChanged;
            // Subscribing to both entries means a change to either one runs the whole link again
            // with fresh values for both.
            _mithrilMineDropMin.SettingChanged += MineDropChanged;
            mineDropMin = _mithrilMineDropMin.Value;

            _mithrilMineDropMax.SettingChanged -= MineDropChanged;
            _mithrilMineDropMax.SettingChanged += MineDropChanged;
            mineDropMax = _mithrilMineDropMax.Value;

            // The same min and max apply to both mines.
            LinkDrop(zNetScene, mithrilMine01MineRock, mineDropMin, mineDropMax);
            LinkDrop(zNetScene, mithrilMine02MineRock, mineDropMin, mineDropMax);
        }

        /// <summary>
        /// Out of a world there is no scene; the next one to wake reads the new values.
        /// </summary>
        private static void MineDropChanged(object sender, EventArgs e)
        {
            // Runs all of InitMine, so both min and max are read again, whichever one changed.
            if (ZNetScene.instance != null) InitMine(ZNetScene.instance);
        }

        /// <summary>
        /// Replaces each MineRock's drop list with mithril ore, weight 0.85, and Stone, weight 1,
        /// one of each per pick. Weighted picking gives ore about 0.85 / 1.85, or roughly 46
        /// percent of picks. The number of picks runs from dropMin to dropMax; with the defaults
        /// that is 6 to 8.
        /// </summary>
        private static void LinkDrop(ZNetScene zNetScene, MineRock[] mineRock, int dropMin, int dropMax)
        {
            // GetComponentsInChildren returns an array even when nothing matches. On an empty
            // array the loop below does nothing.
            if (mineRock == null) return;

            foreach (MineRock component in mineRock)
            {
                // A new list is built for each MineRock, so no two drop tables share one list.
                component.m_dropItems.m_drops = new List<DropTable.DropData>
                {
                    new()
                    {
                        // The prefab is looked up by name in the scene passed in, so this needs a
                        // woken ZNetScene that holds BMM_MithrilOre and Stone.
                        m_item = zNetScene.GetPrefab("BMM_MithrilOre"),
                        m_stackMin = 1,
                        m_stackMax = 1,
                        m_weight = 0.85f,
                    },
                    new()
                    {
                        m_item = zNetScene.GetPrefab("Stone"),
                        m_stackMin = 1,
                        m_stackMax = 1,
                        m_weight = 1f,
                    }
                };
                // Each MineRock's old drop counts are overwritten with the values passed in.
                component.m_dropItems.m_dropMin = dropMin;
                component.m_dropItems.m_dropMax = dropMax;
            }
        }
        /// <summary>
        /// Clears the current veins first, then refills every RandomSpawn in the mod's loaded
        /// locations. It turns rocks and spawners back on and rolls each spawn again at Ore Veins
        /// Spawn Chance. Both the morning reset and the console command end here.
        /// </summary>
        private static void ResetMines()
        {
            DestroyAllVeins();

            // The list of loaded locations is a private static field read through reflection. If
            // the field is not found, the cast yields null and the reset stops.
            List<Location> list = (AccessTools.Field(typeof(Location), "s_allLocations")?.GetValue(null)) as List<Location>;
            if (list == null) return;

            foreach (RandomSpawn[] spawnRocks in list
                .Where(location => location.gameObject.name.Contains(modName))
                .Select(location => location.GetComponentsInChildren<RandomSpawn>(true))
            )
            {
                if (spawnRocks != null && spawnRocks.Length > 0)
                {
                    foreach (RandomSpawn spawnRock in spawnRocks)
                    {
                        // The true argument includes inactive children, which is what lets
                        // disabled rocks be switched back on.
                        foreach (Destructible destructible in spawnRock.GetComponentsInChildren<Destructible>(true))
                        {
                            if (destructible == null) continue;
                            destructible.gameObject.SetActive(true);
                        }
                        foreach (MineRock mineRock in spawnRock.GetComponentsInChildren<MineRock>(true))
                        {
                            if (mineRock == null) continue;
                            mineRock.gameObject.SetActive(true);
                        }
                        // GetComponents only looks at the RandomSpawn's own object, not its
                        // children, for creature spawners.
                        foreach (CreatureSpawner spawner in spawnRock.GetComponents<CreatureSpawner>())
                        {
                            if (spawner == null) continue;
                            spawner.gameObject.SetActive(true);
                            // A zero respawn time lets the creature spawner spawn again without
                            // waiting out its timer.
                            spawner.m_respawnTimeMinuts = 0f;
                        }
                        // The chance is copied in before Prepare and the roll, so the current
                        // setting is what gets used.
                        spawnRock.m_chanceToSpawn = _oreSpawnChance.Value;
                        spawnRock.Prepare();
                        // Random.Range on floats includes both ends. At 50 a roll of 0 to 50
                        // spawns, about half the time. At 100 every roll spawns.
                        bool spawn = UnityEngine.Random.Range(0f, 100f) <= spawnRock.m_chanceToSpawn;
                        // SetSpawned is not public, so it is called through reflection. If the
                        // method cannot be found, the ?. skips the call and the spawn state is
                        // left as it was.
                        AccessTools.Method(typeof(RandomSpawn), "SetSpawned")?.Invoke(spawnRock, new object[] { spawn });
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same mod locations as ResetMines but only looks at active children. Each
        /// active Destructible and MineRock under a RandomSpawn is destroyed through ZNetScene.
        /// Objects already inactive are left for ResetMines to reactivate.
        /// </summary>
        private static void DestroyAllVeins()
        {
            List<Location> list = (AccessTools.Field(typeof(Location), "s_allLocations")?.GetValue(null)) as List<Location>;
            if (list == null) return;

            foreach (RandomSpawn[] spawnRocks in list
                .Where(location => location.gameObject.name.Contains(modName))
                .Select(location => location.GetComponentsInChildren<RandomSpawn>(true))
            )
            {
                if (spawnRocks != null && spawnRocks.Length > 0)
                {
                    foreach (RandomSpawn spawnRock in spawnRocks)
                    {
                        foreach (Destructible destructible in spawnRock.GetComponentsInChildren<Destructible>(false))
                        {
                            // isActiveAndEnabled skips components that are disabled or on inactive
                            // objects.
                            if (destructible != null && destructible.isActiveAndEnabled)
                                ZNetScene.instance.Destroy(destructible.gameObject);
                        }

                        foreach (MineRock mineRock in spawnRock.GetComponentsInChildren<MineRock>(false))
                        {
                            if (mineRock != null && mineRock.isActiveAndEnabled)
                                ZNetScene.instance.Destroy(mineRock.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the belt's eitr regen modifier from the setting and subscribes a handler that
        /// writes any later value into the same item data.
        /// </summary>
        private static void DvergrBelt(ItemDrop.ItemData item)
        {
            _dvergrBeltEitrRegen.SettingChanged += (_, __) => item.m_shared.m_eitrRegenModifier = _dvergrBeltEitrRegen.Value;
            item.m_shared.m_eitrRegenModifier = _dvergrBeltEitrRegen.Value;
        }

        /// <summary>
        /// Adds amount to eitr only when the player has a status effect whose name hashes the same
        /// as statEffect. Otherwise eitr is left unchanged.
        /// </summary>
        private static void SetEitr(Player player, string statEffect, float amount, ref float eitr)
        {
            // The check uses the name's stable hash, which is how the status effect manager
            // identifies effects. Names that differ in any character give different hashes.
            if (player.GetSEMan().HaveStatusEffect(statEffect.GetStableHashCode()))
            {
                eitr += amount;
            }
        }
    }
}
