/*
 * Stand-in for the game's defs (RimWorld), written for ColonistEvolution: the def classes the mod
 * and the core data name, their databases, and the [DefOf] classes the loader fills by field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);

        /// <summary>Runs once every def is loaded and filled, so references to other defs resolve.</summary>
        public virtual void ResolveReferences() { }

        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static IEnumerable<T> AllDefs => defs;

        public static void Add(T def)
        {
            defs.RemoveAll(d => d.defName == def.defName);
            defs.Add(def);
        }

        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
                Log.Error($"Failed to find {typeof(T).Name} named {defName}");
            return def;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public string uiIconPath;
        public Texture2D uiIcon;

        public override void ResolveReferences() => uiIcon = ContentFinder<Texture2D>.Get(uiIconPath ?? "", false) ?? BaseContent.BadTex;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffStage> stages;
    }

    public class HediffStage
    {
        public float minSeverity;
        public List<RimWorld.StatModifier> statOffsets;
        public List<RimWorld.StatModifier> statFactors;
    }

    public class DamageDef : Def { }

    public class MessageTypeDef : Def { }

    public class PawnKindDef : Def
    {
        public float combatPower = -1f;
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn() => new Effecter(this);
    }

    /// <summary>A visual effect; the stand-in has no renderer, so ticking it draws nothing.</summary>
    public class Effecter
    {
        public EffecterDef def;
        public Effecter(EffecterDef def) { this.def = def; }
        public void EffectTick(TargetInfo A, TargetInfo B) { }
        public void Cleanup() { }
    }

    [DefOf]
    public static class DamageDefOf
    {
        public static DamageDef ExecutionCut;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent;
        public static MessageTypeDef RejectInput;
    }
}

namespace Verse.AI
{
    public class JobDef : Def
    {
        public Type driverClass;
    }
}

namespace RimWorld
{
    using Verse;

    public class StatDef : Def
    {
        public string LabelForFullStatList => LabelCap;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public class AbilityDef : Def
    {
        public int level;
        public bool psycast;
        public float psyfocusCost;
        public float entropyGain;
        public string iconPath;
        public Texture2D uiIcon;

        public bool IsPsycast => psycast;
        public float PsyfocusCost => psyfocusCost;
        public float EntropyGain => entropyGain;

        public override void ResolveReferences() => uiIcon = ContentFinder<Texture2D>.Get(iconPath ?? "", false) ?? BaseContent.BadTex;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef MoveSpeed, WorkSpeedGlobal, ShootingAccuracyPawn, MeleeHitChance, MeleeDodgeChance,
            TradePriceImprovement, NegotiationAbility, PlantHarvestYield, ConstructionSpeed, ResearchSpeed,
            MiningSpeed, PlantWorkSpeed, AnimalGatherSpeed, AnimalGatherYield, SocialImpact,
            MentalBreakThreshold, ImmunityGainSpeed, PainShockThreshold, GlobalLearningFactor;
    }
}
