// Starts MithrilMine in the stand-in host and prints what each of its jobs produced.
// Usage: dotnet run --project example -- [days]; each line of standard input is typed into the
// game console after the days are played.
using System;
using System.IO;
using System.Linq;
using MithrilMine;
using UnityEngine;
using Object = UnityEngine.Object;

// Runs the plug-in through a scripted session and prints what each of its jobs left in the game's
// objects. The plug-in is loaded and the wishbone prefab given a renderer before the scenes wake,
// so the FejdStartup shader swap can be seen. Listings follow of recipes, build tables, mine
// locations, the smelter, tools, deposits and drops. Then play is simulated: equipping items,
// walking a wishbone wearer to a deposit, playing mornings and console lines over placed mines,
// stepping the elevator and a platform, and quitting. Without an argument 30 mornings are played;
// an argument that is not a number makes int.Parse throw.
int days = args.Length > 0 ? int.Parse(args[0]) : 30;

GameWorld.LoadPlugin();
// The path is relative, so GetFullPath shows where under the working directory the file is read
// and saved.
Console.WriteLine($"Config file: {Path.GetFullPath(GameWorld.Plugin.Config.ConfigFilePath)}");

// This shader must exist before WakeScenes, because the FejdStartup postfix searches all loaded
// shaders for one with the material's shader name that is not the material's own shader.
Shader gameShader = new() { name = "Custom/Item" };
Material wishboneMaterial = GameWorld.GiveRenderer("BMM_GoldenWishbone", gameShader.name);
// Reference equality tells apart the two shaders that share a name; before the scenes wake, the
// material still holds the copy GiveRenderer made.
Console.WriteLine($"Wishbone shader before FejdStartup: {(wishboneMaterial.shader == gameShader ? "game's" : "bundle's")} {wishboneMaterial.shader.name}");
GameWorld.WakeScenes();
Console.WriteLine($"Wishbone shader after FejdStartup:  {(wishboneMaterial.shader == gameShader ? "game's" : "bundle's")} {wishboneMaterial.shader.name}");
ZNetScene scene = GameWorld.Scene;

Section("Recipes");
foreach (Recipe recipe in GameWorld.ObjectDB.m_recipes)
{
    string station = recipe.m_craftingStation != null ? recipe.m_craftingStation.name : "none";
    // A per-level amount is shown only when it is above zero: Copper 5 with 0 per level prints
    // "Copper 5", and with 2 per level "Copper 5 (+2/level)".
    string resources = string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem.name} {r.m_amount}" + (r.m_amountPerLevel > 0 ? $" (+{r.m_amountPerLevel}/level)" : "")));
    Console.WriteLine($"{recipe.name}: {recipe.m_amount} x {recipe.m_item.name} at {station} {recipe.m_minStationLevel}{(recipe.m_enabled ? "" : " [disabled]")} <- {resources}");
}

Section("Hammer build table");
foreach (GameObject prefab in GameWorld.Shared("Hammer").m_buildPieces.m_pieces)
{
    Piece piece = prefab.GetComponent<Piece>();
    Console.WriteLine($"{prefab.name}: {piece.m_category} at {piece.m_craftingStation.name} <- " + string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem.name} {r.m_amount}{(r.m_recover ? " refunded" : "")}")));
}

Section("Mine locations");
foreach (ZoneSystem.ZoneLocation location in GameWorld.ZoneSystem.m_locations)
{
    Console.WriteLine($"{location.m_prefab.name}: {location.m_biome}, count {location.m_quantity}, group {location.m_group} {location.m_minDistanceFromSimilar} m apart, "
        + $"distance {location.m_minDistance}-{location.m_maxDistance}, altitude {location.m_minAltitude}-{location.m_maxAltitude}, slope rotation {location.m_slopeRotation}, clear area {location.m_clearArea}");
    // Passing true includes inactive children, so spawners and rocks under hidden parts of a
    // location are listed too.
    foreach (CreatureSpawner spawner in location.m_prefab.GetComponentsInChildren<CreatureSpawner>(true))
        Console.WriteLine($"  {spawner.name} spawns {(spawner.m_creaturePrefab != null ? spawner.m_creaturePrefab.name : "nothing")}");
    foreach (MineRock rock in location.m_prefab.GetComponentsInChildren<MineRock>(true))
        Console.WriteLine($"  {rock.transform.parent.name} drops {rock.m_dropItems.m_dropMin}-{rock.m_dropItems.m_dropMax} of "
            + string.Join(", ", rock.m_dropItems.m_drops.Select(d => $"{d.m_item.name} (weight {d.m_weight})")));
}

Section("Smelter");
foreach (Smelter.ItemConversion conversion in scene.GetPrefab("smelter").GetComponent<Smelter>().m_conversion)
    Console.WriteLine($"{conversion.m_from.name} -> {conversion.m_to.name}");

Section("Mithril tools");
foreach (string tool in new[] { "BMM_MithrilCultivator", "BMM_MithrilHammer", "BMM_MithrilHoe" })
    Console.WriteLine($"{tool} builds from {GameWorld.Shared(tool).m_buildPieces.name}");
Console.WriteLine($"BMM_MithrilPickaxe digs with {GameWorld.Shared("BMM_MithrilPickaxe").m_spawnOnHitTerrain.name}");

Section("Deposits");
foreach (ZoneSystem.ZoneVegetation vegetation in GameWorld.ZoneSystem.m_vegetation)
    Console.WriteLine($"{vegetation.m_prefab.name}: {vegetation.m_biome}, {vegetation.m_min}-{vegetation.m_max}, offset {vegetation.m_groundOffset}, group {vegetation.m_groupSizeMin}-{vegetation.m_groupSizeMax} within {vegetation.m_groupRadius}");

Section("Golden wishbone");
foreach (CharacterDrop.Drop drop in scene.GetPrefab("Eikthyr").GetComponent<CharacterDrop>().m_drops)
    Console.WriteLine($"Eikthyr drops {drop.m_amountMin}-{drop.m_amountMax} {drop.m_prefab.name} at chance {drop.m_chance}, level multiplier {drop.m_levelMultiplier}");
foreach (Trader.TradeItem trade in scene.GetPrefab("Haldor").GetComponent<Trader>().m_items)
    Console.WriteLine($"Haldor sells {trade.m_stack} {trade.m_prefab.name} for {trade.m_price} after {trade.m_requiredGlobalKey}");

Section("Equipment");
// The stub's GetTotalFoodValue always gives 0 eitr, so any higher total printed here comes from a
// patch on it.
Player player = new GameObject("Player").AddComponent<Player>();
PrintEitr();
foreach (string item in new[] { "BMM_Earring_Eitr", "BMM_Earring_FireResist", "BMM_Earring_FrostResist", "BMM_EitrBelt", "BMM_ElementalistBelt", "BMM_HogwartsBelt", "BMM_NecromancerBelt" })
{
    StatusEffect effect = GameWorld.Shared(item).m_equipStatusEffect;
    // AddStatusEffect adds a clone, so the item's own effect is left untouched; nothing here
    // removes the clones, so the totals printed after each equip build up over the loop.
    player.GetSEMan().AddStatusEffect(effect);
    // The cases are tried in order: an SE_Stats with damage mods, then one raising a skill, then
    // any other SE_Stats; an effect of another type, such as SE_AddEitr, falls through to its
    // tooltip.
    string settings = effect switch
    {
        SE_Stats { m_mods.Count: > 0 } stats => string.Join(", ", stats.m_mods.Select(m => $"{m.m_type} {m.m_modifier}")),
        SE_Stats { m_skillLevel: not Skills.SkillType.None } stats => $"{stats.m_skillLevel} +{stats.m_skillLevelModifier}",
        SE_Stats stats => $"{stats.m_modifyAttackSkill} attack, damage x{stats.m_damageModifier}, fire {stats.m_percentigeDamageModifiers.m_fire}, frost {stats.m_percentigeDamageModifiers.m_frost}, "
            + $"lightning {stats.m_percentigeDamageModifiers.m_lightning}, poison {stats.m_percentigeDamageModifiers.m_poison}, spirit {stats.m_percentigeDamageModifiers.m_spirit}",
        _ => effect.m_tooltip
    };
    // An empty display name is left out rather than printed as empty quotes.
    string shownName = effect.m_name != "" ? $" \"{Localization.instance.Localize(effect.m_name)}\"" : "";
    Console.WriteLine($"{item} equips {effect.name}{shownName}: {settings}");
    PrintEitr();
}
ItemDrop.SharedData dvergrBelt = GameWorld.Shared("BMM_DvergrBelt");
Console.WriteLine($"BMM_DvergrBelt eitr regen modifier: {dvergrBelt.m_eitrRegenModifier}");
Console.WriteLine("The config manager sets Eitr Belt Eitr Bonus to 100 and Dvergr Belt Eitr Regen to 1.5:");
// Each set clamps the value to any range the entry was bound with, raises SettingChanged only on a
// real change, and saves the file while SaveOnConfigSet is on; the next lines show whether the
// tooltip and the modifier followed.
Plugin._eitrBeltEitrBonus.Value = 100f;
Plugin._dvergrBeltEitrRegen.Value = 1.5f;
Console.WriteLine($"Wizard's belt tooltip: {GameWorld.Shared("BMM_EitrBelt").m_equipStatusEffect.m_tooltip}");
Console.WriteLine($"BMM_DvergrBelt eitr regen modifier: {dvergrBelt.m_eitrRegenModifier}");
PrintEitr();

Section("Mithril finder");
StatusEffect finder = GameWorld.Shared("BMM_GoldenWishbone").m_equipStatusEffect;
Console.WriteLine($"{Localization.instance.Localize(finder.m_name)}: {Localization.instance.Localize(finder.m_tooltip)}");
// The clone's name begins with the deposit prefab's name, which is what the finder matches beacons
// on, and its Beacon joins Beacon.m_instances when it wakes.
GameObject deposit = GameWorld.Place("BMM_MineRock_Mithril", new Vector3(0, 0, 0));
Console.WriteLine($"A mithril deposit at {deposit.transform.position}, beacon range {deposit.GetComponent<Beacon>().m_range} m");
Player wearer = new GameObject("Wearer").AddComponent<Player>();
// The wearer starts 40 m out and walks 0.25 m per 0.25 s step, reaching the deposit after 160
// steps; within range R the gap between pings is Lerp(1, 5, d/R), so 5 s at the edge, 3 s at half
// range and 1 s at the deposit.
wearer.transform.position = new Vector3(40, 0, 0);
wearer.GetSEMan().AddStatusEffect(finder);
int pings = 0;
for (float time = 0f; time < 40f; time += 0.25f)
{
    wearer.GetSEMan().Update(0.25f);
    int count = GameWorld.Pings();
    // The time printed is the end of the step, and the distance is measured before the move, since
    // the wearer moves only after the effects update.
    if (count > pings) Console.WriteLine($"{time + 0.25f,5:F2} s, {Vector3.Distance(wearer.transform.position, deposit.transform.position),5:F2} m away: ping at {wearer.transform.position}");
    pings = count;
    wearer.transform.position = Vector3.MoveTowards(wearer.transform.position, deposit.transform.position, 0.25f);
}

Section("Mines");
var mines = GameWorld.PlaceMines();
// Each mine must hold at least two RandomSpawn veins; the second is switched off so the later
// listings show whether mornings or console lines bring it back.
foreach (GameObject mine in mines) mine.GetComponentsInChildren<RandomSpawn>(true)[1].SetSpawned(false);
PrintVeins();
EnvMan envMan = new GameObject("_EnvMan").AddComponent<EnvMan>();
Console.WriteLine($"Playing {days} mornings");
// No clock runs here, so each morning is called directly, once per day.
for (int day = 0; day < days; day++) envMan.OnMorning();
PrintVeins();
Terminal terminal = new GameObject("Console").AddComponent<Terminal>();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Only buffer lines added after this count are printed: the echoed input and anything written
    // in answer to it.
    int shown = terminal.m_chatBuffer.Count;
    terminal.m_input.text = line;
    terminal.InputText();
    foreach (string output in terminal.m_chatBuffer.Skip(shown)) Console.WriteLine($"console> {output}");
    PrintVeins();
}

Section("Elevator");
ElevatorShaft elevator = new GameObject("Elevator").AddComponent<ElevatorShaft>();
// Points at heights 0, 3 and 8 give legs of 3 m and 5 m.
elevator.m_points = new[] { 0f, 3f, 8f }.Select(y => new GameObject($"Point {y}") { transform = { position = new Vector3(0, y, 0) } }.transform).ToArray();
// A fixed half-second frame makes each Update's step a known size.
Time.deltaTime = 0.5f;
// Start is called by hand, as no engine loop runs here.
elevator.Start();
for (int frame = 1; frame <= 24; frame++)
{
    elevator.Update();
    Console.WriteLine($"frame {frame,2}: {elevator.transform.position}{(elevator.m_canMove ? "" : " stopped")}");
    // Whatever calls the elevator sends it on again.
    elevator.m_canMove = true;
}
GameObject platform = new("Platform");
platform.AddComponent<ParentPlatformShaft>();
GameObject rider = new("Rider");
// Interpolation is set beforehand so the printouts show whether boarding and leaving change it.
rider.AddComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
// SendMessage calls the platform's OnCollisionEnter with a Collision whose gameObject is the
// rider, as a physics contact would.
platform.SendMessage("OnCollisionEnter", new Collision { gameObject = rider });
Console.WriteLine($"Rider on the platform: parent {rider.transform.parent?.name ?? "none"}, interpolation {rider.GetComponent<Rigidbody>().interpolation}");
platform.SendMessage("OnCollisionExit", new Collision { gameObject = rider });
Console.WriteLine($"Rider off the platform: parent {rider.transform.parent?.name ?? "none"}, interpolation {rider.GetComponent<Rigidbody>().interpolation}");

GameWorld.Quit();
Console.WriteLine("Quit: the config file is saved.");

static void Section(string title) => Console.WriteLine($"\n== {title} ==");

// Reads the first player, not the finder's wearer, so its totals follow only the equipment
// section.
void PrintEitr()
{
    player.GetTotalFoodValue(out _, out _, out float eitr);
    Console.WriteLine($"  eitr total: {eitr}");
}

// For each placed mine, lists every vein, active or not, with whether it is switched on and how
// many rocks it holds, inactive rocks included.
void PrintVeins()
{
    foreach (GameObject mine in mines)
        Console.WriteLine($"  {mine.name}: " + string.Join(", ", mine.GetComponentsInChildren<RandomSpawn>(true)
            .Select(vein => $"{vein.name} {(vein.gameObject.activeSelf ? "shown" : "hidden")} with {vein.GetComponentsInChildren<MineRock>(true).Length} rock(s)")));
}
