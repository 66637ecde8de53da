/*
 * The altar's commands, the sacrifice menu and the sacrifice job.
 */
using System.Linq;
using Verse;
using Xunit;

namespace ColonistEvolution.Tests
{
    public class AltarTests
    {
        /// <summary>
        /// Each test starts on a fresh game from TestGame.Start, so pawns, messages and windows
        /// from other tests do not carry over.
        /// </summary>
        public AltarTests() => TestGame.Start();

        [Fact]
        public void Altar_AddsItsThreeCommandsAfterItsOwn()
        {
            // The altar may list gizmos of its own first, so only the last three labels are
            // compared; the mod's three commands must come after those and in this order.
            var labels = TestGame.Altar.GetGizmos().OfType<Command>().Select(c => c.defaultLabel).ToList();
            Assert.Equal(new[] { "打开进化界面", "献祭殖民者", "灵能商店" }, labels.Skip(labels.Count - 3));
            // GetGizmos is called again here, so the icon check reads a newly built command list
            // and does not reuse the labels above.
            Assert.Equal("UI/Commands/CE_Sacrifice", TestGame.Altar.GetGizmos().OfType<Command>().Single(c => c.defaultLabel == "献祭殖民者").icon.name);
        }

        [Fact]
        public void SacrificeMenu_ListsLivingColonistsPrisonersAndSlaves()
        {
            TestGame.Spawn("colonist", "Ann");
            TestGame.Spawn("prisoner", "Cid");
            TestGame.Spawn("slave", "Dee");
            TestGame.Spawn("animal", "Rex");
            TestGame.Spawn("enemy", "Bob");
            // Zed dies before the menu opens, so the menu must leave out dead pawns as well as the
            // animal and the enemy.
            TestGame.Spawn("colonist", "Zed").Kill(null);
            TestGame.Press("献祭殖民者");
            var menu = Assert.IsType<FloatMenu>(Find.WindowStack.Top);
            // Each option is the pawn's name followed by its role in parentheses, in the order the
            // pawns were spawned.
            Assert.Equal(new[] { "Ann (殖民者)", "Cid (囚犯)", "Dee (奴隶)" }, menu.options.Select(o => o.Label));
        }

        [Fact]
        public void SacrificeMenu_WithNoCandidatesRejectsAndOpensNothing()
        {
            TestGame.Spawn("animal", "Rex");
            TestGame.Spawn("enemy", "Bob");
            TestGame.Press("献祭殖民者");
            Assert.Null(Find.WindowStack.Top);
            // With no candidates the command opens no window and posts exactly one message.
            Assert.Equal(new[] { "没有可献祭的目标" }, Messages.liveMessages);
        }

        [Fact]
        public void SacrificeJob_PaysOnceAfterThreeHundredTicksAndKills()
        {
            TestGame.Spawn("colonist", "Ann");
            Pawn cid = TestGame.Spawn("prisoner", "Cid");
            TestGame.Press("献祭殖民者");
            // The click at y 40 picks the second option, Cid. In the last test, y 10 picks the
            // first and only option.
            TestGame.Click(10f, 40f);
            Assert.Null(Find.WindowStack.Top);
            // Choosing a target closes the menu and records the target's thing ID as the map's
            // pending sacrifice.
            Assert.Equal(cid.thingIDNumber, Find.World.GetComponent<SacrificeTracker>().GetPendingSacrifice(TestGame.Map));

            TestGame.Tick(100);
            Assert.False(cid.Dead);
            Assert.Equal(0, TestGame.Points.storedEP);
            // Nothing is paid or killed at 100 ticks. By 400 ticks in total the job has killed
            // Cid, taken him off the map and paid 3 points, which equals the default
            // sacrificeMultiplier.
            TestGame.Tick(300);
            Assert.True(cid.Dead);
            Assert.Null(cid.Map);
            Assert.Equal(3, TestGame.Points.storedEP);
            // Assert.Single with a value needs exactly one matching message, so a second payout
            // would fail here.
            Assert.Single(Messages.liveMessages, "祭坛获得了3恩赐点数，当前总计: 3 EP");
        }

        [Fact]
        public void SacrificeJob_EndsUnpaidWhenTheAltarIsDestroyedFirst()
        {
            Pawn cid = TestGame.Spawn("prisoner", "Cid");
            TestGame.Press("献祭殖民者");
            TestGame.Click(10f, 10f);
            TestGame.Tick(100);
            // The altar is destroyed partway through the job, so the job must end with Cid alive,
            // no current job and no points paid.
            TestGame.Altar.Destroy();
            TestGame.Tick(300);
            Assert.False(cid.Dead);
            Assert.Null(cid.jobs.curJob);
            Assert.Equal(0, TestGame.Points.storedEP);
        }
    }
}
