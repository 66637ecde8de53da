/*
 * Remembers, per map, which pawn was last chosen for sacrifice, keyed by the map's unique ID with
 * the victim's thing ID number as the value, and saves this with the world.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using System.Collections.Generic;
using UnityEngine;

namespace ColonistEvolution;

public class SacrificeTracker : WorldComponent
{
    private Dictionary<int, int> pendingSacrifices = new Dictionary<int, int>();

    public SacrificeTracker(World world) : base(world) { }

    public void SetPendingSacrifice(Map map, Pawn victim)
    {
        if (map == null || victim == null) return;
        // One entry per map: choosing another victim overwrites the earlier one.
        pendingSacrifices[map.uniqueID] = victim.thingIDNumber;
    }

    public int GetPendingSacrifice(Map map)
    {
        // -1 means no map or no pending victim.
        if (map == null || !pendingSacrifices.TryGetValue(map.uniqueID, out int victimId))
            return -1;
        return victimId;
    }

    public void ClearPendingSacrifice(Map map)
    {
        if (map != null)
            pendingSacrifices.Remove(map.uniqueID);
    }

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Collections.Look(ref pendingSacrifices, "pendingSacrifices", LookMode.Undefined, LookMode.Undefined);
        if (pendingSacrifices == null)
            pendingSacrifices = new Dictionary<int, int>();
    }
}
