/*
 * Checks the equip status effects of earrings and belts, the Mithril Finder's pings, localized
 * names, shader replacement, and the elevator and platform components. Eitr is read through
 * Player.GetTotalFoodValue on players built by TestWorld.Wearing, which adds the equip status
 * effect of each named item. The component facts build bare game objects and drive Start, Update
 * or collision messages by hand, so each step can be watched without a running game loop.
 */
using System.Linq;
using MithrilMine.Functions;
using UnityEngine;
using Xunit;

public class EquipmentAndComponentTests
{
    /// <summary>
    /// Keeps only the third out value, the eitr total, and discards the other two.
    /// </summary>
    private static float Eitr(Player player)
    {
        player.GetTotalFoodValue(out _, out _, out float eitr);
        return eitr;
    }

    [Fact]
    public void EitrEarringAndWizardsBelt_AddEitrOnlyWhileTheirEffectIsOn()
    {
        _ = TestWorld.Scene;
        // A player with no effects has zero eitr, and effects that carry no eitr bonus keep it at
        // zero, so the later values come only from the earring and the belt.
        Assert.Equal(0f, Eitr(TestWorld.Wearing()));
        Assert.Equal(0f, Eitr(TestWorld.Wearing("BMM_Earring_FireResist", "BMM_HogwartsBelt")));
        // The earring's 50 comes from the Earrings Eitr line in the config file that TestWorld
        // writes.
        Assert.Equal(50f, Eitr(TestWorld.Wearing("BMM_Earring_Eitr")));
        Assert.Equal(72f, Eitr(TestWorld.Wearing("BMM_EitrBelt")));
        // The bonuses add up: 50 from the earring plus 72 from the belt gives 122.
        Assert.Equal(122f, Eitr(TestWorld.Wearing("BMM_Earring_Eitr", "BMM_EitrBelt")));
        // The tooltip text is built from the configured bonus.
        Assert.Equal("Eitr +50", GameWorld.Shared("BMM_Earring_Eitr").m_equipStatusEffect.m_tooltip);
    }

    [Fact]
    public void OtherEarringsAndBelts_CarryTheirEffects()
    {
        _ = TestWorld.Scene;
        SE_Stats Stats(string item) => (SE_Stats)GameWorld.Shared(item).m_equipStatusEffect;
        // Single fails if a resistance earring carries more than one damage modifier.
        Assert.Equal((HitData.DamageType.Fire, HitData.DamageModifier.VeryResistant), Stats("BMM_Earring_FireResist").m_mods.Select(m => (m.m_type, m.m_modifier)).Single());
        Assert.Equal((HitData.DamageType.Frost, HitData.DamageModifier.VeryResistant), Stats("BMM_Earring_FrostResist").m_mods.Select(m => (m.m_type, m.m_modifier)).Single());
        Assert.Equal((Skills.SkillType.ElementalMagic, 30f), (Stats("BMM_ElementalistBelt").m_skillLevel, Stats("BMM_ElementalistBelt").m_skillLevelModifier));
        Assert.Equal((Skills.SkillType.BloodMagic, 30f), (Stats("BMM_NecromancerBelt").m_skillLevel, Stats("BMM_NecromancerBelt").m_skillLevelModifier));
        SE_Stats hogwarts = Stats("BMM_HogwartsBelt");
        HitData.DamageTypes elements = hogwarts.m_percentigeDamageModifiers;
        Assert.Equal((Skills.SkillType.ElementalMagic, 3f), (hogwarts.m_modifyAttackSkill, hogwarts.m_damageModifier));
        // Each of the five elemental percentages must equal 0.3 to five decimal places, which
        // allows for float rounding.
        Assert.All(new[] { elements.m_fire, elements.m_frost, elements.m_lightning, elements.m_poison, elements.m_spirit }, value => Assert.Equal(0.3f, value, 5));
        Assert.Equal(1f, GameWorld.Shared("BMM_DvergrBelt").m_eitrRegenModifier);
    }

    [Fact]
    public void MithrilFinder_PingsMoreOftenNearerADeposit_AndNotWithoutOne()
    {
        // A single deposit is placed at x = 1000, so the test positions put the wearer 1, 18 and
        // 30 units from it.
        GameWorld.Place("BMM_MineRock_Mithril", new Vector3(1000, 0, 0));
        int PingsOver(float seconds, Vector3 position)
        {
            // Each call makes a new wearer, so the status effect's timers start over for every
            // distance.
            Player wearer = TestWorld.Wearing("BMM_GoldenWishbone");
            wearer.transform.position = position;
            int before = GameWorld.Pings();
            // Advances the status effects in quarter-second ticks, 80 ticks for 20 seconds, and
            // counts the pings that happen during them.
            for (float time = 0f; time < seconds; time += 0.25f) wearer.GetSEMan().Update(0.25f);
            return GameWorld.Pings() - before;
        }
        int near = PingsOver(20f, new Vector3(1001, 0, 0));
        int far = PingsOver(20f, new Vector3(1018, 0, 0));
        // The near position must ping more than twice as often as the far one, and the far one
        // must still ping; the message shows both counts if the check fails.
        Assert.True(near > 2 * far && far > 0, $"{near} pings near, {far} far");
        // At 30 units there are no pings at all, so the finder's reach ends somewhere between 18
        // and 30.
        Assert.Equal(0, PingsOver(20f, new Vector3(1030, 0, 0)));
    }

    [Fact]
    public void Localizer_LoadsTheModsTexts()
    {
        _ = TestWorld.Scene;
        // Localize turns the status effect's name token into the English text loaded from the
        // plug-in.
        Assert.Equal("Eitr Earring", Localization.instance.Localize(GameWorld.Shared("BMM_Earring_Eitr").m_equipStatusEffect.m_name));
        Assert.Equal("Mithril Finder", Localization.instance.Localize(GameWorld.Shared("BMM_GoldenWishbone").m_equipStatusEffect.m_name));
    }

    [Fact]
    public void ShaderReplacer_GivesMaterialsTheGamesShader_AndKeepsTheirOwnWhereTheGameLacksIt()
    {
        _ = TestWorld.Scene;
        // The wishbone's material names the game's shader, so it ends up holding the very shader
        // object the game uses; the ping's material names a shader the game lacks, so it keeps its
        // own.
        Assert.Same(TestWorld.GameShader, TestWorld.WishboneMaterial.shader);
        Assert.Equal("Custom/NotInGame", TestWorld.PingMaterial.shader.name);
    }

    [Fact]
    public void Elevator_StopsAtEachPointAndTurnsBackAtBothEnds()
    {
        ElevatorShaft elevator = new GameObject("Elevator").AddComponent<ElevatorShaft>();
        // Three points at heights 0, 3 and 8 give the shaft two segments.
        elevator.m_points = new[] { 0f, 3f, 8f }.Select(y => new GameObject("Point") { transform = { position = new Vector3(0, y, 0) } }.transform).ToArray();
        // A fixed half-second frame makes every Update move the car by a known step.
        Time.deltaTime = 0.5f;
        elevator.Start();
        var stops = new System.Collections.Generic.List<float>();
        for (int frame = 0; frame < 30; frame++)
        {
            elevator.Update();
            // m_canMove is false on the frame the car reaches a point; that height is recorded,
            // and m_canMove is set back to true so the next frame moves on without waiting.
            if (!elevator.m_canMove) stops.Add(elevator.transform.position.y);
            elevator.m_canMove = true;
        }
        // Over 30 frames the car stops at 0, 3 and 8, turns back down through 3 to 0, then turns
        // up again to 3, so both ends reverse it.
        Assert.Equal(new[] { 0f, 3f, 8f, 3f, 0f, 3f }, stops);
    }

    [Fact]
    public void Platform_CarriesARiderUntilItLeaves()
    {
        GameObject platform = new("Platform");
        platform.AddComponent<ParentPlatformShaft>();
        GameObject rider = new("Rider");
        Rigidbody body = rider.AddComponent<Rigidbody>();
        body.interpolation = RigidbodyInterpolation.Interpolate;

        // SendMessage calls the component's collision handler by name, as the physics engine
        // would.
        platform.SendMessage("OnCollisionEnter", new Collision { gameObject = rider });
        Assert.Same(platform.transform, rider.transform.parent);
        // While the rider is parented, its interpolation is turned off.
        Assert.Equal(RigidbodyInterpolation.None, body.interpolation);

        platform.SendMessage("OnCollisionExit", new Collision { gameObject = rider });
        Assert.Null(rider.transform.parent);
        // On exit, the rider gets back the interpolation it had before, so the component must
        // remember that setting between the two calls.
        Assert.Equal(RigidbodyInterpolation.Interpolate, body.interpolation);
    }
}
