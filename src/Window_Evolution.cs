/*
 * Draws a per-frame IMGUI window at an altar where the player picks a living free colonist and
 * raises or lowers that colonist's stat levels. The favour-point pool lives in the altar map's
 * EvolutionMapComponent, while levels are kept per pawn in the EvolutionWorldComponent, so they
 * stay with the pawn rather than the altar. Each upgrade spends the cost of the next level through
 * TryConsumeEP, and each downgrade credits whatever Downgrade returns. After either change,
 * UpdateHediff rebuilds the CE_EvolutionBuff stat offsets from the pawn's whole level table and
 * re-applies the hediff. The selected pawn and the scroll offset persist between frames in fields.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;

namespace ColonistEvolution
{
    public class Window_Evolution : Window
    {
        /// <summary>
        /// Height of each table cell; rows are stepped 32 px apart, which leaves a 4 px gap between
        /// rows.
        /// </summary>
        private const float RowHeight = 28f;
        /// <summary>
        /// Horizontal step from the upgrade button to the downgrade button; each button is drawn 58
        /// px wide, so 2 px separate them.
        /// </summary>
        private const float ButtonWidth = 60f;
        private const float LabelWidth = 140f;
        private const float LevelWidth = 50f;
        private const float BonusWidth = 70f;
        private const float CostWidth = 50f;
        /// <summary>
        /// Altar the window was opened from; its map supplies both the EP pool and the colonist
        /// list, and its destruction closes the window.
        /// </summary>
        private Building altar;
        /// <summary>
        /// Colonist chosen in the selector; it is kept across frames and is null until the first
        /// click.
        /// </summary>
        private Pawn selectedPawn;
        private Vector2 scrollPosition;
        
        /// <summary>
        /// Fixed window size; the stat table scrolls inside it instead of growing the window.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(560f, 600f);
        
        public Window_Evolution(Building altar)
        {
            this.altar = altar;
            // With forcePause off, the game keeps running while the window is open, so a selected
            // pawn can die mid-use; the Dead checks below handle that each frame.
            this.forcePause = false;
            this.doCloseX = true;
        }
        
        /// <summary>
        /// IMGUI calls this every frame, and one pass both draws the widgets and handles their
        /// clicks, so a button press acts within the same frame.
        /// </summary>
        public override void DoWindowContents(Rect inRect)
        {
            // Checked every frame because the altar can be destroyed while the window is open;
            // closing here keeps the Map lookups below from running on a destroyed building.
            if (altar == null || altar.Destroyed)
            {
                Close();
                return;
            }
            
            var mapComp = altar.Map?.GetComponent<EvolutionMapComponent>();
            // Without the map component there is no EP pool to show or spend, so the window stays
            // blank for this frame.
            if (mapComp == null) return;
            
            float curY = 0f;
            
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(0f, curY, inRect.width, 30f), "超凡智能的恩赐");
            curY += 35f;
            
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(0f, curY, inRect.width, 25f), $"祭坛恩赐点数: {mapComp.storedEP} EP");
            curY += 30f;
            
            Widgets.Label(new Rect(0f, curY, inRect.width, 25f), "选择殖民者:");
            curY += 25f;
            
            var selectorRect = new Rect(0f, curY, inRect.width, 30f);
            DrawPawnSelector(selectorRect);
            curY += 35f;
            
            // A pawn who died after being selected falls through to the prompt in the else branch.
            if (selectedPawn != null && !selectedPawn.Dead)
            {
                var worldComp = Find.World.GetComponent<EvolutionWorldComponent>();
                // The null-conditional leaves evoData null when the world component is absent, and
                // that skips the whole table.
                var evoData = worldComp?.GetOrCreateData(selectedPawn);
                
                if (evoData != null)
                {
                    Widgets.Label(new Rect(0f, curY, inRect.width, 25f), $"当前选择: {selectedPawn.LabelShort}");
                    curY += 30f;
                    
                    float tableStartY = curY;
                    
                    float headerY = tableStartY;
                    float headerCurX = 0f;
                    Widgets.Label(new Rect(headerCurX, headerY, LabelWidth, RowHeight), "属性");
                    headerCurX += LabelWidth;
                    Widgets.Label(new Rect(headerCurX, headerY, LevelWidth, RowHeight), "等级");
                    headerCurX += LevelWidth;
                    Widgets.Label(new Rect(headerCurX, headerY, BonusWidth, RowHeight), "加成");
                    headerCurX += BonusWidth;
                    Widgets.Label(new Rect(headerCurX, headerY, CostWidth, RowHeight), "消耗");
                    headerCurX += CostWidth;
                    Widgets.Label(new Rect(headerCurX, headerY, ButtonWidth, RowHeight), "操作");
                    
                    // Moves past the header row: 28 px of header plus a 5 px gap.
                    tableStartY += 33f;
                    
                    // Content height is one 32 px step per stat; for example, 10 stats give 320
                    // px, and the view scrolls once this exceeds the visible area.
                    float totalHeight = EvolutionMod.StatNames.Count * 32f;
                    
                    // The scroll area fills the window below the header, less a 10 px bottom
                    // margin; the view is 16 px narrower so rows do not run under the vertical
                    // scrollbar.
                    var scrollRect = new Rect(0f, tableStartY, inRect.width - 20f, inRect.height - tableStartY - 10f);
                    var viewRect = new Rect(0f, 0f, scrollRect.width - 16f, totalHeight);
                    Widgets.BeginScrollView(scrollRect, ref scrollPosition, viewRect, true);
                    
                    // Inside the scroll view, coordinates are relative to viewRect, so rowY starts
                    // at 0 wherever the table sits in the window.
                    float rowY = 0f;
                    foreach (var statName in EvolutionMod.StatNames)
                    {
                        int level = evoData.GetLevel(statName);
                        float bonus = EvolutionMod.GetStatBonus(level);
                        // The price shown and charged is that of the next level; for example, a
                        // stat at level 2 costs GetEPCostForLevel(3) to raise.
                        int upgradeCost = EvolutionMod.GetEPCostForLevel(level + 1);
                        
                        var rowRect = new Rect(0f, rowY, viewRect.width, RowHeight);
                        // rowY modulo 64 is 0 for rows 0, 2 and 4 (rowY 0, 64, 128) and 32 for the
                        // others, so only even-indexed rows get the light highlight.
                        if (rowY % (32f * 2) < 32f)
                        {
                            Widgets.DrawLightHighlight(rowRect);
                        }
                        
                        float x = 0f;
                        
                        // Falls back to the internal stat name when StatLabels has no display
                        // label for it.
                        string label = EvolutionMod.StatLabels.TryGetValue(statName, out var statLabel) ? statLabel : statName;
                        Widgets.Label(new Rect(x, rowY, LabelWidth, RowHeight), label);
                        x += LabelWidth;
                        
                        Widgets.Label(new Rect(x, rowY, LevelWidth, RowHeight), $"{level}");
                        x += LevelWidth;
                        
                        // The bonus is a fraction shown as a whole percent; for example, 0.15 is
                        // shown as +15%.
                        Widgets.Label(new Rect(x, rowY, BonusWidth, RowHeight), $"+{bonus * 100:F0}%");
                        x += BonusWidth;
                        
                        Widgets.Label(new Rect(x, rowY, CostWidth, RowHeight), $"{upgradeCost}");
                        x += CostWidth;
                        
                        // Buttons are 58 by 26 px inside the 60 px column and 28 px row; the
                        // downgrade button sits one ButtonWidth to the right of the upgrade
                        // button.
                        var upgradeBtnRect = new Rect(x, rowY, 58f, 26f);
                        var downgradeBtnRect = new Rect(x + ButtonWidth, rowY, 58f, 26f);
                        
                        // These flags are passed as each button's mouseover-sound and active
                        // arguments, so an unaffordable upgrade or a level-0 downgrade is drawn
                        // inactive and registers no click.
                        bool canUpgrade = mapComp.storedEP >= upgradeCost;
                        bool canDowngrade = level > 0;
                        
                        if (Widgets.ButtonText(upgradeBtnRect, "优化", true, canUpgrade, canUpgrade))
                        {
                            // The level and the buff change only if TryConsumeEP actually took the
                            // points, so a failed spend leaves the pawn as it was.
                            if (mapComp.TryConsumeEP(upgradeCost))
                            {
                                evoData.Upgrade(statName);
                                UpdateHediff(selectedPawn, evoData);
                            }
                        }
                        
                        if (Widgets.ButtonText(downgradeBtnRect, "劣化", true, canDowngrade, canDowngrade))
                        {
                            // Downgrade returns the refund amount; EP is credited and the buff
                            // rebuilt only when that amount is positive, so a zero refund skips
                            // the hediff rebuild.
                            int refundAmount = evoData.Downgrade(statName);
                            if (refundAmount > 0)
                            {
                                mapComp.storedEP += refundAmount;
                                UpdateHediff(selectedPawn, evoData);
                            }
                        }
                        
                        rowY += 32f;
                    }
                    
                    Widgets.EndScrollView();
                }
            }
            else
            {
                Widgets.Label(new Rect(0f, curY, inRect.width, 100f), "请从上方列表选择一个殖民者");
            }
        }
        
        /// <summary>
        /// Lays out one row of buttons, one per living free colonist on the altar's map, 100 px wide
        /// while they fit. For example, a 520 px row fits five at x 0, 105, 210, 315 and 420, and
        /// six colonists get 82 px buttons 87 px apart.
        /// </summary>
        private void DrawPawnSelector(Rect rect)
        {
            var colonists = new List<Pawn>();
            foreach (var pawn in altar.Map.mapPawns.FreeColonists)
            {
                if (pawn != null && !pawn.Dead)
                {
                    colonists.Add(pawn);
                }
            }
            
            if (colonists.Count == 0)
            {
                Widgets.Label(rect, "没有可用的殖民者");
                return;
            }
            
            float buttonSpacing = 5f;
            // Buttons narrow below 100 px when the row would not hold every colonist, so each one
            // gets a button; whole pixels keep the last button inside the right edge.
            float buttonWidth = Mathf.Min(100f, Mathf.Floor((rect.width + buttonSpacing) / colonists.Count) - buttonSpacing);
            
            float currentX = rect.x;
            
            foreach (var pawn in colonists)
            {
                if (currentX + buttonWidth > rect.xMax)
                {
                    break;
                }
                
                var btnRect = new Rect(currentX, rect.y, buttonWidth, rect.height);
                
                // Selection is read before the button, so a click shows its outline from the next
                // frame; the box is drawn after the button so that it sits on top.
                bool isSelected = selectedPawn == pawn;
                
                if (Widgets.ButtonText(btnRect, pawn.LabelShort, true, true, true))
                {
                    selectedPawn = pawn;
                }
                
                if (isSelected)
                {
                    Widgets.DrawBox(btnRect, 2);
                }
                
                currentX += buttonWidth + buttonSpacing;
            }
        }
        
        /// <summary>
        /// Builds a stage of offsets from this pawn's levels, then removes any existing
        /// CE_EvolutionBuff from the pawn and adds a fresh one at severity 1 that holds the stage.
        /// The offsets are stored on the hediff instance, not on the shared def.
        /// </summary>
        private void UpdateHediff(Pawn pawn, EvolutionData data)
        {
            var hediffDef = DefDatabase<HediffDef>.GetNamed("CE_EvolutionBuff", true);
            // A def without stages is not set up for the buff, so the pawn is left unchanged.
            if (hediffDef == null || hediffDef.stages == null || hediffDef.stages.Count == 0)
                return;
            
            // A new stage for this pawn's hediff alone, so one pawn's levels never reach another's buff.
            var stage = new HediffStage { statOffsets = new List<StatModifier>() };
            
            foreach (var kvp in data.statLevels)
            {
                string statName = kvp.Key;
                int level = kvp.Value;
                
                // A level of 0 or below adds no offset, so a fully downgraded stat drops out of
                // the buff.
                if (level <= 0) continue;
                
                float bonus = EvolutionMod.GetStatBonus(level);
                var statDef = GetStatDef(statName);
                
                // Stat names that GetStatDef does not map are skipped.
                if (statDef != null)
                {
                    float offset = bonus;
                    // The bonus is negated for MentalBreakThreshold because a higher threshold
                    // makes breaks more likely; for example, a bonus of 0.10 is written as an
                    // offset of -0.10.
                    if (statName == "MentalBreakThreshold")
                    {
                        offset = -bonus;
                    }
                    
                    stage.statOffsets.Add(new StatModifier
                    {
                        stat = statDef,
                        value = offset
                    });
                }
            }
            
            // Removing before adding means this path leaves the pawn with at most one instance of
            // the def.
            var existingHediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
            if (existingHediff != null)
            {
                pawn.health.RemoveHediff(existingHediff);
            }
            
            var newHediff = HediffMaker.MakeHediff(hediffDef, pawn);
            newHediff.Severity = 1f;
            ((Hediff_EvolutionBuff)newHediff).stage = stage;
            pawn.health.AddHediff(newHediff);
        }
        
        /// <summary>
        /// Maps the string keys of the level table to StatDefOf entries; any other key yields null,
        /// which UpdateHediff skips.
        /// </summary>
        private StatDef GetStatDef(string statName)
        {
            switch (statName)
            {
                case "MoveSpeed":
                    return StatDefOf.MoveSpeed;
                case "WorkSpeedGlobal":
                    return StatDefOf.WorkSpeedGlobal;
                case "ShootingAccuracyPawn":
                    return StatDefOf.ShootingAccuracyPawn;
                case "MeleeHitChance":
                    return StatDefOf.MeleeHitChance;
                case "MeleeDodgeChance":
                    return StatDefOf.MeleeDodgeChance;
                case "TradePriceImprovement":
                    return StatDefOf.TradePriceImprovement;
                case "NegotiationAbility":
                    return StatDefOf.NegotiationAbility;
                case "PlantHarvestYield":
                    return StatDefOf.PlantHarvestYield;
                case "ConstructionSpeed":
                    return StatDefOf.ConstructionSpeed;
                case "ResearchSpeed":
                    return StatDefOf.ResearchSpeed;
                case "MiningSpeed":
                    return StatDefOf.MiningSpeed;
                case "PlantWorkSpeed":
                    return StatDefOf.PlantWorkSpeed;
                case "AnimalGatherSpeed":
                    return StatDefOf.AnimalGatherSpeed;
                case "AnimalGatherYield":
                    return StatDefOf.AnimalGatherYield;
                case "SocialImpact":
                    return StatDefOf.SocialImpact;
                case "MentalBreakThreshold":
                    return StatDefOf.MentalBreakThreshold;
                case "ImmunityGainSpeed":
                    return StatDefOf.ImmunityGainSpeed;
                case "PainShockThreshold":
                    return StatDefOf.PainShockThreshold;
                case "GlobalLearningFactor":
                    return StatDefOf.GlobalLearningFactor;
                default:
                    return null;
            }
        }
    }
}
