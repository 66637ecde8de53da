/*
 * After any pawn dies, awards points to a map when a colonist killed a hostile humanlike, using
 * the formula chosen in settings. The sacrifice job reuses the same formula scaled by the
 * multiplier.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace ColonistEvolution;

[HarmonyPatch(typeof(Pawn), nameof(Pawn.Kill))]
public static class Pawn_Kill_Patch
{
    public static void Postfix(Pawn __instance, DamageInfo? dinfo, Hediff exactCulprit)
    {
        if (__instance == null) return;

        Pawn killer = dinfo?.Instigator as Pawn;
        // Only a pawn instigator counts, so deaths without an instigator, including the altar's
        // execution, award nothing here.
        if (killer == null || !killer.IsColonist) return;

        if (__instance.RaceProps.Humanlike && __instance.Faction != null)
        {
            if (__instance.Faction.HostileTo(Faction.OfPlayer))
            {
                // 尝试获取地图：优先使用受害者的地图，否则使用杀手的地图
                Map map = __instance.Map;
                if (map == null && killer.Map != null)
                    map = killer.Map;

                // With no map on either pawn, the kill is not rewarded.
                if (map == null) return;

                // 授予恩赐点数给地图
                EvolutionMapComponent mapComponent = map.GetComponent<EvolutionMapComponent>();
                if (mapComponent != null)
                {
                    int earnedEP = CalculateEP(__instance);
                    mapComponent.AddEP(earnedEP);
                }
            }
        }
    }

    private static int CalculateEP(Pawn victim)
    {
        EvolutionSettings settings = EvolutionModSettings.settings;
        if (settings == null) return EvolutionMod.EPPerKill;

        switch (settings.calculationMode)
        {
            case EPcalculationMode.ByValue:
                // A victim worth 1500 at 5% gives 75; any result that rounds below 1 is raised to
                // 1.
                int valueEP = Mathf.RoundToInt(victim.MarketValue * (settings.valuePercentage / 100f));
                return Mathf.Max(1, valueEP);

            // A combat power of 120 at 10% gives 12, again with a floor of 1.
            case EPcalculationMode.ByRaidPoints:
                int raidEP = Mathf.RoundToInt(GetRaidPointsForPawn(victim) * (settings.raidPointsPercentage / 100f));
                return Mathf.Max(1, raidEP);

            case EPcalculationMode.PerEnemy:
            default:
                return EvolutionMod.EPPerKill;
        }
    }

    public static int CalculateSacrificeEP(Pawn victim)
    {
        int baseEP = CalculateEP(victim);
        int multiplier = EvolutionModSettings.settings?.sacrificeMultiplier ?? 3;
        // A base of 12 with multiplier 3 yields 36; null settings give a base of 1 times 3.
        return baseEP * multiplier;
    }

    private static float GetRaidPointsForPawn(Pawn pawn)
    {
        if (pawn == null) return 0f;

        // 使用 PawnKindDef 的基础攻击力作为袭击点数的近似值
        float points = pawn.kindDef.combatPower;
        // Falls back to a hundredth of market value when the kind has no combat power, so a pawn
        // worth 900 counts as 9.
        if (points <= 0)
        {
            // 如果没有 combatPower，使用市场价值 * 0.01 作为近似
            points = pawn.MarketValue * 0.01f;
        }

        return points;
    }
}
