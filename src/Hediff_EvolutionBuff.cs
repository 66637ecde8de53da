/*
 * The CE_EvolutionBuff hediff: it holds its own stage, which Window_Evolution.UpdateHediff fills
 * from one pawn's levels, so each pawn keeps its own stat offsets, and saves them with the pawn.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace ColonistEvolution;

public class Hediff_EvolutionBuff : HediffWithComps
{
    public HediffStage stage;

    public override HediffStage CurStage => stage ?? base.CurStage;

    public override void ExposeData()
    {
        base.ExposeData();
        Dictionary<StatDef, float> offsets = stage?.statOffsets.ToDictionary(m => m.stat, m => m.value);
        Scribe_Collections.Look(ref offsets, "statOffsets", LookMode.Def, LookMode.Value);
        if (Scribe.mode == LoadSaveMode.LoadingVars && offsets != null)
            stage = new HediffStage { statOffsets = offsets.Select(kv => new StatModifier { stat = kv.Key, value = kv.Value }).ToList() };
    }
}
