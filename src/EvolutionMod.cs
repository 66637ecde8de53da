/*
 * Holds the shared upgrade tables and price rules, and applies the Harmony patches in this
 * assembly once at startup. StatNames fixes which stats can be levelled and seeds each colonist's
 * record, and StatLabels gives each of those names a display label. Cost, refund and bonus are
 * worked out from a stat's level alone.
 */
using System;
using System.Collections.Generic;
using Verse;
using HarmonyLib;

namespace ColonistEvolution;

[StaticConstructorOnStartup]
public static class EvolutionMod
{
    public static readonly List<string> StatNames = new List<string>
    {
        "MoveSpeed", "WorkSpeedGlobal", "ShootingAccuracyPawn", "MeleeHitChance",
        "MeleeDodgeChance", "TradePriceImprovement", "NegotiationAbility",
        "PlantHarvestYield", "ConstructionSpeed",
        "ResearchSpeed", "MiningSpeed", "PlantWorkSpeed", "AnimalGatherSpeed", "AnimalGatherYield",
        "SocialImpact", "MentalBreakThreshold", "ImmunityGainSpeed", "PainShockThreshold",
        "GlobalLearningFactor"
    };

    public static readonly Dictionary<string, string> StatLabels = new Dictionary<string, string>
    {
        {"MoveSpeed", "移动速度"}, {"WorkSpeedGlobal", "全局工作速度"}, {"ShootingAccuracyPawn", "射击精度"},
        {"MeleeHitChance", "近战命中"}, {"MeleeDodgeChance", "近战闪避"}, {"TradePriceImprovement", "交易价格"},
        {"NegotiationAbility", "谈判能力"}, {"PlantHarvestYield", "采收产量"}, {"ConstructionSpeed", "建造速度"},
        {"ResearchSpeed", "研究速度"}, {"MiningSpeed", "采矿速度"}, {"PlantWorkSpeed", "种植速度"},
        {"AnimalGatherSpeed", "动物收集速度"}, {"AnimalGatherYield", "动物收集产量"}, {"SocialImpact", "社交影响"},
        {"MentalBreakThreshold", "精神稳定"}, {"ImmunityGainSpeed", "免疫速度"},
        {"PainShockThreshold", "疼痛抵抗"}, {"GlobalLearningFactor", "学习效率"}
    };

    public const float BonusPerLevel = 0.05f;
    public const int EPPerKill = 1;
    public const int EPPerSacrifice = 10;
    public const int SacrificeDurationTicks = 300;

    static EvolutionMod()
    {
        new Harmony("translator.ColonistEvolution").PatchAll();
        Log.Message("[ColonistEvolution] Mod initialized");
    }

    /// <summary>
    /// EPPerKill doubles as the lowest price and EPPerSacrifice as the last level at that price, so
    /// changing either constant also changes upgrade prices: levels 1 to 10 cost 1, 11 to 30 cost
    /// 2, and higher levels cost 3.
    /// </summary>
    public static int GetEPCostForLevel(int level)
    {
        if (level <= EPPerSacrifice) return EPPerKill;
        if (level <= 30) return 2;
        return 3;
    }

    /// <summary>
    /// Integer halving of a 1, 2 or 3 cost gives 0 or 1, and the floor lifts it to 1, so every
    /// level refunds 1.
    /// </summary>
    public static int GetEPRefundForLevel(int level)
    {
        return Math.Max(1, GetEPCostForLevel(level) / 2);
    }

    /// <summary>
    /// Linear: level 4 gives 4 × 0.05 = 0.2.
    /// </summary>
    public static float GetStatBonus(int level) => level * BonusPerLevel;
}
