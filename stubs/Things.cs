/*
 * Stand-in for the game's things (RimWorld), written for ColonistEvolution: buildings with their
 * commands, pawns with faction, role, race, market value, kind, health, abilities and jobs, and
 * the plain ways to make and place them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    /// <summary>
    /// Things join or leave a map only through its spawnedThings list; pawns are built from a kind
    /// string, and hediffs and abilities live in plain lists with few checks.
    /// </summary>
    public class Thing
    {
        private static int nextID = 1;

        public ThingDef def;
        /// <summary>
        /// IDs come from a static counter when the object is constructed, whereas the game hands
        /// them out through its unique-ID manager when a thing is made.
        /// </summary>
        public int thingIDNumber = nextID++;
        public float marketValue;
        private Map map;
        private bool destroyed;

        public Map Map => map;
        public bool Spawned => map != null;
        public bool Destroyed => destroyed;
        public float MarketValue => marketValue;
        public virtual Faction Faction => null;
        public virtual string LabelShort => def?.label;

        public void SpawnSetup(Map map)
        {
            this.map = map;
            map.spawnedThings.Add(this);
        }

        public void DeSpawn()
        {
            map.spawnedThings.Remove(this);
            map = null;
        }

        public void Destroy()
        {
            if (Spawned) DeSpawn();
            destroyed = true;
        }
    }

    public class Building : Thing
    {
        /// <summary>The building's own command: deconstructing it destroys it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield return new Command_Action { defaultLabel = "拆除", icon = BaseContent.WhiteTex, action = Destroy };
        }
    }

    public class RaceProperties
    {
        public bool Humanlike;
    }

    public class Pawn : Thing
    {
        public string name;
        public PawnKindDef kindDef;
        public Faction faction;
        public bool prisoner, slave;
        public readonly RaceProperties RaceProps = new RaceProperties();
        public readonly Pawn_HealthTracker health;
        public readonly Pawn_JobTracker jobs;
        public Pawn_AbilityTracker abilities;
        private bool dead;

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
            jobs = new Pawn_JobTracker(this);
        }

        public bool Dead => dead;
        public override Faction Faction => faction;
        public override string LabelShort => name;
        public bool IsColonist => faction == Faction.OfPlayer && RaceProps.Humanlike && !slave;
        public bool IsPrisoner => prisoner;
        public bool IsSlave => slave;

        /// <summary>Marks the pawn dead, ends its job and takes it off the map.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (dead) return;
            dead = true;
            jobs.EndCurrentJob(JobCondition.Errored);
            // No corpse is left, unlike the game, where a spawned pawn killed normally leaves one
            // on the map.
            if (Spawned) DeSpawn();
        }
    }

    public static class PawnGenerator
    {
        /// <summary>Kinds: colonist, prisoner (of the hostile faction), slave, enemy, animal.</summary>
        public static Pawn GeneratePawn(string kind, string name, float marketValue = 1000f, float combatPower = 50f)
        {
            var pawn = new Pawn
            {
                name = name,
                marketValue = marketValue,
                kindDef = new PawnKindDef { defName = kind, combatPower = combatPower },
                faction = kind == "colonist" || kind == "slave" ? Faction.OfPlayer
                    : kind == "prisoner" || kind == "enemy" ? Faction.OfPirates : null,
                prisoner = kind == "prisoner",
                slave = kind == "slave",
            };
            pawn.RaceProps.Humanlike = kind != "animal";
            if (pawn.faction == null && pawn.RaceProps.Humanlike)
                throw new ArgumentException("Unknown pawn kind " + kind);
            return pawn;
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, Map map)
        {
            thing.SpawnSetup(map);
            return thing;
        }
    }

    public class Pawn_HealthTracker
    {
        public readonly HediffSet hediffSet;
        public Pawn_HealthTracker(Pawn pawn) { hediffSet = new HediffSet(); }
        /// <summary>
        /// Only appends: the game's AddHediff also runs the hediff's post-add steps and may merge
        /// it into one of the same def.
        /// </summary>
        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity { get; set; }

        /// <summary>The last stage whose minimum severity the hediff has reached.</summary>
        public virtual HediffStage CurStage => def.stages?.LastOrDefault(s => s.minSeverity <= Severity) ?? def.stages?.FirstOrDefault();

        public virtual void ExposeData() { }
    }

    public class HediffWithComps : Hediff { }

    public static class HediffMaker
    {
        /// <summary>Makes the def's hediff class.</summary>
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            return hediff;
        }
    }

    public struct DamageInfo
    {
        public Thing Instigator { get; }

        /// <summary>Only the instigator is kept: nothing the mod runs reads the damage itself.</summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null)
        {
            Instigator = instigator;
        }
    }

    public struct TargetInfo
    {
        public readonly Thing Thing;
        public TargetInfo(Thing thing) { Thing = thing; }
    }

    public struct LocalTargetInfo
    {
        public readonly Thing Thing;
        public LocalTargetInfo(Thing thing) { Thing = thing; }
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
    }

    public abstract class Gizmo { }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture icon;
        public abstract void ProcessInput();
    }

    public class Command_Action : Command
    {
        public Action action;
        public override void ProcessInput() => action();
    }
}

namespace RimWorld
{
    using Verse;

    public class Ability
    {
        public AbilityDef def;
        public Pawn pawn;
    }

    public class Pawn_AbilityTracker
    {
        public Pawn pawn;
        public List<Ability> abilities = new List<Ability>();

        public Pawn_AbilityTracker(Pawn pawn) { this.pawn = pawn; }

        public void GainAbility(AbilityDef def) => abilities.Add(new Ability { def = def, pawn = pawn });
    }
}
