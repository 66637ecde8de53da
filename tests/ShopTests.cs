/*
 * The psychic shop: restocking on the game's ticks, buying psycasts and psylink levels for a
 * colonist, and the paid refresh.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ColonistEvolution.Tests
{
    public class ShopTests
    {
        private readonly Pawn ann;
        /// <summary>
        /// The shop is fetched through GetInstance on every use, so a test always reaches the
        /// instance that belongs to the current game.
        /// </summary>
        private EvolutionShop Shop => EvolutionShop.GetInstance();

        public ShopTests()
        {
            TestGame.Start();
            ann = TestGame.Spawn("colonist", "Ann");
        }

        private void OpenForAnn()
        {
            TestGame.Press("灵能商店");
            TestGame.Click(50f, 110f);
        }

        [Fact]
        public void Shop_SellsAPsycastOnceToTheChosenColonist()
        {
            // The first game tick restocks the shop and posts the refresh message once.
            TestGame.Tick(1);
            Assert.Equal(new[] { "灵能商店已刷新！" }, Messages.liveMessages);
            TestGame.Points.storedEP = 100;
            foreach (string name in new[] { "Bea", "Cat", "Dan", "Eve" })
                TestGame.Spawn("colonist", name);
            Pawn fay = TestGame.Spawn("colonist", "Fay");
            TestGame.Press("灵能商店");
            // x 500 on the picker row reaches the sixth colonist's button, so the purchase goes to
            // Fay and not to Ann.
            TestGame.Click(500f, 110f);
            ShopItem item = Shop.shopItems[0];

            // y 340 is the first stock item's buy button. The second click on a bought item is
            // refused with a message and spends nothing.
            TestGame.Click(30f, 340f);
            Assert.Equal(100 - item.cost, TestGame.Points.storedEP);
            Assert.Equal(new[] { item.abilityDef }, fay.abilities.abilities.Select(a => a.def));
            Assert.True(item.purchased);
            TestGame.Click(30f, 340f);
            Assert.Equal(100 - item.cost, TestGame.Points.storedEP);
            Assert.Equal("该商品已购买", Messages.liveMessages.Last());
        }

        [Fact]
        public void Restock_FillsTheSlotsWithDifferentPsycastsAtTenPerLevel()
        {
            // Ten slots ask for more psycasts than the defs hold, so the stock stops at 8 and no
            // psycast repeats. Each item costs its psycast level × 10.
            EvolutionModSettings.settings.shopSlots = 10;
            Shop.RefreshShop();
            Assert.Equal(8, Shop.shopItems.Count);
            Assert.Equal(8, Shop.shopItems.Select(i => i.abilityDef).Distinct().Count());
            Assert.All(Shop.shopItems, i => Assert.Equal(i.abilityDef.level * 10, i.cost));

            AbilityDef stun = DefDatabase<AbilityDef>.GetNamed("PsyStun");
            // A level 0 psycast is priced at 5 instead of 0. The level is put back right after the
            // restock so that later tests see the def unchanged.
            stun.level = 0;
            Shop.RefreshShop();
            stun.level = 1;
            Assert.Equal(5, Shop.shopItems.Single(i => i.abilityDef == stun).cost);
        }

        [Fact]
        public void Restock_WaitsRefreshDays()
        {
            // The first restock happens at tick 1. After 120000 ticks in total there is still one
            // message, and the second restock comes at tick 120001, two days of 60000 ticks later.
            EvolutionModSettings.settings.refreshDays = 2;
            TestGame.Tick(1);
            TestGame.Tick(119999);
            Assert.Single(Messages.liveMessages);
            TestGame.Tick(1);
            Assert.Equal(2, Messages.liveMessages.Count);
        }

        [Fact]
        public void PaidRefresh_CostsTenAndIsInactiveBelowTen()
        {
            TestGame.Tick(1);
            // 19 points cover one paid refresh and leave 9. That is below the price of 10, so the
            // button then draws inactive and a further click spends nothing.
            TestGame.Points.storedEP = 19;
            OpenForAnn();
            TestGame.Click(500f, 45f);
            Assert.Equal(9, TestGame.Points.storedEP);
            Assert.Equal(2, Messages.liveMessages.Count(m => m == "灵能商店已刷新！"));
            Assert.Contains("Button \"刷新 (10 EP)\" [454,35,100,25] inactive", TestGame.Click(500f, 45f));
            Assert.Equal(9, TestGame.Points.storedEP);
        }

        [Fact]
        public void Psylink_IsOfferedLevelByLevelUntilSix()
        {
            OpenForAnn();
            // y 200 is the psylink offer. At psylink level 0 the offer is level 1 for 500 points,
            // which is refused with 0 points.
            TestGame.Click(30f, 200f);
            Assert.Equal("恩赐点数不足！需要 500 EP", Messages.liveMessages.Last());

            TestGame.Points.storedEP = 500;
            TestGame.Click(30f, 200f);
            Assert.Equal(0, TestGame.Points.storedEP);
            Assert.Equal(1f, ann.health.hediffSet.hediffs.Single(h => h.def.defName == "PsychicAmplifier").Severity);
            ShopItem offer = Shop.GetPsylinkOptionsForPawn(ann).Single();
            // Once level 1 is bought, the only offer left is level 2 for 400 points.
            Assert.Equal((ShopItemType.PsylinkUpgrade, 2, 400), (offer.itemType, offer.psylinkLevel, offer.cost));

            Shop.GivePsylinkToPawn(ann, 6);
            // Once level 6 is granted directly, no further offer remains.
            Assert.Empty(Shop.GetPsylinkOptionsForPawn(ann));
        }

        [Fact]
        public void PurchaseItem_RefusesShortPointsAndIndexesOutsideTheStock()
        {
            TestGame.Tick(1);
            // A payment one point short is refused and leaves the item unbought. The indexes -1
            // and 5 lie outside the default five-item stock.
            Assert.False(Shop.PurchaseItem(0, Shop.shopItems[0].cost - 1));
            Assert.False(Shop.shopItems[0].purchased);
            Assert.False(Shop.PurchaseItem(-1, 1000));
            Assert.False(Shop.PurchaseItem(5, 1000));
        }
    }
}
