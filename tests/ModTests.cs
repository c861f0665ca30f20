/*
 * xUnit checks of the mod's hediff comps and damage worker, run against the stub game. Each test
 * builds a pawn with With, ticks it through the stub's Pawn.Tick, and then asserts on one of three
 * things: the defs left in list order, Dead, or the explosions and weather events the stub map
 * records. Defs are compared as objects, since the helper defs have no names. Tests that need
 * repeatable counts set Rand.Seed, which reseeds one static Random used by every test.
 */
using LingTheArm;
using RimWorld;
using Verse;
using Xunit;

// One class, so that the tests that seed the shared Rand run one at a time.
public class ModTests
{
    /// <summary>
    /// Makes an unnamed def whose only comp, if any, comes from props.
    /// </summary>
    static HediffDef Def(Type hediffClass = null, HediffCompProperties props = null) =>
        new() { hediffClass = hediffClass ?? typeof(Hediff), comps = props == null ? new() : new() { props } };
    /// <summary>
    /// Shared by every test. Flu is a tendable hediff with a lethal severity and Cut is a tendable
    /// injury. Extra is the hediff the comps under test list, while Other is listed nowhere and
    /// must survive.
    /// </summary>
    static readonly HediffDef Flu = new() { lethalSeverity = 1, tendable = true }, Cut = new() { hediffClass = typeof(Hediff_Injury), tendable = true },
        Missing = Def(typeof(Hediff_MissingPart)), Implant = Def(typeof(Hediff_Implant)), Added = Def(typeof(Hediff_AddedPart)), Extra = Def(), Other = Def();

    static Pawn With(params HediffDef[] defs)
    {
        var pawn = new Pawn { Map = new Map(), Position = new IntVec3(3, 4) };
        // No part is given, so each hediff sits on the whole body, and each, the carrier included,
        // gets severity 5.
        foreach (HediffDef def in defs) pawn.health.AddHediff(def).Severity = 5;
        return pawn;
    }
    static List<HediffDef> Defs(Pawn pawn) => pawn.health.hediffSet.hediffs.Select(h => h.def).ToList();
    static void Tick(Pawn pawn, int ticks) { for (int i = 0; i < ticks; i++) pawn.Tick(); }
    /// <summary>
    /// Damage 7 lands on a pawn's torso, or on no part for a plain thing, which then loses 7 hit
    /// points.
    /// </summary>
    static void Hit(Thing thing, DamageDef def) => thing.TakeDamage(new DamageInfo(def, 7, hitPart: (thing as Pawn)?.body[0]));
    static (DamageDef, float, int, ThingDef, float, int, float, IntVec3) Boom(Explosion e) =>
        (e.damType, e.radius, e.damAmount, e.spawnThing, e.spawnChance, e.spawnCount, e.chanceToStartFire, e.center);

    [Fact]
    public void LingHealRemovesOneOfEachCategoryOnThenTheListedHediff()
    {
        HediffDef heal = Def(props: new HediffCompProperties_LingHeal { Disease = true, MissBody = true, Injury = true, extraHediffs = { Extra } });
        // One tick must remove the disease, the missing part and the injury together; the listed
        // Extra goes only on the next tick.
        Pawn pawn = With(heal, Flu, Missing, Cut, Extra, Other);
        pawn.Tick();
        Assert.Equal(new[] { heal, Extra, Other }, Defs(pawn));
        pawn.Tick();
        Assert.Equal(new[] { heal, Other }, Defs(pawn));

        // With only Disease set, the missing part and the injury must outlive three ticks while
        // Flu and Extra go.
        heal = Def(props: new HediffCompProperties_LingHeal { Disease = true, extraHediffs = { Extra } });
        pawn = With(heal, Flu, Missing, Cut, Extra);
        Tick(pawn, 3);
        Assert.Equal(new[] { heal, Missing, Cut }, Defs(pawn));
    }

    [Fact]
    public void LingOnlyOneRemovesImplantsAndAddedPartsThenTheListedAndCutsABrainWithTwo()
    {
        HediffDef onlyOne = Def(typeof(Hediff_Implant), new HediffCompProperties_LingOnlyOne { extraHediffs = { Extra } });
        // The carrier is itself an implant, yet only the other Implant may go on the first tick.
        // Added and Extra must be gone within three more ticks, with the pawn alive.
        Pawn pawn = With(onlyOne, Implant, Added, Extra, Other);
        pawn.Tick();
        Assert.Equal(new[] { onlyOne, Added, Extra, Other }, Defs(pawn));
        Tick(pawn, 3);
        Assert.True(Defs(pawn).SequenceEqual(new[] { onlyOne, Other }) && !pawn.Dead);
        // A second carrier is added through AddHediff. One tick later the pawn must be dead from a
        // 99999 hit on the brain, far over its maximum health of 10.
        pawn.health.AddHediff(onlyOne);
        pawn.Tick();
        Assert.True(pawn.Dead);
        Assert.Contains(pawn.health.hediffSet.hediffs, h => h.Part?.label == "brain" && h.Severity == 99999);
    }

    [Fact]
    public void ExtraListOutlivesSaveAndLoad()
    {
        foreach (HediffCompProperties props in new HediffCompProperties[] {
            new HediffCompProperties_LingHeal { Disease = true, extraHediffs = { Extra } }, new HediffCompProperties_LingOnlyOne { extraHediffs = { Extra } } })
        {
            HediffDef def = Def(props: props);
            // The loaded copy is appended last and never runs CompPostMake. Extra vanishing on the
            // first tick therefore shows that the list came back from the save.
            Dictionary<string, object> saved = Scribe.SaveHediff(With(def).health.hediffSet.hediffs[0]);
            Pawn loaded = With(Extra, Other);
            Scribe.LoadHediff(def, loaded, saved);
            loaded.Tick();
            Assert.Equal(new[] { Other, def }, Defs(loaded));
        }
    }

    [Fact]
    public void LingCureTendsAndHealsOncePerCureTickButNotOnTheDead()
    {
        HediffDef cure = Def(props: new HediffCompProperties_LingCure { CureTick = 60, Bind = true, Cure = true, CureAmount = 2, TendQuality = new FloatRange(0.4f, 0.6f) });
        // The cut starts at 5 and CureAmount is 2, so it should read 5 before tick 60, 3 at tick
        // 60 and 1 at tick 120.
        Pawn pawn = With(cure, Flu, Cut);
        Hediff flu = pawn.health.hediffSet.hediffs[1], cut = pawn.health.hediffSet.hediffs[2];
        Tick(pawn, 59);
        Assert.True(!flu.IsTended() && cut.Severity == 5);
        pawn.Tick();
        // At tick 60 the flu is tended with a quality from the 0.4 to 0.6 range; the cut is healed
        // but not tended until tick 120.
        Assert.InRange(flu.tendQuality.Value, 0.4f, 0.6f);
        Assert.True(!cut.IsTended() && cut.Severity == 3);
        Tick(pawn, 60);
        Assert.True(cut.IsTended() && cut.Severity == 1);

        pawn = With(cure, Cut);
        // The brain injury is appended third, so hediffs[1] is still the Cut. On the dead pawn it
        // must stay untended at severity 5 through two cure periods.
        pawn.TakeDamage(new DamageInfo(DamageDefOf.SurgicalCut, 99999, hitPart: pawn.health.hediffSet.GetBrain()));
        Tick(pawn, 120);
        Assert.True(pawn.health.hediffSet.hediffs.All(h => !h.IsTended()) && pawn.health.hediffSet.hediffs[1].Severity == 5);
    }

    /// <summary>
    /// The worker is created once per def and cached, so the chance set here holds for every later
    /// hit with the returned def.
    /// </summary>
    static DamageDef ArmShot(float lightningChance)
    {
        var def = new DamageDef { workerClass = typeof(LingTheArmDMG) };
        ((LingTheArmDMG)def.Worker).RandomLightningStrikeChance = lightningChance;
        return def;
    }

    [Fact]
    public void LingTheArmDMGPoisonsExplodesAndHitsAPawnOrAThing()
    {
        DamageDef shot = ArmShot(1);
        Pawn pawn = With();
        Hit(pawn, shot);
        // The food poisoning must come before the worker's ordinary injury, which keeps severity 7
        // and the torso.
        Assert.Equal(new[] { HediffDefOf.FoodPoisoning, shot.InjuryDef }, Defs(pawn));
        Assert.True(pawn.health.hediffSet.hediffs[1] is { Severity: 7 } injury && injury.Part == pawn.body[0]);
        (DamageDef, float, int, ThingDef, float, int, float, IntVec3) Blast(DamageDef def, float radius, int amount) => (def, radius, amount, null, 0, 0, 0.3f, pawn.Position);
        // Four explosions at the pawn's cell, in this order, each with fire chance 0.3 and nothing
        // spawned: EMP at radius 1.5 and damage 133, then Bomb, Stun and Flame at radius 0.5 and
        // damage 10.
        Assert.Equal(new[] { Blast(DamageDefOf.EMP, 1.5f, 133), Blast(DamageDefOf.Bomb, 0.5f, 10), Blast(DamageDefOf.Stun, 0.5f, 10), Blast(DamageDefOf.Flame, 0.5f, 10) },
            pawn.Map.explosions.Select(Boom));
        Assert.IsType<WeatherEvent_LightningStrike>(Assert.Single(pawn.Map.weatherManager.eventHandler.events));

        var rock = new Thing { Map = new Map() };
        Hit(rock, ArmShot(0));
        // With chance 0, the thing drops from 100 to 93 hit points and still gets the four
        // explosions, but no lightning.
        Assert.True(rock.HitPoints == 93 && rock.Map.explosions.Count == 4 && rock.Map.weatherManager.eventHandler.events.Count == 0);
        Rand.Seed = 3;
        shot = new() { workerClass = typeof(LingTheArmDMG) };
        for (int hit = 0; hit < 500; hit++) Hit(rock, shot);
        // A new def keeps the worker's default chance. The window of 350 to 450 strikes from 500
        // seeded hits is 70% to 90% of them.
        Assert.InRange(rock.Map.weatherManager.eventHandler.events.Count, 350, 450);
    }

    static Pawn Burning(bool downed)
    {
        Rand.Seed = 1;
        Pawn pawn = With(Def(props: new LingTheArmSLF { damageTick = 10 }));
        // The first six parts are marked missing, which leaves the right leg, body[6], as the only
        // target.
        foreach (BodyPartRecord part in pawn.body.Take(6)) pawn.health.AddHediff(Missing, part);
        pawn.Downed = downed;
        // 20000 ticks at damageTick 10 give 2000 chances; the window of 5 to 40 bursts is 0.25% to
        // 2% of them.
        Tick(pawn, 20000);
        return pawn;
    }

    [Fact]
    public void LingTheArmSLFSBurstsOnOneRollPerDamageTickAtAPartNotMissingButNotWhenDowned()
    {
        Pawn pawn = Burning(false);
        Assert.InRange(pawn.Map.explosions.Count, 5, 40);
        Assert.All(pawn.Map.explosions, e => Assert.Equal((DamageDefOf.EMP, 2.5f, 33, ThingDefOf.FilthBlood, 0.3f, 1, 0.3f, pawn.Position), Boom(e)));
        List<Hediff> flames = pawn.health.hediffSet.hediffs.FindAll(h => h.def == DamageDefOf.Flame.InjuryDef);
        Assert.Equal(pawn.Map.explosions.Count, flames.Count);
        // Each burst must leave exactly one Flame injury of severity 1 on the right leg.
        Assert.All(flames, h => Assert.True(h.Part == pawn.body[6] && h.Severity == 1));
        // Downed, the same seed and ticks must produce no burst at all.
        Assert.Empty(Burning(true).Map.explosions);
    }
}
