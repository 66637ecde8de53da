/*
 * Keeps each map's spendable point balance, saved with the map; kill and sacrifice code add to it,
 * and spending goes through TryConsumeEP.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ColonistEvolution;

public class EvolutionMapComponent : MapComponent
{
    public int storedEP = 0;

    public EvolutionMapComponent(Map map) : base(map) { }

    public void AddEP(int amount)
    {
        storedEP += amount;
        Messages.Message($"祭坛获得了{amount}恩赐点数，当前总计: {storedEP} EP", MessageTypeDefOf.PositiveEvent);
    }

    /// <summary>
    /// All or nothing: with 7 stored, asking for 10 returns false and leaves the balance at 7.
    /// </summary>
    public bool TryConsumeEP(int amount)
    {
        if (storedEP >= amount)
        {
            storedEP -= amount;
            return true;
        }
        return false;
    }

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref storedEP, "storedEP", 0);
    }
}
