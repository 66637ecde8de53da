/*
 * Defines the player-editable point and shop options, saves them with the mod's settings and draws
 * them in the options window. The Mod subclass loads the settings object once into a static field,
 * which the kill patch, the shop tick and the sacrifice formula read. Those readers fall back to
 * fixed values while the field is still null.
 */
using UnityEngine;
using Verse;

namespace ColonistEvolution;

public class EvolutionSettings : ModSettings
{
    /// <summary>
    /// Chooses which formula Pawn_Kill_Patch uses for a kill; each percentage below matters only in
    /// its own mode.
    /// </summary>
    public EPcalculationMode calculationMode = EPcalculationMode.PerEnemy;
    public float valuePercentage = 5f;
    public float raidPointsPercentage = 10f;
    public int sacrificeMultiplier = 3; // 献祭EP倍率
    public int shopSlots = 5; // 商店栏位数量
    public int refreshDays = 1; // 刷新天数

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref calculationMode, "calculationMode", EPcalculationMode.PerEnemy);
        Scribe_Values.Look(ref valuePercentage, "valuePercentage", 5f);
        Scribe_Values.Look(ref raidPointsPercentage, "raidPointsPercentage", 10f);
        Scribe_Values.Look(ref sacrificeMultiplier, "sacrificeMultiplier", 3);
        Scribe_Values.Look(ref shopSlots, "shopSlots", 5);
        Scribe_Values.Look(ref refreshDays, "refreshDays", 1);
    }

    public void DoSettingsWindowContents(Rect inRect)
    {
        Listing_Standard list = new Listing_Standard();
        list.Begin(inRect);

        list.Label("恩赐点数计算方式:");
        list.Gap();

        if (list.RadioButton($"按价值百分比 (当前: {valuePercentage}%)",
            calculationMode == EPcalculationMode.ByValue))
        {
            calculationMode = EPcalculationMode.ByValue;
        }

        if (list.RadioButton($"按袭击点数百分比 (当前: {raidPointsPercentage}%)",
            calculationMode == EPcalculationMode.ByRaidPoints))
        {
            calculationMode = EPcalculationMode.ByRaidPoints;
        }

        if (list.RadioButton("每个敌人固定1点",
            calculationMode == EPcalculationMode.PerEnemy))
        {
            calculationMode = EPcalculationMode.PerEnemy;
        }

        list.Gap();
        list.Label($"价值百分比: {valuePercentage:F1}%");
        // Ranges are enforced only by these sliders, not when saved values are loaded.
        valuePercentage = list.Slider(valuePercentage, 1f, 20f);

        list.Gap();
        list.Label($"袭击点数百分比: {raidPointsPercentage:F1}%");
        raidPointsPercentage = list.Slider(raidPointsPercentage, 5f, 50f);

        list.Gap();
        list.Label($"献祭点数倍率: {sacrificeMultiplier}x");
        // The cast truncates the slider's float, so dragging to 4.9 stores 4.
        sacrificeMultiplier = (int)list.Slider(sacrificeMultiplier, 1f, 10f);

        list.Gap();
        list.Label($"商店栏位数量: {shopSlots}");
        shopSlots = (int)list.Slider(shopSlots, 1f, 10f);

        list.Gap();
        list.Label($"商店刷新天数: {refreshDays}天");
        refreshDays = (int)list.Slider(refreshDays, 1f, 7f);

        list.End();
    }
}

public class EvolutionModSettings : Mod
{
    /// <summary>
    /// Null until the mod constructor runs; readers check it before use.
    /// </summary>
    public static EvolutionSettings settings;

    public EvolutionModSettings(ModContentPack content) : base(content)
    {
        // GetSettings fills the stored instance with any previously saved values.
        settings = GetSettings<EvolutionSettings>();
    }

    public override string SettingsCategory() => "向超凡智能献祭";

    public override void DoSettingsWindowContents(Rect inRect)
    {
        // Draws the mod's own controls first, then lets the base class finish the window.
        settings.DoSettingsWindowContents(inRect);
        base.DoSettingsWindowContents(inRect);
    }
}
