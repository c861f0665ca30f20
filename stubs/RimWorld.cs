// Stand-in for the host game's defs and weather event that the mod reaches through RimWorld.
using Verse;

namespace RimWorld
{
    public static class DamageDefOf
    {
        public static DamageDef SurgicalCut = new() { defName = "SurgicalCut" };
        public static DamageDef EMP = new() { defName = "EMP" };
        public static DamageDef Bomb = new() { defName = "Bomb" };
        public static DamageDef Stun = new() { defName = "Stun" };
        public static DamageDef Flame = new() { defName = "Flame" };
    }

    public static class HediffDefOf
    {
        public static HediffDef FoodPoisoning = new() { defName = "FoodPoisoning" };
    }

    public static class ThingDefOf
    {
        public static ThingDef FilthBlood = new() { defName = "FilthBlood" };
    }

    public class WeatherEvent_LightningStrike : WeatherEvent
    {
        /// <summary>
        /// Only stores the map; in the game this event strikes a cell with fire damage when fired.
        /// </summary>
        public WeatherEvent_LightningStrike(Map map) : base(map) { }
    }
}
