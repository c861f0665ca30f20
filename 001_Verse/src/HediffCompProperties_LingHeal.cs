/*
 * Per-tick hediff comps that strip or mend a pawn's other health conditions. LingHeal removes, per
 * enabled flag, one matching disease, missing part or injury each tick, and only when a category
 * is already empty does it remove one hediff listed in extraHediffs. LingOnlyOne damages the brain
 * when two or more hediffs carry it, and otherwise strips one foreign implant or added part per
 * tick before it moves on to extras. LingCure counts ticks and, every CureTick ticks, tends one
 * hediff and heals one injury.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class HediffCompProperties_LingHeal : HediffCompProperties
    {
        /// <summary>
        /// Defs whose hediffs are removed, at most one per category check per tick, once the
        /// flagged category has nothing left to remove.
        /// </summary>
        public List<HediffDef> extraHediffs = new List<HediffDef>();
        public bool MissBody = false;
        public bool Disease = false;
        public bool Injury = false;
        public HediffCompProperties_LingHeal()
        {
            compClass = typeof(HediffComp_LingHeal);
        }
    }
    public class HediffComp_LingHeal : HediffComp
    {
        public HediffCompProperties_LingHeal Props
        {
            get
            {
                return (HediffCompProperties_LingHeal)this.props;
            }
        }
        /// <summary>
        /// Starts as a private default with an empty list. CompPostMake swaps it for the shared
        /// Props object, so ExtraHediffs and the saved list follow whichever object is current.
        /// </summary>
        private HediffCompProperties_LingHeal TheProps = new HediffCompProperties_LingHeal();
        private List<HediffDef> ExtraHediffs
        {
            get
            {
                return TheProps.extraHediffs;
            }
        }
        public override void CompPostMake()
        {
            base.CompPostMake();
            this.TheProps = this.Props;
        }
        public override void CompExposeData()
        {
            base.CompExposeData();
            // Saves and loads the list through TheProps, so after CompPostMake this reads and
            // writes the list on the shared Props object.
            Scribe_Collections.Look<HediffDef>(ref this.TheProps.extraHediffs, "extraHediffs", LookMode.Def);
        }
        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            // The three checks run in sequence each tick, so one tick can remove up to three
            // flagged hediffs plus up to three extras.
            if (this.Props.Disease)
            {
                if (Del_Disease(Pawn))
                {
                    RemoveExtra(Pawn, ExtraHediffs);
                }
            }
            if (this.Props.MissBody)
            {
                if (Del_MissingPart(Pawn))
                {
                    RemoveExtra(Pawn, ExtraHediffs);
                }
            }
            if (this.Props.Injury)
            {
                if (Del_Injury(Pawn))
                {
                    RemoveExtra(Pawn, ExtraHediffs);
                }
            }
        }
        /// <summary>
        /// Returns true only when no matching hediff was found. For example, with two such
        /// diseases, one goes on the first tick, the other on the second, and extras begin on the
        /// third.
        /// </summary>
        private bool Del_Disease(Pawn pawn)
        {
            // An exact float comparison: only defs whose lethalSeverity is exactly 1 match.
            Hediff disease = pawn.health.hediffSet.hediffs.Find(x => x.def.lethalSeverity == 1);
            if (disease != null)
            {

                pawn.health.RemoveHediff(disease);
                return false;
            }
            return true;
        }
        private bool Del_MissingPart(Pawn pawn)
        {
            Hediff hediff = pawn.health.hediffSet.hediffs.Find(x => x is Hediff_MissingPart);
            if (hediff != null)
            {

                pawn.health.RemoveHediff(hediff);
                return false;
            }
            return true;
        }
        private bool Del_Injury(Pawn pawn)
        {
            Hediff hediff = pawn.health.hediffSet.hediffs.Find(x => x is Hediff_Injury);
            if (hediff != null)
            {

                pawn.health.RemoveHediff(hediff);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the first hediff whose def is listed, and nothing else.
        /// </summary>
        private void RemoveExtra(Pawn pawn, List<HediffDef> extraHediffs)
        {
            if (extraHediffs == null)
            {
                return;
            }
            foreach (Hediff hediff in pawn.health.hediffSet.hediffs)
            {
                if (extraHediffs.Contains(hediff.def))
                {
                    pawn.health.RemoveHediff(hediff);
                    // Leaving the loop right after RemoveHediff matters, because continuing a
                    // foreach over a List that was just changed throws on the next step.
                    break;
                }
            }
        }
    }


    /////
    public class HediffCompProperties_LingOnlyOne : HediffCompProperties
    {
        public List<HediffDef> extraHediffs = new List<HediffDef>();
        public HediffCompProperties_LingOnlyOne()
        {
            compClass = typeof(HediffComp_LingOnlyOne);
        }
    }
    public class HediffComp_LingOnlyOne : HediffComp
    {
        public HediffCompProperties_LingOnlyOne Props
        {
            get
            {
                return (HediffCompProperties_LingOnlyOne)this.props;
            }
        }
        private HediffCompProperties_LingOnlyOne TheProps = new HediffCompProperties_LingOnlyOne();
        private List<HediffDef> ExtraHediffs
        {
            get
            {
                return TheProps.extraHediffs;
            }
        }
        public override void CompPostMake()
        {
            base.CompPostMake();
            this.TheProps = this.Props;
        }
        public override void CompExposeData()
        {
            base.CompExposeData();
            Scribe_Collections.Look<HediffDef>(ref this.TheProps.extraHediffs, "extraHediffs", LookMode.Def);
        }
        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            // Extras are only reached on ticks where no foreign implant or added part remained.
            if (DelOtherHediff(Pawn))
            {
                RemoveExtra(Pawn, ExtraHediffs);
            }
        }
        private bool DelOtherHediff(Pawn pawn)
        {
            // The count includes this hediff itself, and every hediff with this comp runs the
            // check, so two of them trigger the damage twice per tick.
            List<Hediff> hediffs = pawn.health.hediffSet.hediffs.FindAll(x => x.TryGetComp<HediffComp_LingOnlyOne>() != null);
            if (hediffs.Count >= 2)
            {
                // A surgical-cut hit of 99999 aimed at the brain part. It repeats every tick while
                // the count stays at two or more.
                pawn.TakeDamage(new DamageInfo(RimWorld.DamageDefOf.SurgicalCut, 99999, -1f, null, pawn.health.hediffSet.GetBrain()));
            }
            // Matches implants and added parts that lack this comp, so the comp's own hediffs are
            // never removed here.
            Hediff hediff = pawn.health.hediffSet.hediffs.Find(x => (x is Hediff_Implant && x.TryGetComp<HediffComp_LingOnlyOne>() == null) || (x is Hediff_AddedPart && x.TryGetComp<HediffComp_LingOnlyOne>() == null));
            if (hediff != null)
            {
                pawn.health.RemoveHediff(hediff);
                return false;
            }
            return true;
        }
        private void RemoveExtra(Pawn pawn, List<HediffDef> extraHediffs)
        {
            if (extraHediffs == null)
            {
                return;
            }
            foreach (Hediff hediff in pawn.health.hediffSet.hediffs)
            {
                if (extraHediffs.Contains(hediff.def))
                {
                    pawn.health.RemoveHediff(hediff);
                    // As above, breaking is required after removing from the list being
                    // enumerated.
                    break;
                }
            }
        }
    }


    /////
    public class HediffCompProperties_LingCure : HediffCompProperties
    {
        /// <summary>
        /// Range from which a tend quality is drawn at random for each tend.
        /// </summary>
        public FloatRange TendQuality;
        public float CureAmount = 1;
        /// <summary>
        /// Tick period for both actions. With 60, the 60th tick acts and resets the counter. Any
        /// value of 1 or less acts on every tick.
        /// </summary>
        public int CureTick = 1;
        public bool Cure = false;
        public bool Bind = false;
        public HediffCompProperties_LingCure()
        {
            compClass = typeof(HediffComp_LingCure);
        }
    }
    public class HediffComp_LingCure : HediffComp
    {
        public HediffCompProperties_LingCure Props
        {
            get
            {
                return (HediffCompProperties_LingCure)this.props;
            }
        }
        public int CureTick
        {
            get
            {
                return Props.CureTick;
            }
        }
        /// <summary>
        /// The counter only moves while the pawn is alive.
        /// </summary>
        private int tick = 0;
        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            if (Pawn.Dead)
            {
                return;
            }
            tick++;

            if (Props.Bind && tick >= CureTick)
            {
                // Tends only the first hediff that is tendable and not yet tended, so a pawn with
                // several wounds gets one tended per period.
                for (int i = 0; i < Pawn.health.hediffSet.hediffs.Count; i++)
                {
                    if (Pawn.health.hediffSet.hediffs[i].TendableNow && !Pawn.health.hediffSet.hediffs[i].IsTended())
                    {
                        Pawn.health.hediffSet.hediffs[i].Tended(Rand.Range(Props.TendQuality.min, Props.TendQuality.max), 0);
                        break;
                    }
                }
            }
            if (Props.Cure && tick >= CureTick)
            {
                // Heals only the first injury in list order by CureAmount each period. Later
                // injuries wait until earlier ones are gone from the list.
                for (int i = 0; i < Pawn.health.hediffSet.hediffs.Count; i++)
                {
                    Hediff_Injury hediffInjury = Pawn.health.hediffSet.hediffs[i] as Hediff_Injury;
                    if (hediffInjury != null)
                    {
                        hediffInjury.Heal(Props.CureAmount);
                        break;
                    }
                }
            }
            // The reset comes after both actions, so Bind and Cure fire on the same tick.
            if (tick >= CureTick)
            {
                tick = 0;
            }
        }
    }
}
