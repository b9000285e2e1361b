/*
 * Checks the run scene's jobs through the debug overlay, the tester's menu items and direct
 * manager calls. Each test loads Oleg_dev, types button labels and compares run state, logged
 * lines and the overlay's text against the opening numbers: 200 gold, 100 wood, 50 stone, 0 iron,
 * 100 food and 8 garrison units.
 */
using System.Linq;
using KingReborn.Example;
using UnityEngine;
using Xunit;

namespace KingReborn.Tests
{
    /// <summary>The run scene's jobs, typed into the debug overlay and the tester's menu.</summary>
    public class KingdomTests : GameTest
    {
        [Fact]
        public void RunStartsWithTheSceneAndAgainOnStartNewRun()
        {
            Load("Oleg_dev");
            // The old state object is kept so the new run can be shown to be a different instance.
            GameRunState first = State;
            Type("+100 Gold", "End Turn", "Start New Run");

            Assert.NotSame(first, State);
            Assert.Equal((1, 10), (State.CurrentTurn, State.MaxTurns));
            // Changes made before Start New Run are gone; these are the opening amounts.
            Assert.Equal(new[] { 200, 100, 50, 0, 100 }, new[] { ResourceType.Gold, ResourceType.Wood, ResourceType.Stone, ResourceType.Iron, ResourceType.Food }.Select(Amount));
            Assert.Equal(new[] { BuildingType.Farm, BuildingType.LumberMill, BuildingType.Quarry }, State.BuildingSlots.Select(s => s.AllowedBuildingType));
            Assert.True(State.BuildingSlots.All(s => s.IsEmpty));
            Assert.Equal("King Edgar", State.CurrentKing.DisplayName);
            Assert.Equal(new[] { GameData.Brave, GameData.Greedy }, State.CurrentKing.Traits);
            Assert.Contains(State.HeirKing.DisplayName, GameData.RunConfig.PossibleHeirNames);
            Assert.NotEmpty(State.HeirKing.Traits);
            Assert.Equal(8, State.GarrisonArmy.TotalUnitCount);
            Assert.Equal(0, State.ExpeditionArmy.TotalUnitCount);
            Assert.Contains("| Turn: 1/10", UnityHost.Screen());
        }

        [Fact]
        public void EndTurnPaysIncomeAndTheRunResolvesOnceAfterTheLastTurn()
        {
            Load("Oleg_dev");
            int ended = 0;
            // Counts OnRunEnded raises to prove the run resolves exactly once.
            Game.OnRunEnded += result => ended++;
            Type("Build Farm Slot 0", "End Turn");
            // One farm adds 20 food at the end of the turn: 100 to 120.
            Assert.Equal((2, 120), (State.CurrentTurn, Amount(ResourceType.Food)));

            for (int turn = 2; turn <= 10; turn++)
                Type("End Turn");

            // Ending turn 10 moves to 11 and resolves the run; 570 power is below the 700 target,
            // so it is a defeat.
            Assert.Equal(11, State.CurrentTurn);
            Assert.Equal(RunEndState.Defeat, State.RunEndState);
            Assert.Equal(1, ended);

            // Once the run is finished, ending a turn is refused, the turn stays at 11 and the
            // event does not fire again.
            Type("End Turn");
            Assert.Equal(11, State.CurrentTurn);
            Assert.Equal(1, ended);
            Assert.True(Logged("Cannot end turn: run is already finished."));
            Assert.Contains("| Run Result: Defeat", UnityHost.Screen());
        }

        [Fact]
        public void ResolveNowShowsPowerAndDecidesByTheTarget()
        {
            Load("Oleg_dev");
            // The opening kingdom power is 570 against a target of 700.
            Assert.Contains("Current Power: 570 / Required: 700", UnityHost.Screen());

            Type("Hire Swordsman x2", "Resolve End Of Run Now");
            // After two Swordsmen the power is 716, enough for victory, and resolving moves the
            // turn to 11.
            Assert.Equal(RunEndState.Victory, State.RunEndState);
            Assert.Equal(11, State.CurrentTurn);
            Assert.Contains("Final kingdom power: 716. Required: 700.", State.RunEndSummary);

            // A finished run cannot be resolved a second time.
            Type("Resolve End Of Run Now");
            Assert.True(Logged("[DevDebugOverlay] Failed to resolve endgame."));

            Type("Start New Run", "Resolve End Of Run Now");
            // A fresh run at 570 power resolves as a defeat.
            Assert.Equal(RunEndState.Defeat, State.RunEndState);
        }

        [Fact]
        public void BuildAndUpgradePayTheCostWithinTheRules()
        {
            Load("Oleg_dev");
            // Slot 1 allows only a lumber mill, so a farm there is refused.
            Assert.False(Game.KingdomManager.TryBuildBuilding(1, GameData.Farm));

            Type("Build Farm Slot 0", "Build Lumber Slot 1", "Build Quarry Slot 2");
            Assert.Equal(new[] { "Farm", "Lumber Mill", "Quarry" }, State.BuildingSlots.Select(s => s.CurrentBuildingData.DisplayName));
            // The three buildings cost 80 gold and 80 wood in all: 200 to 120 and 100 to 20.
            Assert.Equal((120, 20), (Amount(ResourceType.Gold), Amount(ResourceType.Wood)));

            Type("Upgrade Slot 0");
            // New buildings start at level 1, and this upgrade fails on the resources left.
            Assert.Equal(1, State.GetSlot(0).CurrentLevel);

            Type("+All x100", "Upgrade Slot 0");
            // After +All the upgrade to 2 takes 80 wood (120 to 40) and 40 stone (150 to 110).
            Assert.Equal((2, 40, 110), (State.GetSlot(0).CurrentLevel, Amount(ResourceType.Wood), Amount(ResourceType.Stone)));

            // The upgrade to 3 fails with only wood and stone topped up, which is logged, and
            // succeeds after +All.
            Type("+100 Wood", "+100 Stone", "Upgrade Slot 0", "+All x100", "Upgrade Slot 0");
            Assert.Equal(3, State.GetSlot(0).CurrentLevel);
            Assert.True(Logged("[DevDebugOverlay] Failed to upgrade slot 0."));
        }

        [Fact]
        public void ResourceButtonsAddAHundred()
        {
            Load("Oleg_dev");
            Type("+100 Gold", "+100 Wood", "+100 Stone", "+100 Iron", "+100 Food", "+All x100");

            // Each resource gets 200 in total, its own +100 plus +All.
            Assert.Equal(new[] { 400, 300, 250, 200, 300 }, new[] { ResourceType.Gold, ResourceType.Wood, ResourceType.Stone, ResourceType.Iron, ResourceType.Food }.Select(Amount));
        }

        [Fact]
        public void HiringCostsTheUnitCostTimesTheCount()
        {
            Load("Oleg_dev");
            Type("Hire Archer x2");
            // Two Archers cost 60 gold and 20 wood: 30 gold and 10 wood each.
            Assert.Equal((4, 140, 80), (Garrison(GameData.Archer), Amount(ResourceType.Gold), Amount(ResourceType.Wood)));

            Type("Hire Swordsman x2", "Hire Swordsman x2");
            // Two Swordsmen cost 80 gold, leaving 60; a second pair needs 80 and fails.
            Assert.Equal((4, 60), (Garrison(GameData.Swordsman), Amount(ResourceType.Gold)));
            Assert.True(Logged("[DevDebugOverlay] Failed to hire 2 x Swordsman."));
        }

        [Fact]
        public void SendingStopsAtTheUnitCap()
        {
            Load("Oleg_dev");
            Type("Hire Archer x2", "Hire Archer x2", "Hire Archer x2");
            for (int i = 0; i < 7; i++)
                Type("Send 1 Archer");

            // With 8 Archers in the garrison, seven sends stop at a party of 6.
            Assert.Equal((6, 2), (Party(GameData.Archer), Garrison(GameData.Archer)));
        }

        [Fact]
        public void SendingStopsAtTheWeightCap()
        {
            Load("Oleg_dev");
            Type("Send 1 Shieldman", "Send 1 Shieldman", "Send 1 Swordsman", "Send 1 Swordsman", "Send 1 Archer");

            // Two Shieldmen and two Swordsmen already weigh 10, so the Archer is turned away.
            Assert.Equal((4, 10), (State.ExpeditionArmy.TotalUnitCount, State.ExpeditionArmy.TotalWeight));
            Assert.Equal(0, Party(GameData.Archer));
        }

        [Fact]
        public void SendingKeepsTheGuardAndUnitsComeBack()
        {
            Load("Oleg_dev");
            // Dismissing 2 Militia and 2 Shieldmen leaves 2 Archers and 2 Swordsmen at home.
            Game.ArmyManager.TryDismissFromGarrison(GameData.Militia, 2);
            Game.ArmyManager.TryDismissFromGarrison(GameData.Shieldman, 2);
            Type("Send 1 Archer", "Send 1 Archer", "Send 1 Swordsman");
            // After both Archers leave, the Swordsman is refused, so the garrison keeps 2 units.
            Assert.Equal((2, 0), (State.GarrisonArmy.TotalUnitCount, Party(GameData.Swordsman)));

            Type("Return 1 Archer");
            Assert.Equal((1, 1), (Party(GameData.Archer), Garrison(GameData.Archer)));

            Type("Return All Expedition");
            Assert.Equal((0, 4), (State.ExpeditionArmy.TotalUnitCount, State.GarrisonArmy.TotalUnitCount));
        }

        [Fact]
        public void KingDeathCrownsTheHeirAndCostsTurnsUntilTheRunEnds()
        {
            Load("Oleg_dev");
            string heir = State.HeirKing.DisplayName;
            // A king's death crowns the heir, rolls a new one and costs a turn, moving from 1 to
            // 2.
            Type("Simulate King Death");

            Assert.Equal(heir, State.CurrentKing.DisplayName);
            Assert.True(State.HasHeir);
            Assert.NotEqual(heir, State.HeirKing.DisplayName);
            Assert.Equal(2, State.CurrentTurn);
            Assert.Contains("King Edgar is dead.", State.ExpeditionState.LastExpeditionSummary);

            for (int turn = 2; turn < 10; turn++)
                Type("End Turn");
            // A death at turn 10 pushes the turn to 11, which ends the run in defeat.
            Type("Simulate King Death");

            Assert.Equal(11, State.CurrentTurn);
            Assert.Equal(RunEndState.Defeat, State.RunEndState);
        }

        [Fact]
        public void StateIsPrintedAndShownAndF3TogglesTheOverlay()
        {
            Load("Oleg_dev");
            Type("Print State");
            Assert.True(Logged("===== RUN STATE =====\nTurn: 1/10"));

            Type("End Turn");
            Assert.Contains("| Turn: 2/10", UnityHost.Screen());

            // F3 hides the overlay and a second press shows it again.
            Type("F3");
            Assert.DoesNotContain("Run Controls", UnityHost.Screen());
            Type("F3");
            Assert.Contains("Run Controls", UnityHost.Screen());

            // A manager that appears after the overlay is shown and followed.
            ReplaceGameManager();
            Assert.Contains("| Turn: 1/10", UnityHost.Screen());
            // Ending a turn through the manager, not the overlay, must still show on the overlay.
            Game.TurnManager.EndTurn();
            RunSecond();
            Assert.Contains("| Turn: 2/10", UnityHost.Screen());
        }

        [Fact]
        public void TesterMenuItemsActOnTheRun()
        {
            Load("Oleg_dev");
            Type("Debug/Build Farm In Slot 0", "Debug/Build Lumber Mill In Slot 1", "Debug/Upgrade Slot 1", "Debug/Upgrade Slot 2", "Debug/Print Run State");

            // Slot 0 holds a level 1 farm, slot 1 a level 2 lumber mill, and empty slot 2 cannot
            // be upgraded.
            Assert.Equal(new[] { 1, 2, 0 }, State.BuildingSlots.Select(s => s.CurrentLevel));
            Assert.True(Logged("[DebugKingdomTester] Failed to upgrade slot 2."));
            // The printed state shows 100 gold once both buildings and the upgrade are paid.
            Assert.True(Logged("Current King: King Edgar\n--- Resources ---\nGold: 100"));
        }
    }
}
