/*
 * Checks expedition sessions from the debug overlay, the session panel in ExpeditionScene and the
 * card screen in the run scene. The helpers regenerate random sessions until a wanted location
 * kind appears, then pick it through the overlay button whose label is built from index, name and
 * resolution type. Assertions read the run state, the battle hand-over context and the on-screen
 * text.
 */
using System.Linq;
using KingReborn.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace KingReborn.Tests
{
    /// <summary>Expedition sessions from the overlay, the session panel and the card screen.</summary>
    public class ExpeditionTests : GameTest
    {
        /// <summary>
        /// Re-read on every access, so it always reflects the latest generated session.
        /// </summary>
        private static LocationData[] Session => State.ExpeditionState.CurrentSessionLocations.Select(l => l.LocationData).ToArray();

        /// <summary>Generates sessions from the overlay until one holds a location resolved this way.</summary>
        internal static int Roll(LocationResolutionType type)
        {
            // Generation is random, so this retries up to 30 sessions and throws instead of
            // looping forever when the wanted kind never comes up.
            for (int tries = 0; tries < 30; tries++)
            {
                Type("Generate New Expedition Map");
                int index = System.Array.FindIndex(Session, l => l.ResolutionType == type);
                if (index >= 0)
                    return index;
            }

            throw new Xunit.Sdk.XunitException("no session held a " + type);
        }

        internal static void GoTo(int index)
        {
            LocationData place = State.ExpeditionState.GetLocationState(index).LocationData;
            // The label must match the overlay's button text exactly, for example "Go To [1] name
            // (Battle)", or Type fails with nothing answering.
            Type($"Go To [{index}] {place.DisplayName} ({place.ResolutionType})");
        }

        [Fact]
        public void SessionNeedsAPartyAndNoPendingBattle()
        {
            Load("Oleg_dev");
            // With no one in the expedition party, generation makes no session.
            Type("Generate New Expedition Map");
            Assert.False(State.ExpeditionState.HasActiveSession);

            Type("Send 1 Archer", "Generate New Expedition Map");
            // A session holds three different locations, all drawn from the run config's pool.
            Assert.Equal(3, Session.Length);
            Assert.Equal(3, Session.Distinct().Count());
            Assert.All(Session, place => Assert.Contains(place, GameData.RunConfig.ExpeditionLocationPool));

            // A pending battle blocks generation: the session number stays at 1 and the failure is
            // logged.
            State.ExpeditionState.SetPendingBattle(0);
            Type("Generate New Expedition Map");
            Assert.Equal(1, State.ExpeditionState.SessionNumber);
            Assert.True(Logged("[DevDebugOverlay] Failed to generate expedition session."));
        }

        [Theory]
        [InlineData(LocationResolutionType.InstantReward)]
        [InlineData(LocationResolutionType.Event)]
        public void RewardPlacesPayAndBringThePartyHome(LocationResolutionType type)
        {
            Load("Oleg_dev");
            Type("Send 1 Archer", "Send 1 Swordsman");
            int index = Roll(type);
            LocationData place = Session[index];
            int gold = Amount(ResourceType.Gold);
            GoTo(index);

            Assert.Equal(gold + place.SuccessRewards.Single(r => r.Type == ResourceType.Gold).Amount, Amount(ResourceType.Gold));
            // The party goes home, so each sent unit is back in the garrison (2 of each), and the
            // turn is still 1.
            Assert.Equal((0, 2, 2), (State.ExpeditionArmy.TotalUnitCount, Garrison(GameData.Archer), Garrison(GameData.Swordsman)));
            Assert.False(State.ExpeditionState.HasActiveSession);
            Assert.Equal(1, State.CurrentTurn);
            Assert.Contains(place.DisplayName, State.ExpeditionState.LastExpeditionSummary);
        }

        [Fact]
        public void BattlePlaceSetsThePendingBattleAndLoadsTheBattle()
        {
            Load("Oleg_dev");
            Type("Send 1 Archer", "Send 1 Archer");
            int index = Roll(LocationResolutionType.Battle);
            LocationData place = Session[index];
            GoTo(index);

            Assert.Equal("BattleScene", Scene);
            Assert.Equal(index, State.ExpeditionState.PendingBattleLocationIndex);
            BattleInputData input = BattleSceneContext.PendingInput;
            // The hand-over names the place and the current king and suggests danger 1.
            Assert.Equal((place.DisplayName, "King Edgar", 1), (input.LocationDisplayName, input.KingName, input.SuggestedDanger));
            // Two Archers sent one at a time arrive as one stack of 2.
            Assert.Equal((GameData.Archer, 2), (input.ExpeditionUnits.Single().UnitData, input.ExpeditionUnits.Single().Count));
            Assert.Equal(place.SuccessRewards, input.RewardPreview);
            Assert.Equal($"Enemies at {place.DisplayName}", TextOf("EnemyNameText"));
        }

        [Fact]
        public void CardsShowPlaceDangerAndRewardsAndRerollOnlyOnANewTurn()
        {
            Load("Oleg_dev");
            for (int i = 0; i < 4; i++)
            {
                // Cards are filled as soon as the scene loads; each shows one of four place names,
                // danger 1 and two rewards of 10.
                Assert.Contains(TextOf("LocationText" + i), new[] { "Лес", "Лагерь Бандитов", "Лагерь Орков", "Шахты" });
                Assert.Equal("Опасность: 1", TextOf("DangerText" + i));
                Assert.Matches(@"^Награда: \w+: 10, \w+: 10$", TextOf("RewardText" + i));
            }

            ExpeditionGenerator cards = Find<ExpeditionGenerator>("ExpeditionGenerator");
            ExpeditionCard first = cards.Card0;
            Button go = Find<Button>("GoToBattleButton");
            // The battle button stays disabled until a card is chosen.
            Assert.False(go.interactable);

            Type("CardButton2");
            Assert.True(go.interactable);
            // Only the chosen card's highlight takes the selected colour.
            Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(i => Find<Image>("CardHighlight" + i).color.Equals(cards.SelectedColor)));

            // A state change that is not a new turn keeps the same card objects and the selection.
            Type("+100 Gold");
            Assert.Same(first, cards.Card0);
            Assert.True(go.interactable);

            // A new turn rolls new cards and clears the selection, so the button is disabled
            // again.
            Type("End Turn");
            Assert.NotSame(first, cards.Card0);
            Assert.False(go.interactable);
        }

        [Fact]
        public void CardBattleTakesTheExpeditionParty()
        {
            Load("Oleg_dev");
            Type("Send 1 Archer", "CardButton1");
            ExpeditionCard card = Find<ExpeditionGenerator>("ExpeditionGenerator").Card1;
            Type("GoToBattleButton");

            Assert.Equal("BattleScene", Scene);
            BattleInputData input = BattleSceneContext.PendingInput;
            Assert.Equal((card.LocationDisplayName, card.DangerLevel, "King Edgar"), (input.LocationDisplayName, input.SuggestedDanger, input.KingName));
            // Assert.Same checks that the card's reward array itself is handed over, not a copy.
            Assert.Same(card.Rewards, input.RewardPreview);
            Assert.Equal((GameData.Archer, 1), (input.ExpeditionUnits.Single().UnitData, input.ExpeditionUnits.Single().Count));
            // The pending battle index is the chosen card's index.
            Assert.Equal(1, State.ExpeditionState.PendingBattleLocationIndex);
        }

        [Fact]
        public void PanelShowsTheRolledDungeonsAndBeginsTheChosenOne()
        {
            Load("Oleg_dev");
            // Switching scenes with a party already sent produces an active session for the panel.
            Type("Send 1 Archer", "SceneSwitcher");
            Assert.True(State.ExpeditionState.HasActiveSession);
            Assert.Equal(("200", "100"), (TextOf("Text_Gold"), TextOf("Text_Food")));

            foreach (LocationData place in GameData.RunConfig.ExpeditionLocationPool)
            {
                // Panel objects are named after the place with spaces turned into underscores.
                string suffix = place.DisplayName.Replace(' ', '_');
                bool rolled = Session.Contains(place);
                // Only places rolled into the current session can be chosen.
                Assert.Equal(rolled, Find<Button>("Button_" + suffix).interactable);
                Assert.Equal(place.DisplayName, TextOf("Text_" + suffix));
                Assert.StartsWith("Danger: ", TextOf("Text_Danger_" + suffix));
                Assert.StartsWith("Reward: ", TextOf("Text_Reward_" + suffix));
                Assert.Contains(" x", TextOf("Text_Enemies_" + suffix));
            }

            Button begin = Find<Button>("Button_Begin_Expedition");
            Assert.Equal((false, "Choose a Dungeon"), (begin.interactable, TextOf("Text_Begin_Expedition")));
            // Invoking onClick directly skips the disabled state; with nothing chosen the session
            // must survive.
            begin.onClick.Invoke();
            Assert.True(State.ExpeditionState.HasActiveSession);

            Type("Button_" + Session[0].DisplayName.Replace(' ', '_'));
            Assert.Equal("Begin Expedition", TextOf("Text_Begin_Expedition"));
            // A freshly generated session drops the earlier choice, so the begin button resets.
            State.ExpeditionState.ClearCurrentSession();
            Game.ExpeditionManager.GenerateNewExpeditionSession();
            Assert.Equal((false, "Choose a Dungeon"), (begin.interactable, TextOf("Text_Begin_Expedition")));

            // A non-battle place resolves at once instead of loading the battle scene.
            LocationData chosen = Session.First(l => l.ResolutionType != LocationResolutionType.Battle);
            int gold = Amount(ResourceType.Gold);
            Type("Button_" + chosen.DisplayName.Replace(' ', '_'));
            Assert.Equal("Begin Expedition", TextOf("Text_Begin_Expedition"));

            Type("Button_Begin_Expedition");
            Assert.Equal(gold + chosen.SuccessRewards[0].Amount, Amount(ResourceType.Gold));
            Assert.Equal((gold + chosen.SuccessRewards[0].Amount).ToString(), TextOf("Text_Gold"));
            Assert.False(State.ExpeditionState.HasActiveSession);
            // The sent Archer comes home, restoring the garrison's 2.
            Assert.Equal(2, Garrison(GameData.Archer));
        }

        [Fact]
        public void PanelShownAgainFollowsANewManager()
        {
            Load("Oleg_dev");
            Type("Send 1 Archer", "SceneSwitcher");
            // Toggling the panel off and on re-runs its enable handling, which is where it must
            // pick up the new manager.
            ReplaceGameManager();
            GameObject panel = GameObject.Find("ExpeditionSessionPanel");
            panel.SetActive(false);
            panel.SetActive(true);

            State.Resources.Add(ResourceType.Gold, 50);
            Game.NotifyRunStateChanged();
            // The gold label follows the new manager's notification: 200 plus 50.
            Assert.Equal("250", TextOf("Text_Gold"));
        }

        [Fact]
        public void RecallClearsTheSessionAndGoesToCamp()
        {
            Load("Oleg_dev");
            // Recall leaves the expedition scene for the camp and records a fixed summary.
            Type("Send 1 Archer", "SceneSwitcher", "Button_Recall_Party");

            Assert.Equal("Camp_dev", Scene);
            Assert.False(State.ExpeditionState.HasActiveSession);
            Assert.Equal("Party recalled to camp.", State.ExpeditionState.LastExpeditionSummary);
        }
    }
}
