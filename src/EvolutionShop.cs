/*
 * Runs the game-wide psychic shop: a tick check restocks it with random psycasts at a day interval
 * taken from the settings, and the list is saved with the game. Psylink offers are not stocked;
 * they are built for one colonist on demand from that colonist's current psylink severity.
 * PurchaseItem only marks an entry as bought and leaves spending points to the caller, and
 * GiveItemToPawn then grants the ability or raises the psylink.
 */
using RimWorld;
using UnityEngine;
using Verse;
using System.Collections.Generic;
using System.Linq;

namespace ColonistEvolution;

public class EvolutionShop : GameComponent
{
    public List<ShopItem> shopItems = new List<ShopItem>();
    /// <summary>
    /// -1 means the shop has never been refreshed, so the first tick of a game stocks it.
    /// </summary>
    private int lastRefreshTick = -1;

    public EvolutionShop() { }

    public EvolutionShop(Game game) { }

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Collections.Look(ref shopItems, "shopItems", LookMode.Deep);
        Scribe_Values.Look(ref lastRefreshTick, "lastRefreshTick", -1);

        // 确保列表已初始化
        if (shopItems == null)
            shopItems = new List<ShopItem>();
    }

    public override void GameComponentTick()
    {
        base.GameComponentTick();

        EvolutionSettings settings = EvolutionModSettings.settings;
        if (settings == null) return;

        // A game day is 60000 ticks, so refreshDays 3 restocks every 180000 ticks.
        int refreshInterval = settings.refreshDays * GenDate.TicksPerDay; // 1天 = 60000 ticks

        if (lastRefreshTick < 0 || Find.TickManager.TicksGame - lastRefreshTick >= refreshInterval)
        {
            RefreshShop();
            lastRefreshTick = Find.TickManager.TicksGame;
        }
    }

    public void RefreshShop()
    {
        // The list is cleared before the settings check, so with no settings the shop ends up
        // empty.
        shopItems.Clear();
        EvolutionSettings settings = EvolutionModSettings.settings;
        if (settings == null) return;

        int slotCount = settings.shopSlots;

        // 获取所有可用的灵能
        List<AbilityDef> allPsycasts = GetAllPsycasts();

        // 随机选择指定数量的灵能
        for (int i = 0; i < slotCount && allPsycasts.Count > 0; i++)
        {
            int randomIndex = Rand.Range(0, allPsycasts.Count);
            AbilityDef ability = allPsycasts[randomIndex];
            // Removing the pick from the candidates keeps the stock free of duplicates; when there
            // are fewer psycasts than slots, the loop stops early.
            allPsycasts.RemoveAt(randomIndex);

            int cost = CalculateAbilityCost(ability);
            shopItems.Add(new ShopItem(ability, cost));
        }

        Messages.Message("灵能商店已刷新！", MessageTypeDefOf.PositiveEvent);
    }

    // 获取殖民者可用的启灵神经选项
    public List<ShopItem> GetPsylinkOptionsForPawn(Pawn pawn)
    {
        List<ShopItem> options = new List<ShopItem>();
        if (pawn == null) return options;

        HediffDef psyAmpDef = DefDatabase<HediffDef>.GetNamedSilentFail("PsychicAmplifier");
        if (psyAmpDef == null) return options;

        Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(psyAmpDef);
        // Severity is truncated to a whole level, so 2.7 counts as level 2.
        int currentLevel = existing != null ? (int)existing.Severity : 0;

        if (currentLevel == 0)
        {
            // 新建启灵神经
            options.Add(new ShopItem(ShopItemType.PsylinkNeuroformer, 1, 500));
        }
        else if (currentLevel < 6)
        {
            // 升级 - 只能为已存在的启灵神经升级
            int nextLevel = currentLevel + 1;
            // A pawn at level 3 is offered level 4 for 800; at level 6 or above no option is
            // returned.
            int cost = nextLevel * 200; // 每级200EP
            options.Add(new ShopItem(ShopItemType.PsylinkUpgrade, nextLevel, cost));
        }

        return options;
    }

    private List<AbilityDef> GetAllPsycasts()
    {
        List<AbilityDef> psycasts = new List<AbilityDef>();

        // Accepts abilities with a non-negative level that are either flagged as psycasts or carry
        // a psyfocus cost or entropy gain.
        foreach (AbilityDef ability in DefDatabase<AbilityDef>.AllDefs)
        {
            // 使用 IsPsycast 属性检测灵能
            if (ability.IsPsycast && ability.level >= 0) // level >= 0 排除自定义能力
            {
                psycasts.Add(ability);
            }
            // 备选方案：检查是否有灵能相关的成本或子组件
            else if (ability.level >= 0) // 排除自定义能力
            {
                // 检查 PsyfocusCost
                if (ability.PsyfocusCost > 0f || ability.EntropyGain > 0f)
                {
                    psycasts.Add(ability);
                }
            }
        }

        return psycasts;
    }

    private int CalculateAbilityCost(AbilityDef ability)
    {
        // 根据能力复杂度/层级计算价格
        int baseCost = ability.level * 10;
        // Ten per ability level with a floor of 5: level 1 costs 10, level 0 costs 5.
        return Mathf.Max(5, baseCost);
    }

    public bool PurchaseItem(int index, int availableEP)
    {
        if (index < 0 || index >= shopItems.Count) return false;
        ShopItem item = shopItems[index];

        // availableEP is only compared, not deducted; an entry already bought is refused.
        if (item.purchased || availableEP < item.cost) return false;

        item.purchased = true;
        return true;
    }

    public void GiveItemToPawn(Pawn pawn, ShopItem item)
    {
        if (pawn == null || item == null) return;

        // Both psylink kinds reduce to a target level; any other kind grants nothing.
        switch (item.itemType)
        {
            case ShopItemType.Ability:
                GiveAbilityToPawn(pawn, item.abilityDef);
                break;
            case ShopItemType.PsylinkNeuroformer:
                GivePsylinkToPawn(pawn, 1);
                break;
            case ShopItemType.PsylinkUpgrade:
                GivePsylinkToPawn(pawn, item.psylinkLevel);
                break;
        }
    }

    public void GiveAbilityToPawn(Pawn pawn, AbilityDef abilityDef)
    {
        if (pawn == null || abilityDef == null) return;

        // 确保殖民者有能力追踪器
        if (pawn.abilities == null)
        {
            // A pawn without an ability tracker gets a new one, so GainAbility has somewhere to
            // record the ability.
            pawn.abilities = new Pawn_AbilityTracker(pawn);
        }

        // 检查是否已经有这个能力
        if (!pawn.abilities.abilities.Any(a => a.def == abilityDef))
        {
            // Skipped when the pawn already has this def, so buying it twice grants it once.
            pawn.abilities.GainAbility(abilityDef);
        }
    }

    public void GivePsylinkToPawn(Pawn pawn, int targetLevel)
    {
        if (pawn == null) return;

        HediffDef psyAmpDef = DefDatabase<HediffDef>.GetNamedSilentFail("PsychicAmplifier");
        if (psyAmpDef == null) return;

        Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(psyAmpDef);

        if (existing == null)
        {
            // 新建启灵神经
            Hediff psyAmp = HediffMaker.MakeHediff(psyAmpDef, pawn);
            // Severity carries the psylink level, the same value GetPsylinkOptionsForPawn reads
            // back.
            psyAmp.Severity = targetLevel;
            pawn.health.AddHediff(psyAmp);
        }
        else
        {
            // 升级现有启灵神经
            if (targetLevel > existing.Severity)
            {
                // Only raises: a target at or below the current severity leaves it unchanged.
                existing.Severity = targetLevel;
            }
        }
    }

    public static EvolutionShop GetInstance()
    {
        // Null when no game is loaded.
        return Current.Game?.GetComponent<EvolutionShop>();
    }
}
