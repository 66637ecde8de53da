/*
 * Points for a colonist's kill of a hostile humanlike, by the mode chosen in the settings.
 */
using RimWorld;
using Verse;
using Xunit;

namespace ColonistEvolution.Tests
{
    public class KillRewardTests
    {
        private readonly Pawn ann;

        public KillRewardTests()
        {
            TestGame.Start();
            ann = TestGame.Spawn("colonist", "Ann");
        }

        /// <summary>
        /// The kill names the killer as instigator, so the reward comes through the mod's postfix
        /// on Pawn.Kill.
        /// </summary>
        private static void Kill(Pawn victim, Pawn killer) =>
            victim.Kill(new DamageInfo(DamageDefOf.ExecutionCut, 100f, instigator: killer));

        [Fact]
        public void ColonistKillingAnEnemy_EarnsOnePointByDefault()
        {
            // The default mode gives one point no matter what the enemy's value or combat power
            // is.
            Kill(TestGame.Spawn("enemy", "Bob", 1500f, 120f), ann);
            Assert.Equal(1, TestGame.Points.storedEP);
            Assert.Equal(new[] { "祭坛获得了1恩赐点数，当前总计: 1 EP" }, Messages.liveMessages);
        }

        /// <summary>
        /// The rows work out as follows. ByValue gives 1500 × 5% = 75, and 5 × 5% = 0.25 is raised
        /// to the floor of 1. ByRaidPoints gives 12 for combat power 120, and with zero power it
        /// gives 1 for a value of 900 and 9 for 9000.
        /// </summary>
        [Theory]
        [InlineData(EPcalculationMode.ByValue, 1500f, 120f, 75)]
        [InlineData(EPcalculationMode.ByValue, 5f, 120f, 1)]
        [InlineData(EPcalculationMode.ByRaidPoints, 1500f, 120f, 12)]
        [InlineData(EPcalculationMode.ByRaidPoints, 900f, 0f, 1)]
        [InlineData(EPcalculationMode.ByRaidPoints, 9000f, 0f, 9)]
        public void KillReward_FollowsTheModeWithAFloorOfOne(EPcalculationMode mode, float marketValue, float combatPower, int points)
        {
            EvolutionModSettings.settings.calculationMode = mode;
            Kill(TestGame.Spawn("enemy", "Bob", marketValue, combatPower), ann);
            Assert.Equal(points, TestGame.Points.storedEP);
        }

        [Fact]
        public void KillReward_NothingForAnimalsFriendsNonColonistKillersOrNoInstigator()
        {
            // A slave counts as friendly, an enemy killer is not a colonist, and a null instigator
            // names no killer, so none of these kills earns points or posts a message.
            Kill(TestGame.Spawn("animal", "Rex"), ann);
            Kill(TestGame.Spawn("slave", "Dee"), ann);
            Kill(TestGame.Spawn("enemy", "Bob"), TestGame.Spawn("enemy", "Cal"));
            Kill(TestGame.Spawn("enemy", "Eve"), null);
            Assert.Equal(0, TestGame.Points.storedEP);
            Assert.Empty(Messages.liveMessages);
        }
    }
}
