// Stand-in for the host game's hediff classes, written from the mod's calls so that the mod builds
// and runs without the game: defs, hediffs and their comps, a pawn's health and the in-memory save.
namespace Verse
{
    public class Def
    {
        public string defName;
        public override string ToString() => defName;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffCompProperties> comps = new();
        public float lethalSeverity = -1f;
        public bool tendable;
    }

    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class HediffComp
    {
        public HediffCompProperties props;
        public Hediff parent;
        public Pawn Pawn => parent.pawn;
        public virtual void CompPostMake() { }
        public virtual void CompPostTick(ref float severityAdjustment) { }
        public virtual void CompExposeData() { }
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public BodyPartRecord Part;
        public List<HediffComp> comps = new();
        public float Severity;
        public float? tendQuality;

        // Makes a hediff of the def's class with one comp per comp properties; CompPostMake is left
        // to the caller, since a load does not run it.
        public static Hediff Make(HediffDef def, Pawn pawn, BodyPartRecord part)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            (hediff.def, hediff.pawn, hediff.Part) = (def, pawn, part);
            foreach (HediffCompProperties props in def.comps)
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                (comp.props, comp.parent) = (props, hediff);
                hediff.comps.Add(comp);
            }
            return hediff;
        }

        public T TryGetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();
        public bool TendableNow => def.tendable;
        public bool IsTended() => tendQuality != null;
        public void Tended(float quality, int batchPosition) => tendQuality = quality;
    }

    public class Hediff_Injury : Hediff
    {
        public void Heal(float amount)
        {
            Severity -= amount;
            if (Severity <= 0)
            {
                pawn.health.RemoveHediff(this);
            }
        }
    }

    public class Hediff_MissingPart : Hediff { }
    public class Hediff_Implant : Hediff { }
    public class Hediff_AddedPart : Hediff { }

    public class BodyPartRecord
    {
        public string label;
        public float maxHealth;
        public override string ToString() => label;
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new();
        public BodyPartRecord GetBrain() => pawn.body.Find(part => part.label == "brain");
        public IEnumerable<BodyPartRecord> GetNotMissingParts() =>
            pawn.body.Where(part => !hediffs.Any(h => h is Hediff_MissingPart && h.Part == part));
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet;
        public Pawn_HealthTracker(Pawn pawn) => hediffSet = new HediffSet { pawn = pawn };

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null)
        {
            Hediff hediff = Hediff.Make(def, hediffSet.pawn, part);
            hediff.comps.ForEach(comp => comp.CompPostMake());
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        // The host also refreshes its health caches here; the stand-in keeps none.
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    // The host's save and load of a hediff, with the values kept in memory by label.
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static Dictionary<string, object> values;

        public static Dictionary<string, object> SaveHediff(Hediff hediff)
        {
            values = new Dictionary<string, object>();
            Expose(hediff, LoadSaveMode.Saving);
            return values;
        }

        // As on loading a game: a new hediff of the same def joins the pawn, its comps are made and
        // read their values, and CompPostMake does not run.
        public static void LoadHediff(HediffDef def, Pawn pawn, Dictionary<string, object> saved)
        {
            Hediff hediff = Hediff.Make(def, pawn, null);
            values = saved;
            Expose(hediff, LoadSaveMode.LoadingVars);
            pawn.health.hediffSet.hediffs.Add(hediff);
        }

        private static void Expose(Hediff hediff, LoadSaveMode saveMode)
        {
            mode = saveMode;
            hediff.comps.ForEach(comp => comp.CompExposeData());
            mode = LoadSaveMode.Inactive;
        }
    }

    public enum LookMode { Def }

    // Keeps a copy of the list; the defs in it stay the same objects, as the host finds them by name.
    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.values[label] = list?.ToList();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = Scribe.values.TryGetValue(label, out object saved) ? (List<T>)saved : null;
            }
        }
    }
}
