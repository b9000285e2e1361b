/*
 * Checks the rules beneath the jobs: danger bands and caps, kingdom power, battle damage and
 * survivors, resource wallets, armies, heirs and the battle hand-over. Most tests work on objects
 * built directly; two load Oleg_dev to use the run's manager.
 */
using System.Linq;
using KingReborn.Example;
using UnityEngine;
using Xunit;

namespace KingReborn.Tests
{
    /// <summary>The rules under the jobs: power and danger, damage and survivors, wallets and armies.</summary>
    public class RulesTests : GameTest
    {
        /// <summary>
        /// Band edges: 50 is still 1 and 51 is 2; 150 is 3 and 151 is 4; 950 is 9 and 951 is 10.
        /// </summary>
        [Theory]
        [InlineData(50, 1)]
        [InlineData(51, 2)]
        [InlineData(150, 3)]
        [InlineData(151, 4)]
        [InlineData(750, 6)]
        [InlineData(751, 7)]
        [InlineData(950, 9)]
        [InlineData(951, 10)]
        public void DangerLevelBands(int score, int level)
        {
            Assert.Equal(level, PlayerPowerCalculator.ScoreToDangerLevel(score));
        }

        [Fact]
        public void DangerScoreAndPlayerPowerAreCapped()
        {
            // The score stays within 1000 however large the inputs, even with a 1.25 multiplier.
            Assert.Equal(40, PlayerPowerCalculator.CalculateDangerScore(500, 10, 1f));
            Assert.Equal(1000, PlayerPowerCalculator.CalculateDangerScore(1000, 200, 1.25f));

            ResourceWallet wallet = new ResourceWallet();
            wallet.CopyFrom(new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 5000 }, new ResourceAmount { Type = ResourceType.Wood, Amount = 500 } });
            // 5000 gold and 500 wood give a resource power of 66.
            Assert.Equal(66, PlayerPowerCalculator.CalculateResourcePower(wallet));

            Load("Oleg_dev");
            Game.AddResources(new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 5000 } });
            Game.ArmyManager.TryHireUnit(GameData.Militia, 20);
            // Player power is capped at 1000, while kingdom power is not and reaches 1550 + 222.
            Assert.Equal(1000, PlayerPowerCalculator.CalculatePlayerPower(State));
            Assert.Equal(1550 + 222, Game.VictoryDefeatManager.GetCurrentKingdomPower());
        }

        [Fact]
        public void DamageBeatsArmourByAtLeastOneAndSurvivorsFollowHealth()
        {
            BattleEntity army = new GameObject("Army").AddComponent<BattleEntity>();
            army.Initialize("Army", new[]
            {
                new BattleUnitSnapshot { UnitData = GameData.Archer, Count = 5 },
                new BattleUnitSnapshot { UnitData = GameData.Shieldman, Count = 1 }
            });
            // Five Archers and one Shieldman add up to 74 health and 39 damage with no armour.
            Assert.Equal((74, 39, 0), (army.MaxHealth, army.Damage, army.BaseArmor));

            army.BaseArmor = 10;
            // Armour 10 against 3 damage still takes 1 health: 74 to 73.
            army.TakeDamage(3);
            Assert.Equal(73, army.CurrentHealth);
            Assert.Equal(new[] { 5, 1 }, army.GetSurvivingUnits().Select(s => s.Count));

            army.TakeDamage(40);
            // 40 damage less 10 armour takes 30: 73 to 43, which leaves 3 Archers and the
            // Shieldman.
            Assert.Equal(43, army.CurrentHealth);
            Assert.Equal(new[] { 3, 1 }, army.GetSurvivingUnits().Select(s => s.Count));

            army.TakeDamage(100);
            Assert.Empty(army.GetSurvivingUnits());

            army.InitializeAsEnemy("Enemy", 4);
            // The same entity, set up as an enemy at danger 4, gets 130 health, 30 damage and 2
            // armour.
            Assert.Equal((130, 30, 2), (army.MaxHealth, army.Damage, army.BaseArmor));
        }

        [Fact]
        public void WalletSpendsAllOrNothing()
        {
            ResourceWallet wallet = new ResourceWallet();
            wallet.CopyFrom(new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 50 }, new ResourceAmount { Type = ResourceType.Wood, Amount = 5 } });

            // If any resource is short, the spend fails and nothing is taken.
            Assert.False(wallet.Spend(new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 30 }, new ResourceAmount { Type = ResourceType.Wood, Amount = 10 } }));
            Assert.Equal((50, 5), (wallet.Get(ResourceType.Gold), wallet.Get(ResourceType.Wood)));

            // A negative cost is ignored: gold drops by 30 and wood stays at 5.
            Assert.True(wallet.Spend(new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 30 }, new ResourceAmount { Type = ResourceType.Wood, Amount = -10 } }));
            Assert.Equal((20, 5), (wallet.Get(ResourceType.Gold), wallet.Get(ResourceType.Wood)));

            // A negative add leaves gold unchanged.
            wallet.Add(ResourceType.Gold, -100);
            Assert.Equal(20, wallet.Get(ResourceType.Gold));
        }

        [Fact]
        public void ArmyRemovesOnlyWhatItHasAndDropsEmptyStacks()
        {
            RuntimeArmyGroup army = new RuntimeArmyGroup();
            // Two entries for the same unit merge into one stack of 3.
            army.CopyFrom(new[] { new UnitCountEntry { UnitData = GameData.Archer, Count = 2 }, new UnitCountEntry { UnitData = GameData.Archer, Count = 1 } });
            Assert.Single(army.Stacks);

            // Removing more than is held fails and removes nothing.
            Assert.False(army.Remove(GameData.Archer, 4));
            Assert.Equal(3, army.GetCount(GameData.Archer));

            Assert.True(army.Remove(GameData.Archer, 3));
            Assert.Empty(army.Stacks);
        }

        [Fact]
        public void HeirsGetDistinctTraitsFromTheInheritancePool()
        {
            Load("Oleg_dev");
            // Twelve deaths in a row check that each heir gets one or two different traits from
            // the pool and a name other than the king's.
            for (int death = 0; death < 12; death++)
            {
                Game.InheritanceManager.DebugTriggerInheritance();
                RuntimeKing heir = State.HeirKing;
                Assert.InRange(heir.Traits.Count, 1, 2);
                Assert.Equal(heir.Traits.Count, heir.Traits.Distinct().Count());
                Assert.All(heir.Traits, trait => Assert.Contains(trait, GameData.RunConfig.InheritanceTraitPool));
                Assert.NotEqual(State.CurrentKing.DisplayName, heir.DisplayName);
            }
        }

        [Fact]
        public void BattleContextHandsOverInputOrResultOnce()
        {
            BattleSceneContext.SetPendingInput(new BattleInputData());
            BattleSceneContext.SetPendingResult(new BattleResultData { Outcome = BattleOutcome.Retreat });
            // Setting a result clears the pending input.
            Assert.False(BattleSceneContext.HasPendingInput);

            Assert.Equal(BattleOutcome.Retreat, BattleSceneContext.ConsumePendingResult().Outcome);
            // A result can be taken only once; the second take returns null.
            Assert.Null(BattleSceneContext.ConsumePendingResult());
        }
    }
}
