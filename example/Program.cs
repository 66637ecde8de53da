/*
 * Plays the player's part on the stand-in game: starts it on the mod folder (settings folder as the
 * first argument), starts a new game with one map and the altar on it, then reads one command a
 * line from standard input and prints what comes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

namespace ColonistEvolution.Example
{
    public static class Program
    {
        private static Map map;
        private static Building altar;
        /// <summary>
        /// Only the gizmos command fills this list, and gizmo N indexes the latest listing, so
        /// gizmos must run first. Before that the list is empty, and an index out of range throws
        /// ArgumentOutOfRangeException, which is an ArgumentException and so is reported as a bad
        /// command.
        /// </summary>
        private static List<Gizmo> gizmos = new List<Gizmo>();

        public static void Main(string[] args)
        {
            // The mod folder is the first folder at or above the executable's folder that holds
            // About/About.xml. Without an argument, the settings folder is "settings" under the
            // working directory, which the loader turns into a full path.
            PlayDataLoader.LoadAllPlayData(PlayDataLoader.FindModFolder(AppContext.BaseDirectory), args.Length > 0 ? args[0] : "settings");
            map = Game.StartNew().Maps[0];
            // The altar is kept because the gizmos command asks it, and no other thing, for its
            // commands.
            altar = (Building)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("CE_SacrificeAltar")), map);
            Console.WriteLine("New game: one map with the altar. Commands: colonist/prisoner/slave/animal NAME, enemy NAME [MARKETVALUE] [COMBATPOWER], pawns, gizmos, gizmo N, window, click X Y, scroll X Y DY, close, settings, tick N, kill VICTIM [KILLER], save FILE, load FILE, quit");
            string line;
            // Reading stops at the end of standard input, when ReadLine gives null, or at a quit
            // line.
            while ((line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so a run of spaces separates words like one space and
                // a blank line is skipped. As a result, a name can hold no space.
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "quit") break;
                // Only format, index and argument errors are caught and printed, so a mistyped
                // command does not end the session. For example, "tick" alone throws
                // IndexOutOfRangeException on w[1], and "tick ten" throws FormatException. Other
                // exceptions still leave Main.
                try
                {
                    Run(w);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.WriteLine("Bad command: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The invariant culture makes the decimal separator a dot whatever the system's locale, so
        /// "1.5" is read the same everywhere.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static void Run(string[] w)
        {
            switch (w[0])
            {
                case "colonist": case "prisoner": case "slave": case "animal": case "enemy":
                    // Only an enemy with a third word takes the four-argument call, and the fourth
                    // word gives the last value, or 50 when it is missing. So "enemy Raider 300"
                    // passes 300 and 50, while "enemy Raider" and every other kind take the
                    // two-argument call.
                    Pawn pawn = w[0] == "enemy" && w.Length > 2
                        ? PawnGenerator.GeneratePawn(w[0], w[1], Number(w[2]), w.Length > 3 ? Number(w[3]) : 50f)
                        : PawnGenerator.GeneratePawn(w[0], w[1]);
                    GenSpawn.Spawn(pawn, map);
                    Console.WriteLine($"{pawn.name} #{pawn.thingIDNumber} ({w[0]})");
                    break;
                case "pawns":
                    foreach (Pawn p in AllPawns())
                        PrintPawn(p);
                    break;
                case "gizmos":
                    // The list is rebuilt on each listing, so the printed numbers are the indexes
                    // that gizmo N takes until the next listing.
                    gizmos = altar.GetGizmos().ToList();
                    for (int i = 0; i < gizmos.Count; i++)
                        Console.WriteLine($"{i}: {((Command)gizmos[i]).defaultLabel} [{((Command)gizmos[i]).icon?.name}]");
                    break;
                case "gizmo":
                    ((Command)gizmos[int.Parse(w[1])]).ProcessInput();
                    // Printing the top window right after the command shows whether the command
                    // opened one.
                    PrintTopWindow();
                    break;
                case "window":
                    PrintFrame();
                    break;
                case "click":
                    // PrintFrame draws and prints the top window straight after the click is
                    // queued, as the scroll and settings commands also do.
                    Find.WindowStack.QueueClick(Number(w[1]), Number(w[2]));
                    PrintFrame();
                    break;
                case "scroll":
                    Find.WindowStack.QueueScroll(Number(w[1]), Number(w[2]), Number(w[3]));
                    PrintFrame();
                    break;
                case "close":
                    // Close is called only when a window is open. Either way, the window now on
                    // top, or none, is printed.
                    if (Find.WindowStack.Top != null) Find.WindowStack.Top.Close();
                    PrintTopWindow();
                    break;
                case "settings":
                    // Single requires exactly one Mod subclass among the loaded mod's assemblies
                    // and throws InvalidOperationException otherwise.
                    Find.WindowStack.Add(new Dialog_ModSettings(PlayDataLoader.mods.Single()));
                    PrintFrame();
                    break;
                case "tick":
                    // The count is parsed again on each pass. "tick 60" runs 60 single ticks,
                    // while zero or a negative count runs none but still prints the tick.
                    for (int i = 0; i < int.Parse(w[1]); i++)
                        Find.TickManager.DoSingleTick();
                    Console.WriteLine("Tick " + Find.TickManager.TicksGame);
                    break;
                case "kill":
                    // An unknown name makes FindPawn throw ArgumentException, which is reported as
                    // a bad command. A killer, when given, is passed as the instigator of a
                    // 100-point ExecutionCut.
                    Pawn victim = FindPawn(w[1]);
                    Pawn killer = w.Length > 2 ? FindPawn(w[2]) : null;
                    victim.Kill(new DamageInfo(DamageDefOf.ExecutionCut, 100f, instigator: killer));
                    Console.WriteLine($"{victim.name} killed");
                    break;
                case "save":
                    // A relative path is taken from the working directory, which is why the full
                    // path is printed.
                    GameDataSaveLoader.SaveGame(w[1]);
                    Console.WriteLine("Saved " + Path.GetFullPath(w[1]));
                    break;
                case "load":
                    GameDataSaveLoader.LoadGame(w[1]);
                    Console.WriteLine("Loaded " + Path.GetFullPath(w[1]));
                    break;
                default:
                    Console.WriteLine("Unknown command " + w[0]);
                    break;
            }
        }

        /// <summary>Pawns stay listed after death, so the dead can be shown too.</summary>
        private static readonly List<Pawn> known = new List<Pawn>();

        /// <summary>
        /// Pawns on the map that are not yet known are appended in the map's order, and none is
        /// ever removed, so a pawn that leaves the map's list stays listed. After spawning A and B
        /// and then A dying, the list is still A, B.
        /// </summary>
        private static IEnumerable<Pawn> AllPawns()
        {
            known.AddRange(map.mapPawns.AllPawns.Except(known));
            return known;
        }

        /// <summary>
        /// Pawns are searched in the order they were first seen, so of two pawns with one name the
        /// earlier one is found. No match throws ArgumentException, which Main reports as a bad
        /// command.
        /// </summary>
        private static Pawn FindPawn(string name) =>
            AllPawns().FirstOrDefault(p => p.name == name) ?? throw new ArgumentException("No pawn " + name);

        private static void PrintPawn(Pawn p)
        {
            Console.WriteLine($"{p.name} #{p.thingIDNumber} {p.kindDef.defName} {(p.Dead ? "dead" : "alive")}"
                + (p.jobs.curJob != null ? " job " + p.jobs.curJob.def.defName : ""));
            // Each hediff is printed with the stat offsets of its current stage, or none when
            // CurStage is null. Values are formatted invariantly, so 0.1 shows as 0.10.
            foreach (Hediff h in p.health.hediffSet.hediffs)
                Console.WriteLine(FormattableString.Invariant($"  hediff {h.def.defName} severity {h.Severity}")
                    + string.Concat((h.CurStage?.statOffsets ?? new List<StatModifier>()).Select(m => FormattableString.Invariant($" {m.stat.defName} {m.value:0.00}"))));
            // A pawn with no ability tracker prints no abilities.
            foreach (Ability a in p.abilities?.abilities ?? new List<Ability>())
                Console.WriteLine($"  ability {a.def.defName}");
        }

        private static void PrintTopWindow() =>
            Console.WriteLine(Find.WindowStack.Top == null ? "No window open" : "Window open: " + Find.WindowStack.Top.GetType().Name);

        private static void PrintFrame()
        {
            // The top window is taken before drawing because drawing may change the stack. When
            // another window, or none, is on top afterwards, the header is marked closed and the
            // new top is printed.
            Window top = Find.WindowStack.Top;
            if (top == null)
            {
                PrintTopWindow();
                return;
            }
            List<string> lines = Find.WindowStack.DrawTop();
            Console.WriteLine($"== {top.GetType().Name}" + (Find.WindowStack.Top == top ? "" : " (closed)"));
            foreach (string line in lines)
                Console.WriteLine(line);
            if (Find.WindowStack.Top != top)
                PrintTopWindow();
        }
    }
}
