// Stand-in for the host game's things, maps, damage and randomness, written from the mod's calls so
// that the mod builds and runs without the game. Explosions and weather are only recorded on the map;
// nothing is rendered or simulated.
namespace Verse
{
    public class ThingDef : Def { }

    public struct IntVec3
    {
        public int x, z;
        public IntVec3(int x, int z) { this.x = x; this.z = z; }
        public override string ToString() => $"({x}, {z})";
    }

    public class Thing
    {
        public Map Map;
        public IntVec3 Position;
        /// <summary>
        /// Every thing starts at a fixed 100 hit points here, where the game takes the maximum from
        /// the thing's def.
        /// </summary>
        public float HitPoints = 100;
        public DamageResult TakeDamage(DamageInfo dinfo) => dinfo.Def.Worker.Apply(dinfo, this);
    }

    public class Pawn : Thing
    {
        public Pawn_HealthTracker health;
        /// <summary>
        /// Every pawn gets the same seven parts here, rather than a body built from its race's def.
        /// </summary>
        public List<BodyPartRecord> body = new[] { ("torso", 40), ("head", 25), ("brain", 10), ("left arm", 30), ("right arm", 30), ("left leg", 30), ("right leg", 30) }
            .Select(part => new BodyPartRecord { label = part.Item1, maxHealth = part.Item2 }).ToList();
        public bool Dead { get; internal set; }
        public bool Downed { get; set; }
        public Pawn() => health = new Pawn_HealthTracker(this);

        // The host's tick: every comp of every hediff, skipping hediffs that a comp removed this tick.
        public void Tick()
        {
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList())
            {
                foreach (HediffComp comp in hediff.comps.Where(_ => health.hediffSet.hediffs.Contains(hediff)))
                {
                    // The adjustment a comp returns is dropped here, while the game adds it to the
                    // hediff's severity after its comps tick.
                    float severityAdjustment = 0f;
                    comp.CompPostTick(ref severityAdjustment);
                }
            }
        }
    }

    public class Map
    {
        public WeatherManager weatherManager = new();
        public List<Explosion> explosions = new();
    }

    public class WeatherManager
    {
        public WeatherEventHandler eventHandler = new();
    }

    public class WeatherEventHandler
    {
        public List<WeatherEvent> events = new();
        public void AddEvent(WeatherEvent weatherEvent) => events.Add(weatherEvent);
    }

    public class WeatherEvent
    {
        public Map map;
        public WeatherEvent(Map map) => this.map = map;
    }

    public class Explosion
    {
        public IntVec3 center;
        public float radius, spawnChance, chanceToStartFire;
        public DamageDef damType;
        public int damAmount, spawnCount;
        public ThingDef spawnThing;
    }

    public static class GenExplosion
    {
        /// <summary>
        /// Only the listed fields are kept. Instigator, sound, weapon, projectile, neighbour
        /// spawning, pre-spawn and falloff are ignored, though the game's explosion uses them.
        /// </summary>
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator, int damAmount,
            object sound, ThingDef weapon, ThingDef projectile, ThingDef spawnThing, float spawnChance, int spawnCount, bool spawnOnNeighbours,
            ThingDef preSpawnThing, float preSpawnChance, int preSpawnCount, float chanceToStartFire, bool damageFalloff) =>
            map.explosions.Add(new Explosion
            {
                center = center, radius = radius, damType = damType, damAmount = damAmount, spawnThing = spawnThing,
                spawnChance = spawnChance, spawnCount = spawnCount, chanceToStartFire = chanceToStartFire,
            });
    }

    public class DamageDef : Def
    {
        public Type workerClass = typeof(DamageWorker);
        private DamageWorker worker;
        private HediffDef injury;
        public DamageWorker Worker => worker ??= (DamageWorker)Activator.CreateInstance(workerClass);
        // The injury that the base worker puts on the hit part.
        public HediffDef InjuryDef => injury ??= new HediffDef { defName = defName, hediffClass = typeof(Hediff_Injury), tendable = true };
    }

    public struct DamageInfo
    {
        public readonly DamageDef Def;
        public readonly float Amount;
        public readonly BodyPartRecord HitPart;

        public DamageInfo(DamageDef def, float amount, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null) =>
            (Def, Amount, HitPart) = (def, amount, hitPart);
    }

    public class DamageResult { }

    public class DamageWorker
    {
        // An injury of the amount on the hit part of a pawn, which dies once its brain has taken as much
        // as it can bear; a thing that is no pawn loses hit points.
        public virtual DamageResult Apply(DamageInfo dinfo, Thing victim)
        {
            if (victim is Pawn pawn)
            {
                HediffSet set = pawn.health.hediffSet;
                pawn.health.AddHediff(dinfo.Def.InjuryDef, dinfo.HitPart).Severity = dinfo.Amount;
                BodyPartRecord brain = set.GetBrain();
                if (dinfo.HitPart == brain && set.hediffs.Where(h => h is Hediff_Injury && h.Part == brain).Sum(h => h.Severity) >= brain.maxHealth)
                {
                    pawn.Dead = true;
                }
            }
            else
            {
                victim.HitPoints -= dinfo.Amount;
            }
            return new DamageResult();
        }
    }

    public static class Rand
    {
        internal static Random random = new();
        public static int Seed { set => random = new Random(value); }
        public static bool Chance(float chance) => random.NextDouble() < chance;
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public struct FloatRange
    {
        public float min, max;
        public FloatRange(float min, float max) { this.min = min; this.max = max; }
    }

    public static class GenCollection
    {
        public static bool TryRandomElement<T>(this IEnumerable<T> source, out T result)
        {
            List<T> list = source.ToList();
            result = list.Count > 0 ? list[Rand.random.Next(list.Count)] : default;
            return list.Count > 0;
        }
    }
}

namespace Verse.AI { internal class Placeholder { } }
namespace UnityEngine { internal class Placeholder { } }
