/*
 * Adds inspector context-menu commands for driving a run by hand. Each command first locates a
 * GameManager, caching it in the serialized field, and then forwards to the turn manager or the
 * kingdom manager. After an end turn, a build or an upgrade, it logs a full text dump of the run
 * state. The build commands pair fixed slots 0, 1 and 2 with the assigned farm, lumber mill and
 * quarry assets, and the upgrade commands target the same three slots. A failed action is only
 * logged; nothing is retried or rolled back.
 */
using System.Text;
using UnityEngine;

namespace KingReborn
{
    public class DebugKingdomTester : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GameManager _gameManager;

        [Header("Test Buildings")]
        [SerializeField] private BuildingData _farmData;
        [SerializeField] private BuildingData _lumberMillData;
        [SerializeField] private BuildingData _quarryData;

        /// <summary>
        /// Unity calls Reset when the component is first added or reset in the editor, so the
        /// reference is pre-filled without a runtime lookup.
        /// </summary>
        private void Reset()
        {
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }
        }

        [ContextMenu("Debug/Print Run State")]
        public void PrintRunState()
        {
            if (!EnsureGameManager())
                return;

            GameRunState state = _gameManager.CurrentRunState;
            // A missing state ends the dump after one warning, so none of the loops below touch a
            // null state.
            if (state == null)
            {
                Debug.LogWarning("[DebugKingdomTester] Run state is null.");
                return;
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("===== RUN STATE =====");
            builder.AppendLine($"Turn: {state.CurrentTurn}/{state.MaxTurns}");
            builder.AppendLine($"Remaining Turns: {state.RemainingTurns}");
            builder.AppendLine("Current King: " + state.CurrentKing.DisplayName);

            builder.AppendLine("--- Resources ---");
            for (int i = 0; i < state.Resources.All.Count; i++)
            {
                ResourceStack stack = state.Resources.All[i];
                builder.AppendLine($"{stack.Type}: {stack.Amount}");
            }

            builder.AppendLine("--- Building Slots ---");
            for (int i = 0; i < state.BuildingSlots.Count; i++)
            {
                RuntimeBuildingSlotState slot = state.BuildingSlots[i];
                // Empty slots have no building asset and print as "Empty"; their level is still
                // printed as stored.
                string currentName = slot.CurrentBuildingData != null ? slot.CurrentBuildingData.DisplayName : "Empty";
                builder.AppendLine($"[{i}] {slot.SlotId} | Allowed: {slot.AllowedBuildingType} | Current: {currentName} | Level: {slot.CurrentLevel}");
            }

            Debug.Log(builder.ToString());
        }

        [ContextMenu("Debug/Start New Run")]
        public void StartNewRun()
        {
            if (!EnsureGameManager())
                return;

            _gameManager.StartNewRun();
        }

        [ContextMenu("Debug/End Turn")]
        public void EndTurn()
        {
            if (!EnsureGameManager())
                return;

            // The turn goes through TurnManager, so income, turn advance and endgame handling run
            // exactly as in play, and the dump then shows the post-turn state.
            _gameManager.TurnManager.EndTurn();
            PrintRunState();
        }

        [ContextMenu("Debug/Build Farm In Slot 0")]
        public void BuildFarmInSlot0()
        {
            // The slot index is fixed per menu entry; TryBuild rejects the call if the matching
            // asset field is unassigned.
            TryBuild(0, _farmData);
        }

        [ContextMenu("Debug/Build Lumber Mill In Slot 1")]
        public void BuildLumberMillInSlot1()
        {
            TryBuild(1, _lumberMillData);
        }

        [ContextMenu("Debug/Build Quarry In Slot 2")]
        public void BuildQuarryInSlot2()
        {
            TryBuild(2, _quarryData);
        }

        [ContextMenu("Debug/Upgrade Slot 0")]
        public void UpgradeSlot0()
        {
            TryUpgrade(0);
        }

        [ContextMenu("Debug/Upgrade Slot 1")]
        public void UpgradeSlot1()
        {
            TryUpgrade(1);
        }

        [ContextMenu("Debug/Upgrade Slot 2")]
        public void UpgradeSlot2()
        {
            TryUpgrade(2);
        }

        private void TryBuild(int slotIndex, BuildingData buildingData)
        {
            if (!EnsureGameManager())
                return;

            if (buildingData == null)
            {
                Debug.LogWarning("[DebugKingdomTester] BuildingData is not assigned.");
                return;
            }

            // KingdomManager decides whether the build happens; this method only reports the
            // returned flag and never changes state itself.
            bool success = _gameManager.KingdomManager.TryBuildBuilding(slotIndex, buildingData);
            Debug.Log(success
                ? $"[DebugKingdomTester] Built {buildingData.DisplayName} in slot {slotIndex}."
                : $"[DebugKingdomTester] Failed to build {buildingData.DisplayName} in slot {slotIndex}.");

            PrintRunState();
        }

        private void TryUpgrade(int slotIndex)
        {
            if (!EnsureGameManager())
                return;

            // Success or failure comes entirely from KingdomManager; the state dump follows either
            // way so the effect, or lack of one, is visible.
            bool success = _gameManager.KingdomManager.TryUpgradeBuilding(slotIndex);
            Debug.Log(success
                ? $"[DebugKingdomTester] Upgraded slot {slotIndex}."
                : $"[DebugKingdomTester] Failed to upgrade slot {slotIndex}.");

            PrintRunState();
        }

        /// <summary>
        /// Every command starts here. The lookup runs only while the field is null, and once a
        /// manager is found it is kept. A false result means an error was logged and the caller
        /// must stop.
        /// </summary>
        private bool EnsureGameManager()
        {
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }

            if (_gameManager == null)
            {
                Debug.LogError("[DebugKingdomTester] GameManager not found in scene.");
                return false;
            }

            return true;
        }
    }
}
