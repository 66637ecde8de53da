/*
 * The evolution window: picking a colonist, raising and lowering stat levels for points, and the
 * buff that carries the levels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Verse;
using Xunit;

namespace ColonistEvolution.Tests
{
    public class EvolutionWindowTests
    {
        /// <summary>
        /// Ann and Bea are the first two colonists, so their picker buttons are the ones the clicks
        /// at x 50 and x 150 on y 110 reach.
        /// </summary>
        private readonly Pawn ann, bea;

        public EvolutionWindowTests()
        {
            TestGame.Start();
            ann = TestGame.Spawn("colonist", "Ann");
            bea = TestGame.Spawn("colonist", "Bea");
            // Three points pay for three upgrades at the level-one price of 1 each.
            TestGame.Points.storedEP = 3;
            // The window opens in the constructor, so each test starts with it on top and no
            // colonist picked yet.
            TestGame.Press("打开进化界面");
        }

        /// <summary>Upgrade (x 320) or downgrade (x 380) button of the row at that window height.</summary>
        private static List<string> Upgrade(float rowY) => TestGame.Click(320f, rowY + 10f);
        /// <summary>
        /// Clicks land 10 px below a row's top, inside the 28 px high band of its labels.
        /// </summary>
        private static List<string> Downgrade(float rowY) => TestGame.Click(380f, rowY + 10f);

        /// <summary>
        /// Reads the single CE_EvolutionBuff hediff and lists its current stage's stat offsets as
        /// "defName value" with two decimals. Single throws when there is no buff, so tests that
        /// expect none check the hediff list directly.
        /// </summary>
        private static string Offsets(Pawn pawn) => string.Join(" ", pawn.health.hediffSet.hediffs
            .Single(h => h.def.defName == "CE_EvolutionBuff").CurStage.statOffsets.Select(m => $"{m.stat.defName} {m.value:0.00}"));

        [Fact]
        public void EvolutionWindow_SpendsPointsOnAColonistsStats()
        {
            foreach (string name in new[] { "Cat", "Dan", "Eve", "Fay" })
                TestGame.Spawn("colonist", name);
            // DrawTop returns one line per drawn control. With six colonists, both the first and
            // the last name must still be drawn as buttons.
            List<string> frame = Find.WindowStack.DrawTop();
            Assert.Contains(frame, l => l.StartsWith("Button \"Ann\""));
            Assert.Contains(frame, l => l.StartsWith("Button \"Fay\""));

            frame = TestGame.Click(50f, 110f);
            Assert.Contains("Label \"移动速度\" [0,188,140,28]", frame);
            // The label at x 260 is the row's price, 1 at level 0. The level itself sits at x 140,
            // as the check on Bea's row below reads.
            Assert.Contains("Label \"1\" [260,188,50,28]", frame);
            Upgrade(188f);
            Upgrade(188f);
            Assert.Equal(1, TestGame.Points.storedEP);
            // Two move speed levels cost 2 points and give an offset of 0.10, which is 0.05 per
            // level.
            Assert.Equal("MoveSpeed 0.10", Offsets(ann));

            Find.WindowStack.QueueScroll(100f, 300f, 1000f);
            frame = Find.WindowStack.DrawTop();
            Assert.Contains(frame, l => l.StartsWith("Label \"学习效率\" [0,522,"));
            // After the queued scroll, the click at y 426 reaches the mental-break row. One level
            // there gives a negative offset of -0.05 and spends the last point.
            Upgrade(426f);
            Assert.Equal(0, TestGame.Points.storedEP);
            Assert.Equal("MoveSpeed 0.10 MentalBreakThreshold -0.05", Offsets(ann));

            // Picking Bea shows her own level, 0. Her upgrade goes into her own buff and leaves
            // Ann's unchanged.
            TestGame.Click(150f, 110f);
            frame = Find.WindowStack.DrawTop();
            Assert.Contains(frame, l => l.StartsWith("Label \"0\" [140,426,"));
            TestGame.Points.storedEP = 1;
            Upgrade(426f);
            Assert.Equal("MentalBreakThreshold -0.05", Offsets(bea));
            Assert.Equal("MoveSpeed 0.10 MentalBreakThreshold -0.05", Offsets(ann));

            // Ann carries only the buff, so Single picks it. It is saved, replaced by a fresh
            // hediff of the same def and loaded back, so the offsets must be rebuilt from the
            // saved levels.
            Hediff saved = ann.health.hediffSet.hediffs.Single();
            string path = Path.GetTempFileName();
            Scribe.SaveToFile(path, "hediff", saved.ExposeData);
            ann.health.RemoveHediff(saved);
            ann.health.AddHediff(HediffMaker.MakeHediff(saved.def, ann));
            Scribe.LoadFromFile(path, ann.health.hediffSet.hediffs.Single().ExposeData);
            Assert.Equal("MoveSpeed 0.10 MentalBreakThreshold -0.05", Offsets(ann));
        }

        [Fact]
        public void EvolutionWindow_ButtonsInactiveWithoutPointsOrLevels()
        {
            TestGame.Click(50f, 110f);
            // y 198 falls inside the row at 188. A downgrade at level 0 is drawn inactive and
            // refunds nothing.
            List<string> frame = TestGame.Click(380f, 198f);
            Assert.Equal(3, TestGame.Points.storedEP);
            Assert.All(frame.Where(l => l.StartsWith("Button \"劣化\"")), l => Assert.EndsWith("inactive", l));

            TestGame.Points.storedEP = 0;
            // With 0 points the upgrade click spends nothing and adds no buff, and every upgrade
            // button draws inactive.
            frame = Upgrade(188f);
            Assert.Equal(0, TestGame.Points.storedEP);
            Assert.All(frame.Where(l => l.StartsWith("Button \"优化\"")), l => Assert.EndsWith("inactive", l));
            Assert.Empty(ann.health.hediffSet.hediffs);
        }

        [Fact]
        public void Downgrade_RefundsOneAndAFullyDowngradedStatLeavesTheBuff()
        {
            TestGame.Click(50f, 110f);
            Upgrade(188f);
            Upgrade(220f);
            // Ann has move speed and work speed at level 1 each, with 1 point left. Downgrading
            // move speed refunds 1 point, giving 2, and removes that stat from the buff.
            Downgrade(188f);
            Assert.Equal(2, TestGame.Points.storedEP);
            Assert.Equal("WorkSpeedGlobal 0.05", Offsets(ann));
            Assert.Empty(bea.health.hediffSet.hediffs);
        }

        [Fact]
        public void Prices_RiseAfterLevelsTenAndThirtyAndEveryLevelRefundsOne()
        {
            // The price is 1 through level 10, 2 from level 11 through 30 and 3 from level 31.
            // Each level refunds 1 whatever it cost.
            Assert.Equal(new[] { 1, 1, 2, 2, 3 }, new[] { 1, 10, 11, 30, 31 }.Select(EvolutionMod.GetEPCostForLevel));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { 1, 11, 31 }.Select(EvolutionMod.GetEPRefundForLevel));
        }
    }
}
