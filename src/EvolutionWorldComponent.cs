/*
 * Keeps every colonist's upgrade record for the whole save, keyed by the pawn's thing ID number,
 * and creates a zeroed record the first time a pawn is asked for.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using System.Collections.Generic;

namespace ColonistEvolution;

public class EvolutionWorldComponent : WorldComponent
{
    private Dictionary<int, EvolutionData> colonistData = new Dictionary<int, EvolutionData>();

    public EvolutionWorldComponent(World world) : base(world) { }

    public EvolutionData GetOrCreateData(Pawn pawn)
    {
        // A null pawn gets null, not a record.
        if (pawn == null) return null;
        int id = pawn.thingIDNumber;
        if (!colonistData.TryGetValue(id, out EvolutionData data))
        {
            data = new EvolutionData();
            colonistData[id] = data;
        }
        return data;
    }

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Collections.Look(ref colonistData, "colonistData", LookMode.Value, LookMode.Deep);
        // A save without this dictionary loads as an empty one.
        if (colonistData == null)
            colonistData = new Dictionary<int, EvolutionData>();
    }
}
