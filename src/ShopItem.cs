/*
 * Describes one purchasable entry, either a psychic ability or a psylink level, and saves it with
 * the shop. The constructor used decides the kind: an ability entry fills abilityDef, a psylink
 * entry fills psylinkLevel, and the other field keeps its default. Label, Description and Icon
 * switch on that kind, looking up the psylink data by def name each time they are read.
 */
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace ColonistEvolution;

public class ShopItem : IExposable
{
    public ShopItemType itemType;
    public AbilityDef abilityDef;
    public int cost;
    /// <summary>
    /// Set by EvolutionShop.PurchaseItem; a bought entry is refused from then on, until a restock
    /// replaces the whole list.
    /// </summary>
    public bool purchased;

    // 用于启灵神经
    public int psylinkLevel;  // 当前启灵神经等级（0=无，1=新建，2-6=升级）

    /// <summary>
    /// Parameterless so the save loader can create the object before ExposeData fills it.
    /// </summary>
    public ShopItem() { }

    // 灵能构造函数
    public ShopItem(AbilityDef abilityDef, int cost)
    {
        this.itemType = ShopItemType.Ability;
        this.abilityDef = abilityDef;
        this.cost = cost;
        this.purchased = false;
    }

    // 启灵神经构造函数
    public ShopItem(ShopItemType type, int level, int cost)
    {
        this.itemType = type;
        this.psylinkLevel = level;
        this.cost = cost;
        this.purchased = false;
    }

    public void ExposeData()
    {
        // Every field is saved whatever the kind; abilityDef is stored as a def reference and
        // stays null for psylink entries.
        Scribe_Values.Look(ref itemType, "itemType", ShopItemType.Ability);
        Scribe_Defs.Look(ref abilityDef, "abilityDef");
        Scribe_Values.Look(ref cost, "cost", 0);
        Scribe_Values.Look(ref purchased, "purchased", false);
        Scribe_Values.Look(ref psylinkLevel, "psylinkLevel", 0);
    }

    public string Label
    {
        get
        {
            switch (itemType)
            {
                case ShopItemType.Ability:
                    return abilityDef?.LabelCap ?? "未知灵能";
                case ShopItemType.PsylinkNeuroformer:
                    return "启灵神经";
                case ShopItemType.PsylinkUpgrade:
                    return $"启灵神经升级 (等级 {psylinkLevel})";
                default:
                    return "未知商品";
            }
        }
    }

    public string Description
    {
        get
        {
            switch (itemType)
            {
                case ShopItemType.Ability:
                    return abilityDef?.description ?? "";
                case ShopItemType.PsylinkNeuroformer:
                    return "创建启灵神经连接，允许使用灵能能力。";
                case ShopItemType.PsylinkUpgrade:
                    HediffDef hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("PsychicAmplifier");
                    // The stage index is the level minus one, so level 3 reads stages[2]; the
                    // bounds check sends levels outside 1 to the stage count to the plain text
                    // below.
                    if (hediffDef != null && hediffDef.stages != null && psylinkLevel > 0 && psylinkLevel <= hediffDef.stages.Count)
                    {
                        StringBuilder desc = new StringBuilder();
                        desc.AppendLine($"升级启灵神经到等级 {psylinkLevel}。");
                        HediffStage stage = hediffDef.stages[psylinkLevel - 1];
                        if (stage.statFactors != null)
                        {
                            foreach (var stat in stage.statFactors)
                            {
                                // Lists each stat multiplier of that stage to two decimals.
                                desc.AppendLine($"{stat.stat.LabelForFullStatList}: x{stat.value:F2}");
                            }
                        }
                        return desc.ToString();
                    }
                    return $"升级启灵神经到等级 {psylinkLevel}。";
                default:
                    return "";
            }
        }
    }

    public Texture2D Icon
    {
        get
        {
            switch (itemType)
            {
                case ShopItemType.Ability:
                    return abilityDef?.uiIcon ?? BaseContent.BadTex;
                case ShopItemType.PsylinkNeuroformer:
                case ShopItemType.PsylinkUpgrade:
                    // Both psylink kinds share the icon of the thing def with the same name, and
                    // fall back to the bad-texture placeholder when it is missing.
                    ThingDef psyAmpThing = DefDatabase<ThingDef>.GetNamedSilentFail("PsychicAmplifier");
                    return psyAmpThing?.uiIcon ?? BaseContent.BadTex;
                default:
                    return BaseContent.BadTex;
            }
        }
    }
}
