// The stand-in host's part: what the mod loader and the game do around the plug-in. It starts
// MithrilMine as BepInEx does and wakes the game's scenes in the game's order, with the game's own
// prefabs that the mod names.
using System.Collections.Generic;
using System.Linq;
using MithrilMine;
using UnityEngine;

public static class GameWorld
{
    private static readonly string[] Ingredients =
    {
        "Copper", "Bronze", "Iron", "Silver", "BlackMetal", "AxeBlackMetal", "BoneFragments", "Chitin", "Thunderstone", "Amber",
        "YggdrasilWood", "AmberPearl", "Eitr", "Ruby", "ElderBark", "SurtlingCore", "GreydwarfEye", "Resin", "YmirRemains", "Stone"
    };
    private static readonly string[] Creatures = { "Wolf", "Fenring_Cultist", "Fenring", "Goblin", "GoblinShaman", "GoblinBrute" };

    public static Plugin Plugin;
    public static ZNetScene Scene;
    public static ObjectDB ObjectDB;
    public static ZoneSystem ZoneSystem;

    // Like the mod loader: the plug-in is added to a new GameObject, which wakes it.
    public static void LoadPlugin() => Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    public static void WakeScenes()
    {
        new GameObject("FejdStartup").AddComponent<FejdStartup>();

        Scene = Wake<ZNetScene>("_NetScene", scene => scene.m_prefabs.AddRange(GamePrefabs()));
        ObjectDB = Wake<ObjectDB>("_ObjectDB", _ => { });
        ZoneSystem = Wake<ZoneSystem>("_ZoneSystem", _ => { });
        ZoneSystem.SetupLocations();
        // A second world load validates the vegetation again.
        ZoneSystem.ValidateVegetation();
        ZoneSystem.ValidateVegetation();
    }

    // A scene object's serialized fields are set before it wakes.
    private static T Wake<T>(string name, System.Action<T> setUp) where T : Component, new()
    {
        GameObject gameObject = new(name);
        gameObject.SetActive(false);
        T component = gameObject.AddComponent<T>();
        setUp(component);
        gameObject.SetActive(true);
        return component;
    }

    private static GameObject Prefab<T>(string name) where T : Component, new()
    {
        GameObject prefab = new(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    private static IEnumerable<GameObject> GamePrefabs()
    {
        yield return Prefab<Smelter>("smelter");
        foreach (string station in new[] { "forge", "piece_workbench", "piece_artisanstation" }) yield return Prefab<CraftingStation>(station);
        foreach (string item in Ingredients) yield return Prefab<ItemDrop>(item);
        foreach (string tool in new[] { "Hammer", "Cultivator", "Hoe" })
        {
            GameObject prefab = Prefab<ItemDrop>(tool);
            prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = Prefab<PieceTable>($"_{tool}PieceTable").GetComponent<PieceTable>();
            yield return prefab;
        }
        GameObject pickaxe = Prefab<ItemDrop>("PickaxeBlackMetal");
        pickaxe.GetComponent<ItemDrop>().m_itemData.m_shared.m_spawnOnHitTerrain = new GameObject("digg_pickaxe");
        yield return pickaxe;
        foreach (string creature in Creatures) yield return new GameObject(creature);
        yield return Prefab<CharacterDrop>("Eikthyr");
        yield return Prefab<Trader>("Haldor");
    }

    // A placed instance of each mine, as world generation would place them.
    public static List<GameObject> PlaceMines() => ZoneSystem.m_locations.Select(location => Object.Instantiate(location.m_prefab)).ToList();

    public static GameObject Place(string prefabName, Vector3 position)
    {
        GameObject instance = Object.Instantiate(Scene.GetPrefab(prefabName));
        instance.transform.position = position;
        return instance;
    }

    // The bundle's art is not drawn, so a prefab gets a renderer whose material carries the
    // bundle's copy of a shader; the game may have loaded a shader of that name too.
    public static Material GiveRenderer(string prefabName, string shaderName)
    {
        GameObject prefab = LocationManager.Location.PrefabManager.RegisterAssetBundle("mithrilbundle").LoadAsset<GameObject>(prefabName);
        Material material = new(new Shader { name = shaderName });
        prefab.AddComponent<Renderer>().sharedMaterials = new[] { material };
        return material;
    }

    public static ItemDrop.SharedData Shared(string prefabName) => Scene.GetPrefab(prefabName).GetComponent<ItemDrop>().m_itemData.m_shared;

    // The mithril finder's pings so far.
    public static int Pings() => Resources.FindObjectsOfTypeAll<GameObject>().Count(o => o.name == "_bmm_vfx_WishbonePing(Clone)");

    // On quit the plug-in is destroyed.
    public static void Quit() => Object.Destroy(Plugin.gameObject);
}
