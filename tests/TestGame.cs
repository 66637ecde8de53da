/*
 * Starts the stand-in game on the mod folder once, as the example does, and gives each test a new
 * game with one map, the altar on it and the default settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ColonistEvolution;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColonistEvolution.Tests
{
    /// <summary>
    /// Holds the map, the altar and the settings in static fields shared by every test, which is
    /// why test parallelization is turned off for the assembly.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// The folder is deleted once, before the first load, so settings files from earlier runs
        /// are not read.
        /// </summary>
        public static readonly string SettingsFolder = Path.Combine(Path.GetTempPath(), "ColonistEvolution.Tests");
        /// <summary>
        /// A non-null value also records that the one-time load has already run.
        /// </summary>
        private static EvolutionSettings loadedSettings;

        public static Map Map;
        public static Building Altar;
        public static EvolutionMapComponent Points => Map.GetComponent<EvolutionMapComponent>();

        /// <summary>
        /// The slow load runs only once. After that, every call resets the settings, clears
        /// messages and windows, and starts a new game with the altar spawned.
        /// </summary>
        public static void Start()
        {
            if (loadedSettings == null)
            {
                if (Directory.Exists(SettingsFolder)) Directory.Delete(SettingsFolder, true);
                PlayDataLoader.LoadAllPlayData(PlayDataLoader.FindModFolder(AppContext.BaseDirectory), SettingsFolder);
                loadedSettings = EvolutionModSettings.settings;
            }
            EvolutionModSettings.settings = loadedSettings;
            var defaults = new EvolutionSettings();
            // Fresh default values are copied into the same settings object instead of replacing
            // it. Only public instance fields declared on EvolutionSettings are reset.
            foreach (FieldInfo field in typeof(EvolutionSettings).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                field.SetValue(loadedSettings, field.GetValue(defaults));
            Messages.liveMessages.Clear();
            Find.WindowStack.Windows.Clear();
            Map = Game.StartNew().Maps[0];
            Altar = (Building)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("CE_SacrificeAltar")), Map);
        }

        /// <summary>
        /// By default a pawn is worth 1000 with combat power 50, unless a test passes other values.
        /// </summary>
        public static Pawn Spawn(string kind, string name, float marketValue = 1000f, float combatPower = 50f) =>
            (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(kind, name, marketValue, combatPower), Map);

        /// <summary>
        /// Single throws when no command, or more than one, has the label.
        /// </summary>
        public static void Press(string label) =>
            Altar.GetGizmos().OfType<Command>().Single(c => c.defaultLabel == label).ProcessInput();

        public static List<string> Click(float x, float y)
        {
            // The queued click takes effect during the next draw, and that draw's frame is
            // returned.
            Find.WindowStack.QueueClick(x, y);
            return Find.WindowStack.DrawTop();
        }

        public static void Tick(int ticks)
        {
            // Ticks run one at a time, so every per-tick check runs on each tick.
            for (int i = 0; i < ticks; i++)
                Find.TickManager.DoSingleTick();
        }
    }
}
