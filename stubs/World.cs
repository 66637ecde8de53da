/*
 * Stand-in for the game's running game (RimWorld), written for ColonistEvolution: Game, World and
 * Map with components made by reflection as the game makes them, the tick loop and day length,
 * factions, random numbers, and saving and loading a game's components and tick count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RimWorld;
using RimWorld.Planet;

namespace Verse
{
    /// <summary>
    /// Game, world and map components are made by reflection from every loaded subclass, and saved
    /// or loaded under one node per owner, then one per class name. Loading remakes them before
    /// reading. A tick advances the counter, then runs game components, then the jobs of spawned
    /// pawns.
    /// </summary>
    public abstract class GameComponent : IExposable
    {
        public virtual void GameComponentTick() { }
        public virtual void ExposeData() { }
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;
        public MapComponent(Map map) { this.map = map; }
        public virtual void ExposeData() { }
    }

    public static class GenTypes
    {
        /// <summary>Makes every non-abstract subclass of T in the loaded assemblies, with the constructor
        /// that takes the owner when there is one, else the parameterless one.</summary>
        public static List<T> MakeComponents<T>(object owner)
        {
            var list = new List<T>();
            foreach (Type type in PlayDataLoader.AllTypes.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ConstructorInfo withOwner = type.GetConstructor(new[] { owner.GetType() });
                list.Add((T)(withOwner != null ? withOwner.Invoke(new[] { owner }) : Activator.CreateInstance(type)));
            }
            return list;
        }
    }

    public class Game
    {
        public List<GameComponent> components;
        public World World;
        public readonly List<Map> Maps = new List<Map>();
        public readonly TickManager tickManager = new TickManager();

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        /// <summary>Starts a new game with a world and one map, and makes it the current game.</summary>
        public static Game StartNew()
        {
            var game = new Game();
            Current.Game = game;
            game.components = GenTypes.MakeComponents<GameComponent>(game);
            game.World = new World();
            game.Maps.Add(new Map(0));
            return game;
        }
    }

    public class Map
    {
        public readonly int uniqueID;
        public List<MapComponent> components;
        public readonly List<Thing> spawnedThings = new List<Thing>();
        public readonly MapPawns mapPawns;

        public Map(int uniqueID)
        {
            this.uniqueID = uniqueID;
            mapPawns = new MapPawns(this);
            components = GenTypes.MakeComponents<MapComponent>(this);
        }

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }
        public List<Pawn> AllPawns => map.spawnedThings.OfType<Pawn>().ToList();
        public List<Pawn> FreeColonists => AllPawns.Where(p => p.IsColonist).ToList();
    }

    public static class Current
    {
        public static Game Game { get; set; }
    }

    public static class Find
    {
        public static readonly WindowStack WindowStack = new WindowStack();
        public static World World => Current.Game?.World;
        public static TickManager TickManager => Current.Game?.tickManager;
    }

    public class TickManager
    {
        internal int ticksGame;

        public int TicksGame => ticksGame;

        /// <summary>One tick: every game component, then the job of every spawned pawn.</summary>
        public void DoSingleTick()
        {
            ticksGame++;
            foreach (GameComponent component in Current.Game.components)
                component.GameComponentTick();
            // Map and world components get no tick here, unlike the game, which ticks both every
            // tick.
            foreach (Map map in Current.Game.Maps)
                foreach (Pawn pawn in map.mapPawns.AllPawns)
                    pawn.jobs.JobTrackerTick();
        }
    }

    public static class Rand
    {
        private static readonly Random random = new Random();
        /// <summary>
        /// This uses an unseeded System.Random, so runs differ. Next throws when min exceeds max,
        /// where the game's Rand.Range returns min.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class GameDataSaveLoader
    {
        public static void SaveGame(string path) => Scribe.SaveToFile(path, "savegame", ExposeGame);

        /// <summary>Makes fresh components, as the game does on loading, and fills them from the file;
        /// things stay as they are in memory.</summary>
        public static void LoadGame(string path)
        {
            Game game = Current.Game;
            game.components = GenTypes.MakeComponents<GameComponent>(game);
            game.World.components = GenTypes.MakeComponents<WorldComponent>(game.World);
            foreach (Map map in game.Maps)
                map.components = GenTypes.MakeComponents<MapComponent>(map);
            Scribe.LoadFromFile(path, ExposeGame);
        }

        private static void ExposeGame()
        {
            Game game = Current.Game;
            Scribe_Values.Look(ref game.tickManager.ticksGame, "ticksGame");
            ExposeComponents(game.components, "game");
            ExposeComponents(game.World.components, "world");
            foreach (Map map in game.Maps)
                ExposeComponents(map.components, "map" + map.uniqueID);
        }

        private static void ExposeComponents<T>(List<T> components, string label) where T : IExposable
        {
            if (!Scribe.EnterNode(label)) return;
            foreach (T component in components)
            {
                if (!Scribe.EnterNode(component.GetType().Name)) continue;
                component.ExposeData();
                Scribe.ExitNode();
            }
            Scribe.ExitNode();
        }
    }
}

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction { name = "Colony" };
        public static readonly Faction OfPirates = new Faction { name = "Pirates", hostile = true };

        public string name;
        public bool hostile;

        /// <summary>
        /// Hostility is one flag per faction; the game keeps a relation for each pair of factions.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && other != this && (hostile || other.hostile);
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }
}

namespace RimWorld.Planet
{
    using Verse;

    public class World
    {
        public List<WorldComponent> components;

        public World() { components = GenTypes.MakeComponents<WorldComponent>(this); }

        public T GetComponent<T>() where T : WorldComponent => components.OfType<T>().FirstOrDefault();
    }

    public abstract class WorldComponent : IExposable
    {
        public World world;
        public WorldComponent(World world) { this.world = world; }
        public virtual void ExposeData() { }
    }
}
