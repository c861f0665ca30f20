/*
 * A damage worker that, on each hit, may trigger a lightning strike, gives a pawn food poisoning,
 * and sets off four small explosions at the victim's cell before the normal damage. A hediff comp
 * counts ticks and, once the configured count is reached, makes one roll for an EMP blast and a
 * flame hit on a random body part.
 */
using RimWorld;
using Verse;

namespace LingTheArm
{
	public class LingTheArmDMG : DamageWorker
	{
		public float RandomLightningStrikeChance = 0.8f;

		public override DamageResult Apply(DamageInfo dinfo, Thing victim)
		{
			Map map = victim.Map;
			WeatherEvent_LightningStrike lightningStrike = new WeatherEvent_LightningStrike(map);
			// With the default 0.8, about 80% of hits add the strike that was built on the line
			// above.
			if (Rand.Chance(this.RandomLightningStrikeChance))
			{
				map.weatherManager.eventHandler.AddEvent(lightningStrike);
			}
			if (victim is Pawn pawn)
			{
				pawn.health.AddHediff(HediffDefOf.FoodPoisoning);
			}
			GenExplosion.DoExplosion(victim.Position, map, 1.5f, DamageDefOf.EMP, null, 133, null, null, null, null, 0f, 0, false, null, 0f, 0, 0.3f, true);
			GenExplosion.DoExplosion(victim.Position, map, 0.5f, DamageDefOf.Bomb, null, 10, null, null, null, null, 0f, 0, false, null, 0f, 0, 0.3f, true);
			GenExplosion.DoExplosion(victim.Position, map, 0.5f, DamageDefOf.Stun, null, 10, null, null, null, null, 0f, 0, false, null, 0f, 0, 0.3f, true);
			GenExplosion.DoExplosion(victim.Position, map, 0.5f, DamageDefOf.Flame, null, 10, null, null, null, null, 0f, 0, false, null, 0f, 0, 0.3f, true);
			return base.Apply(dinfo, victim);
		}
	}

	public class LingTheArmSLF : HediffCompProperties
	{
		public int damageTick = 6000;
		public bool DamageBody = true;
		public bool NoDowned = true;

		public LingTheArmSLF()
		{
			// This links the properties to LingTheArmSLFS, so that comp class is the one created
			// for the hediff.
			this.compClass = typeof(LingTheArmSLFS);
		}
	}

	public class LingTheArmSLFS : HediffComp
	{
		public LingTheArmSLF Props => (LingTheArmSLF)this.props;

		private int tick = 0;

		public override void CompPostTick(ref float severityAdjustment)
		{
			base.CompPostTick(ref severityAdjustment);
			tick++;
			if (tick >= Props.damageTick)
			{
				DealDamage(Pawn);
			}
			// The count resets on every tick while the pawn is downed, so a downed pawn never
			// reaches a damageTick above 1.
			if (base.Pawn.Downed)
			{
				tick = 0;
			}
		}

		private void DealDamage(Pawn pawn)
		{
			if (Rand.Chance(0.01f))
			{
				GenExplosion.DoExplosion(pawn.Position, pawn.Map, 2.5f, DamageDefOf.EMP, null, 33, null, null, null, ThingDefOf.FilthBlood, 0.3f, 1, false, null, 0f, 0, 0.3f, true);
				// If no part is found, part stays null and the flame damage is dealt without a chosen
				// part.
				pawn.health.hediffSet.GetNotMissingParts().TryRandomElement(out BodyPartRecord part);
				pawn.TakeDamage(new DamageInfo(DamageDefOf.Flame, 1, -1f, null, part));
			}
			// The count resets even when the 1% roll fails, so at the default 6000 ticks each
			// window gives just one 1% chance.
			tick = 0;
		}
	}
}
