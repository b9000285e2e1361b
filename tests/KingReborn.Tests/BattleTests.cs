/*
 * Drives BattleScene through the GameTest helpers and the host, checking health, texts and colours
 * after each button press. Some tests load the scene alone and trace the combat numbers turn by
 * turn. Others set up a pending battle with Input, or reach one from the run scene through
 * FightFromRun, and then check what comes home: garrison counts, gold and the turn counter. Within
 * one test several Load calls can follow each other, and each starts a new battle from whatever
 * input BattleSceneContext holds at that moment.
 */
using KingReborn.Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace KingReborn.Tests
{
    /// <summary>
    /// Battles in BattleScene. Started directly, they fight BattleDebugStarter's five test knights
    /// (100 health, 25 damage, armour 2) against danger 3 (110 health, 25 damage, armour 1).
    /// </summary>
    public class BattleTests : GameTest
    {
        /// <summary>
        /// These are expression-bodied properties, so each read runs Find again. After a new Load
        /// they therefore reach the new scene's army, not the one from before.
        /// </summary>
        private static BattleEntity Player => Find<BattleEntity>("PlayerArmy");
        private static BattleEntity Enemy => Find<BattleEntity>("EnemyArmy");
        private static TMP_Text Result => Find<TMP_Text>("ResultSummaryText");

        /// <summary>
        /// Builds a pending battle with archers only, against the given danger.
        /// </summary>
        private static BattleInputData Input(int archers, int danger)
        {
            return new BattleInputData
            {
                LocationDisplayName = "Marsh",
                SuggestedDanger = danger,
                KingName = "Test King",
                ExpeditionUnits = new[] { new BattleUnitSnapshot { UnitData = GameData.Archer, Count = archers } },
                RewardPreview = new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = 40 } }
            };
        }

        /// <summary>From the run scene: sends the party, rolls a battle place and goes there.</summary>
        private static LocationData FightFromRun(params string[] sends)
        {
            // Starts in the run scene and sends units by their button texts. It then travels to
            // the location index that ExpeditionTests.Roll gives for a battle resolution, and
            // returns that location so callers can read its rewards.
            Load("Oleg_dev");
            Type(sends);
            int index = ExpeditionTests.Roll(LocationResolutionType.Battle);
            LocationData place = State.ExpeditionState.GetLocationState(index).LocationData;
            ExpeditionTests.GoTo(index);
            return place;
        }

        [Fact]
        public void StartedDirectlyItFightsTheTestKnightsButKeepsPendingInput()
        {
            // Started directly, the pending input afterwards names the debug encounter, and the
            // stats match the test knights and danger 3 from the summary.
            Load("BattleScene");
            Assert.Equal("debug_encounter", BattleSceneContext.PendingInput.EncounterId);
            Assert.Equal((100, 25, 2), (Player.MaxHealth, Player.Damage, Player.BaseArmor));
            Assert.Equal((110, 25, 1), (Enemy.MaxHealth, Enemy.Damage, Enemy.BaseArmor));
            Assert.Equal("110 / 110", TextOf("EnemyHealthText"));

            // A pending input set before the next load replaces the debug fight: two archers give
            // the player 20 maximum health, and danger 1 gives the enemy 70.
            BattleSceneContext.SetPendingInput(Input(2, 1));
            Load("BattleScene");
            Assert.Equal(("Marsh", "Test King's Army"), (TextOf("LocationText"), TextOf("PlayerNameText")));
            Assert.Equal((20, 70), (Player.MaxHealth, Enemy.MaxHealth));
        }

        [Fact]
        public void AttackHitsAndTheEnemyStrikesBackAfterTheDelay()
        {
            Load("BattleScene");
            // Pressing and then stepping single frames makes the delay visible. After 0.3 s the
            // enemy has lost 24 (110 to 86), which is 25 damage less armour 1. The slider shows
            // the same value, and the player is still untouched.
            Assert.True(Program.Press("AttackButton"));
            UnityHost.RunFrame(0.3f);
            Assert.Equal((86, 100), (Enemy.CurrentHealth, Player.CurrentHealth));
            Assert.Equal(86f, Find<UnityEngine.UI.Slider>("EnemyHealthSlider").value);

            // By 0.6 s the counter-strike has landed: the player lost 23, which is 25 damage less
            // the knights' armour 2.
            UnityHost.RunFrame(0.3f);
            Assert.Equal(77, Player.CurrentHealth);
            Assert.Equal("77 / 100", TextOf("PlayerHealthText"));
        }

        [Fact]
        public void DefenseAndRoarLastOneTurn()
        {
            Load("BattleScene");
            // Defend leaves the enemy untouched and cuts its strike to 3 (100 to 97).
            Type("DefenseButton");
            Assert.Equal((110, 97), (Enemy.CurrentHealth, Player.CurrentHealth));

            // Roar takes 49 from the enemy (110 to 61). The next strike is a full 23 again (97 to
            // 74), so the defence is already gone.
            Type("KingsRoarButton");
            Assert.Equal((61, 74), (Enemy.CurrentHealth, Player.CurrentHealth));

            // A plain attack afterwards does 24 again (61 to 37), so the roar's extra damage
            // lasted one turn. The player loses 23 (74 to 51).
            Type("AttackButton");
            Assert.Equal((37, 51), (Enemy.CurrentHealth, Player.CurrentHealth));
        }

        [Fact]
        public void RetreatEndsAtOnceAndContinueGoesBack()
        {
            Load("BattleScene");
            // An attack after the retreat changes nothing: both sides stay at full health.
            Type("RetreatButton", "AttackButton");

            Assert.Equal((110, 100), (Enemy.CurrentHealth, Player.CurrentHealth));
            Assert.Equal("Retreat from Тестовый Лес. No rewards gained.", Result.text);
            Assert.Equal(Color.yellow, Result.color);

            // Continue leaves the finished battle for RunScene.
            Type("ContinueButton");
            Assert.Equal("RunScene", Scene);
        }

        [Fact]
        public void BattleEndsInVictoryDefeatOrMutualDestruction()
        {
            Load("BattleScene");
            // Three roars take the enemy from 110 to 61, then 12, then 0 rather than below zero.
            // The player takes only two strikes of 23 (100 to 54), so the killing roar draws no
            // counter-strike.
            Type("KingsRoarButton", "KingsRoarButton", "KingsRoarButton");
            Assert.Equal((0, 54), (Enemy.CurrentHealth, Player.CurrentHealth));
            Assert.Equal((Color.green, "Victory at Тестовый Лес. Minor losses sustained."), (Result.color, Result.text));

            BattleSceneContext.SetPendingInput(Input(1, 1));
            Load("BattleScene");
            // With one archer, a single attack takes 7 (70 to 63), and the counter-strike leaves
            // the player at 0.
            Type("AttackButton");
            Assert.Equal((63, 0), (Enemy.CurrentHealth, Player.CurrentHealth));
            Assert.Equal((Color.red, "Defeat at Marsh. The expedition was lost."), (Result.color, Result.text));

            BattleSceneContext.SetPendingInput(Input(2, 1));
            Load("BattleScene");
            // Mutual destruction is forced here. After the attack and 0.1 s, before the
            // counter-strike lands, the enemy is set dead and the player to 10. The strike still
            // kills the player during RunSecond, and both sides dead gives the red result.
            Assert.True(Program.Press("AttackButton"));
            UnityHost.RunFrame(0.1f);
            Enemy.CurrentHealth = 0;
            Player.CurrentHealth = 10;
            Program.RunSecond();
            Assert.True(Player.IsDead && Enemy.IsDead);
            Assert.Equal(Color.red, Result.color);
        }

        [Fact]
        public void VictoryBringsTheSurvivorsAndTheRewardsHomeOnce()
        {
            // Gold is read after sending and before the fight, so the check below isolates the
            // location's first success reward.
            LocationData place = FightFromRun("Send 1 Swordsman", "Send 1 Archer", "Send 1 Archer");
            int gold = Amount(ResourceType.Gold);
            Type("KingsRoarButton", "KingsRoarButton", "ContinueButton");

            Assert.Equal("RunScene", Scene);
            Assert.Equal((2, 1, 0), (Garrison(GameData.Swordsman), Garrison(GameData.Archer), State.ExpeditionArmy.TotalUnitCount));
            Assert.Equal(gold + place.SuccessRewards[0].Amount, Amount(ResourceType.Gold));
            Assert.Equal(2, State.CurrentTurn);
            // Both flags are cleared, so no session or battle is left to resume.
            Assert.False(State.ExpeditionState.HasActiveSession || State.ExpeditionState.HasPendingBattle);

            // Reloading the run scene must not pay the reward or advance the turn a second time.
            Type("LoadSceneButton", "BackToRunScene");
            Assert.Equal((2, gold + place.SuccessRewards[0].Amount), (State.CurrentTurn, Amount(ResourceType.Gold)));
        }

        [Fact]
        public void RetreatBringsTheSurvivorsHomeWithoutRewards()
        {
            // The two archers sent come back after the retreat. The garrison shows two and gold
            // reads 200.
            FightFromRun("Send 1 Archer", "Send 1 Archer");
            Type("RetreatButton", "ContinueButton");

            Assert.Equal((2, 200, 2), (Garrison(GameData.Archer), Amount(ResourceType.Gold), State.CurrentTurn));
            Assert.False(State.ExpeditionState.HasActiveSession || State.ExpeditionState.HasPendingBattle);
        }

        [Fact]
        public void DefeatLosesTheParty()
        {
            FightFromRun("Send 1 Archer");
            // A single attack is enough to lose here. Afterwards one archer remains in the
            // garrison and the expedition army is empty.
            Type("AttackButton", "ContinueButton");

            Assert.Equal((1, 0, 2), (Garrison(GameData.Archer), State.ExpeditionArmy.TotalUnitCount, State.CurrentTurn));
            Assert.False(State.ExpeditionState.HasActiveSession || State.ExpeditionState.HasPendingBattle);
            Assert.StartsWith("Defeat at", State.ExpeditionState.LastExpeditionSummary);
        }

        [Fact]
        public void BootstrapWithoutABattleManagerRecordsADefeat()
        {
            Load("Oleg_dev");
            Type("Send 1 Archer");
            // A pending battle is set, but MainMenu has no BattleManager. The bootstrap is added
            // by hand and has a second to resolve the battle on its own.
            BattleSceneContext.SetPendingInput(Input(1, 1));
            Load("MainMenu");
            new GameObject("BattleSceneBootstrap").AddComponent<BattleSceneBootstrap>();
            RunSecond();

            Assert.Equal("RunScene", Scene);
            // The automatic resolution counts as a defeat: the sent archer is gone and the turn
            // still advances.
            Assert.Equal((0, 1, 2), (State.ExpeditionArmy.TotalUnitCount, Garrison(GameData.Archer), State.CurrentTurn));
            Assert.Equal("Auto resolved since BattleManager wasn't found in scene.", State.ExpeditionState.LastExpeditionSummary);
        }
    }
}
