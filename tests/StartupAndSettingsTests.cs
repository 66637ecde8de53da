/*
 * Start-up of the mod by the stand-in loader, the settings window with its saved file, and the
 * save and load of a game.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace ColonistEvolution.Tests
{
    public class StartupAndSettingsTests
    {
        public StartupAndSettingsTests() => TestGame.Start();

        [Fact]
        public void Startup_LoadsSettingsDefsPatchesAndComponents()
        {
            // TestGame.Start has loaded the mod by this point, so its log line, settings, defs,
            // patch and world and map components must all exist.
            Assert.Contains("[ColonistEvolution] Mod initialized", Log.Messages);
            Assert.NotNull(EvolutionModSettings.settings);
            Assert.Equal("MentalBreakThreshold", StatDefOf.MentalBreakThreshold.defName);
            Assert.Equal(typeof(JobDriver_Sacrifice), DefDatabase<JobDef>.GetNamed("CE_Sacrifice").driverClass);
            // Exactly one postfix sits on Pawn.Kill; this is the hook the kill reward tests go
            // through.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Pawn), nameof(Pawn.Kill))).Postfixes);
            Assert.NotNull(EvolutionShop.GetInstance());
            Assert.NotNull(Find.World.GetComponent<SacrificeTracker>());
            Assert.NotNull(Find.World.GetComponent<EvolutionWorldComponent>());
            Assert.NotNull(TestGame.Points);
        }

        [Fact]
        public void SettingsWindow_WritesChoicesThatANewStartReads()
        {
            Mod mod = PlayDataLoader.mods.Single();
            Find.WindowStack.Add(new Dialog_ModSettings(mod));
            TestGame.Click(10f, 80f);   // 按价值百分比
            TestGame.Click(820f, 190f); // value slider near its right end
            // Closing the settings window writes the chosen values to the settings folder.
            Find.WindowStack.Top.Close();

            // Building EvolutionModSettings again reads that file and replaces the static settings
            // with what it loads.
            new EvolutionModSettings(mod.Content);
            Assert.Equal(EPcalculationMode.ByValue, EvolutionModSettings.settings.calculationMode);
            // The expected value maps x 820 onto a range of 1 to 20 across 864 px: 1 + 19 × 820 /
            // 864 ≈ 19.03, compared to three decimals.
            Assert.Equal(1f + 19f * 820f / 864f, EvolutionModSettings.settings.valuePercentage, 3);
            Pawn ann = TestGame.Spawn("colonist", "Ann");
            TestGame.Spawn("enemy", "Bob", 100f).Kill(new DamageInfo(DamageDefOf.ExecutionCut, 1f, instigator: ann));
            // An enemy worth 100 at about 19.03% gives about 19.03, which is stored as 19 points.
            Assert.Equal(19, TestGame.Points.storedEP);
        }

        [Fact]
        public void Settings_MissingKeyLoadsItsDefault()
        {
            Mod mod = PlayDataLoader.mods.Single();
            string file = Path.Combine(TestGame.SettingsFolder, $"Mod_{mod.Content.FolderName}_EvolutionSettings.xml");
            // The file holds only calculationMode, so valuePercentage and sacrificeMultiplier must
            // fall back to their defaults of 5 and 3.
            File.WriteAllText(file, "<SettingsBlock><calculationMode>ByRaidPoints</calculationMode></SettingsBlock>");
            new EvolutionModSettings(mod.Content);
            // The file is deleted right after the load so that later starts do not read it.
            File.Delete(file);
            Assert.Equal(EPcalculationMode.ByRaidPoints, EvolutionModSettings.settings.calculationMode);
            Assert.Equal(5f, EvolutionModSettings.settings.valuePercentage);
            Assert.Equal(3, EvolutionModSettings.settings.sacrificeMultiplier);
        }

        [Fact]
        public void SaveAndLoad_BringBackPointsLevelsStockAndPendingSacrifice()
        {
            Pawn ann = TestGame.Spawn("colonist", "Ann");
            Pawn cid = TestGame.Spawn("prisoner", "Cid");
            TestGame.Points.storedEP = 100;
            TestGame.Tick(1);
            TestGame.Press("打开进化界面");
            TestGame.Click(50f, 110f);
            // y 200 falls in the move speed row, so this click buys one level for 1 point.
            TestGame.Click(320f, 200f);
            Find.WindowStack.Top.Close();
            TestGame.Press("灵能商店");
            TestGame.Click(50f, 110f);
            TestGame.Click(30f, 340f);
            Find.WindowStack.Top.Close();
            TestGame.Press("献祭殖民者");
            TestGame.Click(10f, 40f);
            string file = Path.GetTempFileName();
            GameDataSaveLoader.SaveGame(file);

            // After the save, the points, stock and tick count are all changed. The load must then
            // restore each of them from the file.
            TestGame.Points.storedEP = 0;
            EvolutionShop.GetInstance().RefreshShop();
            TestGame.Tick(5);
            GameDataSaveLoader.LoadGame(file);

            EvolutionShop shop = EvolutionShop.GetInstance();
            // 100 points minus 1 for the level and minus the first item's cost, read from the
            // reloaded stock.
            Assert.Equal(100 - 1 - shop.shopItems[0].cost, TestGame.Points.storedEP);
            Assert.Equal(1, Find.World.GetComponent<EvolutionWorldComponent>().GetOrCreateData(ann).GetLevel("MoveSpeed"));
            Assert.Equal(5, shop.shopItems.Count);
            Assert.True(shop.shopItems[0].purchased);
            // The tick count comes back as 1, as it was saved, and not as the 6 reached after the
            // save.
            Assert.Equal(1, Find.TickManager.TicksGame);
            Assert.Equal(cid.thingIDNumber, Find.World.GetComponent<SacrificeTracker>().GetPendingSacrifice(TestGame.Map));
            int shown = Messages.liveMessages.Count;
            // This brings the game to tick 60000, still before the next restock at tick 60001. No
            // restock means the restock schedule was restored by the load and not restarted.
            TestGame.Tick(59999);
            Assert.DoesNotContain("灵能商店已刷新！", Messages.liveMessages.Skip(shown));
        }

        [Fact]
        public void Load_MissingDictionariesLoadEmpty()
        {
            string file = Path.GetTempFileName();
            // The save holds the shop and both world components as empty elements, with none of
            // their saved dictionaries.
            File.WriteAllText(file, "<savegame><ticksGame>7</ticksGame><game><EvolutionShop /></game>"
                + "<world><EvolutionWorldComponent /><SacrificeTracker /></world></savegame>");
            GameDataSaveLoader.LoadGame(file);
            // -1 means the map has no pending sacrifice.
            Assert.Equal(-1, Find.World.GetComponent<SacrificeTracker>().GetPendingSacrifice(TestGame.Map));
            Pawn ann = TestGame.Spawn("colonist", "Ann");
            Assert.Equal(0, Find.World.GetComponent<EvolutionWorldComponent>().GetOrCreateData(ann).GetLevel("MoveSpeed"));
            Assert.Empty(EvolutionShop.GetInstance().shopItems);
        }
    }
}
