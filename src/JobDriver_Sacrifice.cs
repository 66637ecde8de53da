/*
 * Drives the sacrifice job, which the victim performs on itself: a timed wait at the altar with an
 * optional visual effect, then points for the altar's map and death. Target A is the victim and B
 * the altar.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.AI;

namespace ColonistEvolution;

public class JobDriver_Sacrifice : JobDriver
{
    private const int SacrificeDuration = EvolutionMod.SacrificeDurationTicks;

    private Effecter sacrificeEffecter;

    private Pawn Victim => job.GetTarget(TargetIndex.A).Thing as Pawn;
    private Building Altar => job.GetTarget(TargetIndex.B).Thing as Building;

    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        // Nothing is reserved before the job starts.
        return true;
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDestroyedOrNull(TargetIndex.A);
        this.FailOnDestroyedOrNull(TargetIndex.B);

        // 300 ticks, five seconds at normal game speed.
        Toil sacrificeToil = Toils_General.Wait(SacrificeDuration);
        sacrificeToil.WithProgressBarToilDelay(TargetIndex.B);
        sacrificeToil.FailOnDestroyedOrNull(TargetIndex.B);
        sacrificeToil.tickAction = delegate
        {
            // Created lazily on the first tick, and only when the effect def exists.
            if (sacrificeEffecter == null)
            {
                EffecterDef effecterDef = DefDatabase<EffecterDef>.GetNamedSilentFail("CE_SacrificeEffect");
                if (effecterDef != null)
                    sacrificeEffecter = effecterDef.Spawn();
            }
            sacrificeEffecter?.EffectTick(new TargetInfo(Victim), new TargetInfo(Altar));
        };
        // Released whenever the wait ends, also when the job is interrupted or fails.
        sacrificeToil.AddFinishAction(delegate
        {
            sacrificeEffecter?.Cleanup();
        });
        yield return sacrificeToil;

        Toil completeToil = new Toil();
        completeToil.initAction = delegate
        {
            if (Victim != null && !Victim.Dead)
            {
                // 直接使用地图的进化点数存储
                EvolutionMapComponent mapComponent = Altar.Map.GetComponent<EvolutionMapComponent>();
                if (mapComponent != null)
                {
                    // Points are computed while the victim is still alive, before the kill below.
                    int earnedEP = Pawn_Kill_Patch.CalculateSacrificeEP(Victim);
                    mapComponent.AddEP(earnedEP);
                }

                // No instigator is given, so the kill patch skips this death and the points are
                // not awarded twice.
                Victim.Kill(new DamageInfo(DamageDefOf.ExecutionCut, 99999f));
            }
        };
        yield return completeToil;
    }
}
