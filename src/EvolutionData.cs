/*
 * Stores one colonist's upgrade levels by stat name and changes them one step at a time, with each
 * downgrade's refund priced from the level being removed.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace ColonistEvolution;

public class EvolutionData : IExposable
{
    public Dictionary<string, int> statLevels = new Dictionary<string, int>();

    /// <summary>
    /// Seeds every stat in StatNames at level 0.
    /// </summary>
    public EvolutionData()
    {
        foreach (var name in EvolutionMod.StatNames)
        {
            if (!statLevels.ContainsKey(name))
                statLevels[name] = 0;
        }
    }

    public int GetLevel(string statName)
    {
        if (statLevels.TryGetValue(statName, out int level))
            return level;
        return 0;
    }

    public void Upgrade(string statName)
    {
        if (!statLevels.ContainsKey(statName)) statLevels[statName] = 0;
        statLevels[statName]++;
    }

    public int Downgrade(string statName)
    {
        // A missing or zero level refunds 0 and stays unchanged, so a downgrade cannot take a
        // level below 0.
        if (!statLevels.ContainsKey(statName) || statLevels[statName] <= 0)
            return 0;
        // The refund is read before the decrement, so it is priced from the level being removed.
        int refund = EvolutionMod.GetEPRefundForLevel(statLevels[statName]);
        statLevels[statName]--;
        return refund;
    }

    public void ExposeData()
    {
        Scribe_Collections.Look(ref statLevels, "statLevels", LookMode.Value, LookMode.Value);
        if (statLevels == null)
            statLevels = new Dictionary<string, int>();
    }
}
