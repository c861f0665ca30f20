// The host's part: makes the defs that the mod's XML would, pawns with hediffs, ticks them and prints them.
using LingTheArm;
using RimWorld;
using Verse;

// Seeds the stub's shared Random, so lightning rolls, tend qualities and bursts print the same on
// every run.
Rand.Seed = 7;
// Builds a def the way the mod's XML would. It has at most one comp, class Hediff unless one is
// given, and lethalSeverity -1 unless one is passed.
HediffDef Def(string name, Type hediffClass = null, HediffCompProperties props = null, float lethal = -1f, bool tendable = false) =>
    new() { defName = name, hediffClass = hediffClass ?? typeof(Hediff), comps = props == null ? new() : new() { props }, lethalSeverity = lethal, tendable = tendable };
// Severity is printed only for injuries, and tend quality only once a hediff is tended; a healed,
// tended cut reads like "Cut 3 tended 0.52".
string Describe(Hediff h) =>
    h.def + (h.Part != null ? " on " + h.Part : "") + (h is Hediff_Injury ? $" {h.Severity}" : "") + (h.IsTended() ? $" tended {h.tendQuality:0.00}" : "");
void Show(string step, Pawn pawn) =>
    Console.WriteLine($"  {step}: {string.Join(", ", pawn.health.hediffSet.hediffs.Select(Describe))}{(pawn.Dead ? " [dead]" : "")}");
// Ticks the pawn once per step and prints only after the listed ticks, or after every tick when
// none are listed. For example, Run(title, pawn, 120, 59, 60) prints the start, tick 59 and tick
// 60.
void Run(string title, Pawn pawn, int ticks, params int[] shown)
{
    Console.WriteLine(title);
    Show("start", pawn);
    for (int tick = 1; tick <= ticks; tick++)
    {
        pawn.Tick();
        if (shown.Length == 0 || shown.Contains(tick)) Show($"tick {tick}", pawn);
    }
}
string Boom(Explosion e) => $"{e.damType} at {e.center} radius {e.radius} damage {e.damAmount} fire {e.chanceToStartFire}"
    + (e.spawnThing != null ? $" spawning {e.spawnCount} {e.spawnThing} at {e.spawnChance}" : "");

HediffDef flu = Def("Flu", lethal: 1, tendable: true);
HediffDef missing = Def("MissingPart", typeof(Hediff_MissingPart));
HediffDef cut = Def("Cut", typeof(Hediff_Injury), tendable: true);
HediffDef hangover = Def("Hangover");
HediffDef implant = Def("Implant", typeof(Hediff_Implant));
HediffDef bionicArm = Def("BionicArm", typeof(Hediff_AddedPart));
// heal and healDisease share the name LingHeal, so only the run titles tell them apart; both list
// hangover as their extra hediff.
HediffDef heal = Def("LingHeal", props: new HediffCompProperties_LingHeal { Disease = true, MissBody = true, Injury = true, extraHediffs = { hangover } });
HediffDef healDisease = Def("LingHeal", props: new HediffCompProperties_LingHeal { Disease = true, extraHediffs = { hangover } });
HediffDef onlyOne = Def("LingOnlyOne", props: new HediffCompProperties_LingOnlyOne { extraHediffs = { hangover } });
HediffDef cure = Def("LingCure", props: new HediffCompProperties_LingCure { CureTick = 60, Bind = true, Cure = true, CureAmount = 2, TendQuality = new FloatRange(0.4f, 0.9f) });
HediffDef selfBurst = Def("LingTheArmSLF", props: new LingTheArmSLF { damageTick = 2 });
DamageDef armShot = new() { defName = "LingTheArmShot", workerClass = typeof(LingTheArmDMG) };
Pawn With(params HediffDef[] defs)
{
    var pawn = new Pawn { Map = new Map(), Position = new IntVec3(5, 5) };
    // Every hediff, the Ling carrier included, gets severity 5. Only the missing part is placed on
    // a part, body[3], the left arm.
    foreach (HediffDef def in defs) pawn.health.AddHediff(def, def == missing ? pawn.body[3] : null).Severity = 5;
    return pawn;
}

Run("LingHeal (disease, missing part and injury on):", With(heal, flu, missing, cut, hangover), 2);
Run("LingHeal (disease on):", With(healDisease, flu, missing, cut, hangover), 2);
Pawn single = With(onlyOne, implant, bionicArm, hangover, flu);
Run("LingOnlyOne:", single, 3);
// A second carrier joins the same pawn through AddHediff, so its CompPostMake runs, unlike a
// loaded one.
single.health.AddHediff(onlyOne);
Run("LingOnlyOne with a second carrier:", single, 1);
foreach (HediffDef def in new[] { heal, onlyOne })
{
    // A fresh pawn's carrier is saved, then loaded into a pawn that holds only hangover. This
    // shows whether the listed hediff survives the round trip.
    Dictionary<string, object> saved = Scribe.SaveHediff(With(def).health.hediffSet.hediffs[0]);
    Pawn loaded = With(hangover);
    Scribe.LoadHediff(def, loaded, saved);
    Run($"{def} saved and loaded into a new hediff:", loaded, 1);
}
// Ticks 59, 60, 119 and 120 are shown to catch the pawn just before and at each 60-tick mark.
Run("LingCure (CureTick 60, CureAmount 2, TendQuality 0.4~0.9):", With(cure, flu, cut, cut), 120, 59, 60, 119, 120);
Pawn dead = With(cure, cut);
// 99999 on the brain passes its maximum health of 10, so the stub marks the pawn dead before any
// tick.
dead.TakeDamage(new DamageInfo(DamageDefOf.SurgicalCut, 99999, hitPart: dead.health.hediffSet.GetBrain()));
Run("LingCure on a dead pawn:", dead, 60, 60);

// The same ten shots hit a pawn's torso and a plain thing. The thing has no part and loses hit
// points instead.
foreach (Thing target in new[] { With(), new Thing { Map = new Map() } })
{
    for (int hit = 0; hit < 10; hit++) target.TakeDamage(new DamageInfo(armShot, 3, hitPart: (target as Pawn)?.body[0]));
    Console.WriteLine($"LingTheArmDMG, 10 hits on a {(target is Pawn ? "pawn" : "thing")}: hit points {target.HitPoints}, "
        + $"{target.Map.weatherManager.eventHandler.events.Count} lightning strikes, {target.Map.explosions.Count} explosions, the first four:");
    foreach (Explosion e in target.Map.explosions.Take(4)) Console.WriteLine("  " + Boom(e));
    if (target is Pawn pawn) Show("hediffs", pawn);
}

foreach (bool downed in new[] { false, true })
{
    Pawn burning = With(selfBurst);
    burning.Downed = downed;
    // damageTick 2 over 2000 ticks gives 1000 chances to burst; only the last tick is printed.
    Run($"LingTheArmSLFS, damageTick 2, 2000 ticks{(downed ? ", downed" : "")}:", burning, 2000, 2000);
    // Prints the burst count and the fields of the first burst only.
    Console.WriteLine($"  bursts: {burning.Map.explosions.Count}" + string.Concat(burning.Map.explosions.Take(1).Select(e => ", each " + Boom(e))));
}
