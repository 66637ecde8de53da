/*
 * Adds three commands to the altar building's button bar: the evolution window, a sacrifice target
 * menu and the shop window. The sacrifice path lists eligible pawns on the altar's map, records
 * the choice with SacrificeTracker and makes the victim itself start the sacrifice job, with the
 * altar as second target.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.AI;
using System.Collections.Generic;
using System.Linq;

namespace ColonistEvolution;

[HarmonyPatch(typeof(Building), nameof(Building.GetGizmos))]
public static class Building_GetGizmos_Patch
{
    public static void Postfix(Building __instance, ref IEnumerable<Gizmo> __result)
    {
        // Matched by def name, so every other building keeps its buttons untouched.
        if (__instance.def.defName != "CE_SacrificeAltar") return;

        // The lazy sequence is turned into a list so the new commands can be appended after the
        // existing ones.
        List<Gizmo> gizmoList = __result.ToList();

        gizmoList.Add(new Command_Action
        {
            defaultLabel = "打开进化界面",
            defaultDesc = "向超凡种族献祭，进化你的技能",
            icon = ContentFinder<Texture2D>.Get("UI/Commands/CE_Evolution", true) ?? BaseContent.WhiteTex,
            action = delegate
            {
                Find.WindowStack.Add(new Window_Evolution(__instance));
            }
        });

        gizmoList.Add(new Command_Action
        {
            defaultLabel = "献祭殖民者",
            defaultDesc = "选择一名殖民者进行献祭，将其转化为恩赐点数",
            icon = ContentFinder<Texture2D>.Get("UI/Commands/CE_Sacrifice", true) ?? BaseContent.WhiteTex,
            action = delegate
            {
                OpenSacrificeMenu(__instance);
            }
        });

        gizmoList.Add(new Command_Action
        {
            defaultLabel = "灵能商店",
            defaultDesc = "购买灵能和启灵神经",
            icon = ContentFinder<Texture2D>.Get("UI/Commands/CE_Shop", true) ?? BaseContent.WhiteTex,
            action = delegate
            {
                Find.WindowStack.Add(new Window_Shop(__instance));
            }
        });

        // Replacing the result is what makes the added commands visible.
        __result = gizmoList;
    }

    private static void OpenSacrificeMenu(Building altar)
    {
        List<FloatMenuOption> options = new List<FloatMenuOption>();

        // Living humanlike colonists, prisoners and slaves qualify; everyone else on the map is
        // skipped.
        foreach (Pawn pawn in altar.Map.mapPawns.AllPawns)
        {
            if (pawn == null || pawn.Dead || pawn.Destroyed ||
                !pawn.RaceProps.Humanlike) continue;

            if (!pawn.IsColonist && !pawn.IsPrisoner && !pawn.IsSlave) continue;

            string label = pawn.LabelShort;
            if (pawn.IsColonist)
                label += " (殖民者)";
            else if (pawn.IsPrisoner)
                label += " (囚犯)";
            else if (pawn.IsSlave)
                label += " (奴隶)";

            options.Add(new FloatMenuOption(label, delegate
            {
                StartSacrifice(altar, pawn);
            }));
        }

        // With no candidates, a rejection message is shown instead of the menu.
        if (options.Count == 0)
        {
            Messages.Message("没有可献祭的目标", MessageTypeDefOf.RejectInput);
            return;
        }

        Find.WindowStack.Add(new FloatMenu(options));
    }

    private static void StartSacrifice(Building altar, Pawn victim)
    {
        if (victim == null || victim.Dead) return;

        // Target A is the victim and B the altar, matching what JobDriver_Sacrifice reads.
        Job job = JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("CE_Sacrifice"), victim, altar);

        SacrificeTracker tracker = Find.World.GetComponent<SacrificeTracker>();
        tracker?.SetPendingSacrifice(altar.Map, victim);

        // The victim runs the job and is forced to drop whatever it was doing.
        victim.jobs.StartJob(job, JobCondition.InterruptForced);
    }
}
