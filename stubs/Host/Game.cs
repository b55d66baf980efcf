// Plain stand-in for the game's own assembly (global namespace, everything public as in the
// publicized assembly that mods compile against): only the members the mod, its libraries and the
// stand-in host call. The game's logic (networking, world generation, combat) is not here; each
// method that the mod patches exists once under its own name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    // A hash that stays the same across runs and machines, unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        // The stub folds every character into one DJB2-style value, so its hashes differ from the
        // game's, which combines two interleaved hashes; names still map consistently within a
        // run.
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512,
        All = Meadows | Swamp | Mountain | BlackForest | Plains | AshLands | DeepNorth | Ocean | Mistlands
    }

    [Flags]
    public enum BiomeArea { Edge = 1, Median = 2, Everything = Edge | Median }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;

    // Removes a networked object for every peer; here there is only this one.
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    private void Awake() => instance = this;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new();
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new();
        /// <summary>
        /// The stub always returns the first icon; the game picks the icon by the item's variant.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons[0];
    }

    public class SharedData
    {
        public string m_name = "";
        // The art is not drawn: a blank icon.
        public Sprite[] m_icons = { new Sprite() };
        public StatusEffect m_equipStatusEffect;
        public float m_eitrRegenModifier;
        public PieceTable m_buildPieces;
        public GameObject m_spawnOnHitTerrain;
    }

    public ItemData m_itemData = new();
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public Character m_character;

    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();

    public virtual void UpdateStatusEffect(float dt) { }
}

// Holds the stats; applying them to the player is the game's part.
public class SE_Stats : StatusEffect
{
    public List<HitData.DamageModPair> m_mods = new();
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;
}

public class HitData
{
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Flags]
    public enum DamageType { Fire = 32, Frost = 64 }

    public enum DamageModifier { Normal, VeryResistant }

    public struct DamageTypes
    {
        public float m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None, ElementalMagic = 9, BloodMagic = 10 }
}

public class Character : MonoBehaviour { }

public class Player : Character
{
    private SEMan m_seman;

    public SEMan GetSEMan() => m_seman ??= new SEMan(this);

    // The base values of a player who has eaten nothing.
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = 25f;
        stamina = 50f;
        eitr = 0f;
    }
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new();
    private readonly Character m_character;

    public SEMan(Character character) => m_character = character;

    // Equipping an item adds a copy of its equip effect.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        // The stub adds a fresh copy each time, even when an effect of that name is already on;
        // the game keeps one effect per name and does not add it again.
        StatusEffect effect = statusEffect.Clone();
        effect.m_character = m_character;
        m_statusEffects.Add(effect);
        return effect;
    }

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Any(effect => effect.name.GetStableHashCode() == nameHash);

    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.UpdateStatusEffect(dt);
    }
}

public class EnvMan : MonoBehaviour
{
    private int m_day;

    // Each morning begins the next day.
    public void OnMorning() => m_day++;

    public int GetDay() => m_day;
}

public class GuiInputField
{
    public string text = "";
}

public class Terminal : MonoBehaviour
{
    public GuiInputField m_input = new();
    public List<string> m_chatBuffer = new();

    // The game's own handling of a typed line: it is shown in the console.
    public void InputText() => AddString(m_input.text);

    public void AddString(string text) => m_chatBuffer.Add(text);
}

public class ZoneSystem : MonoBehaviour
{
    public class ZoneVegetation
    {
        public GameObject m_prefab;
        public bool m_enable = true;
        public float m_min, m_max = 10f;
        public float m_scaleMin = 1f, m_scaleMax = 1f;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public bool m_blockCheck = true;
        public float m_minAltitude = -1000f, m_maxAltitude = 1000f;
        public float m_maxTerrainDelta = 2f;
        public float m_groundOffset;
        public int m_groupSizeMin = 1, m_groupSizeMax = 1;
        public float m_groupRadius;
    }

    public class ZoneLocation
    {
        public GameObject m_prefab;
        public bool m_enable = true;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public int m_quantity;
        public string m_group = "";
        public float m_minDistanceFromSimilar;
        public bool m_slopeRotation;
        public float m_minTerrainDelta, m_maxTerrainDelta = 2f;
        public float m_forestTresholdMin, m_forestTresholdMax = 1f;
        public float m_minAltitude = -1000f, m_maxAltitude = 1000f;
        public float m_minDistance, m_maxDistance;
        public bool m_clearArea;
    }

    public List<ZoneVegetation> m_vegetation = new();
    public List<ZoneLocation> m_locations = new();

    // The game checks its lists and places locations over the world here; the stand-in only
    // holds them.
    public void ValidateVegetation() { }

    public void SetupLocations() { }
}

public class Location : MonoBehaviour
{
    public static List<Location> s_allLocations = new();

    private void Awake() => s_allLocations.Add(this);

    private void OnDestroy() => s_allLocations.Remove(this);
}

public class RandomSpawn : MonoBehaviour
{
    public float m_chanceToSpawn = 50f;

    // The game gathers the networked children here; the stand-in has none to gather.
    public void Prepare() { }

    public void SetSpawned(bool doSpawn) => gameObject.SetActive(doSpawn);
}

public class Destructible : MonoBehaviour { }

public class MineRock : MonoBehaviour
{
    public DropTable m_dropItems = new();
}

public class DropTable
{
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin, m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new();
    public int m_dropMin = 1, m_dropMax = 1;
}

public class CreatureSpawner : MonoBehaviour
{
    public GameObject m_creaturePrefab;
    public float m_respawnTimeMinuts = 20f;
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new();
}

public class Trader : MonoBehaviour
{
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
    }

    public List<TradeItem> m_items = new();
}

// The game's start scene.
public class FejdStartup : MonoBehaviour
{
    /// <summary>
    /// The game's start scene sets up its menu here; the stub's body is empty, so only patches on
    /// it do anything.
    /// </summary>
    private void Awake() { }
}

public class Localization
{
    private static Localization m_instance;
    private readonly Dictionary<string, string> m_translations = new();

    public static Localization instance => m_instance ??= new Localization();

    public void AddWord(string key, string text) => m_translations[key] = text;

    // Replaces each $token that has a translation.
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class Beacon : MonoBehaviour
{
    public static List<Beacon> m_instances = new();
    public float m_range = 20f;

    private void Awake() => m_instances.Add(this);

    private void OnDestroy() => m_instances.Remove(this);
}
