/*
 * Holds the mutable state of one run: turn counter, resources, building slots, the ruling king and
 * heir, garrison and expedition armies with their size limits, expedition session state and the
 * run-end result. Initialize rebuilds every part from a GameRunConfig and must be called before
 * the state is used. After that, the setters replace kings by clone and record the end result.
 * Turns only move forward, through AdvanceTurn and AdvanceTurns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class RuntimeBuildingSlotState
    {
        public string SlotId;
        public BuildingType AllowedBuildingType;
        public BuildingData CurrentBuildingData;

        [Min(0)]
        public int CurrentLevel;

        /// <summary>
        /// A slot counts as empty when it has no building or its level is zero, so a building at
        /// level 0 still leaves the slot free.
        /// </summary>
        public bool IsEmpty => CurrentBuildingData == null || CurrentLevel <= 0;
    }

    [Serializable]
    public class GameRunState
    {
        [SerializeField] private int _currentTurn;
        [SerializeField] private int _maxTurns;

        [SerializeField] private ResourceWallet _resources = new ResourceWallet();
        [SerializeField] private List<RuntimeBuildingSlotState> _buildingSlots = new List<RuntimeBuildingSlotState>();

        [Header("Rulers")]
        [SerializeField] private RuntimeKing _currentKing = new RuntimeKing();
        [SerializeField] private RuntimeKing _heirKing = new RuntimeKing();

        [Header("Army")]
        [SerializeField] private RuntimeArmyGroup _garrisonArmy = new RuntimeArmyGroup();
        [SerializeField] private RuntimeArmyGroup _expeditionArmy = new RuntimeArmyGroup();
        [SerializeField] private int _minimumGuardUnitsRequired;
        [SerializeField] private int _maxExpeditionUnitCount;
        [SerializeField] private int _maxExpeditionWeight;

        [Header("Expedition")]
        [SerializeField] private RuntimeExpeditionState _expeditionState = new RuntimeExpeditionState();

        [Header("Run End")]
        [SerializeField] private RunEndState _runEndState;
        [SerializeField] private string _runEndSummary = "Run in progress.";

        public int CurrentTurn => _currentTurn;
        public int MaxTurns => _maxTurns;
        /// <summary>
        /// Turns are 1-based: with 10 max turns, turn 1 leaves 10, turn 10 leaves 1, and turn 11 or
        /// later leaves 0.
        /// </summary>
        public int RemainingTurns => Mathf.Max(0, _maxTurns - (_currentTurn - 1));
        /// <summary>
        /// Turn-based end check, separate from IsRunResolved, which reflects only a result set
        /// through SetRunEndResult.
        /// </summary>
        public bool HasRunEnded => _currentTurn > _maxTurns;
        public ResourceWallet Resources => _resources;
        public IReadOnlyList<RuntimeBuildingSlotState> BuildingSlots => _buildingSlots;
        public RuntimeKing CurrentKing => _currentKing;
        public RuntimeKing HeirKing => _heirKing;
        public bool HasHeir => _heirKing != null && _heirKing.HasIdentity;
        public RuntimeArmyGroup GarrisonArmy => _garrisonArmy;
        public RuntimeArmyGroup ExpeditionArmy => _expeditionArmy;
        public int MinimumGuardUnitsRequired => _minimumGuardUnitsRequired;
        public int MaxExpeditionUnitCount => _maxExpeditionUnitCount;
        public int MaxExpeditionWeight => _maxExpeditionWeight;
        public RuntimeExpeditionState ExpeditionState => _expeditionState;
        public RunEndState RunEndState => _runEndState;
        public string RunEndSummary => _runEndSummary;
        public bool IsRunResolved => _runEndState != RunEndState.InProgress;

        public void Initialize(GameRunConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "GameRunConfig is null.");
            }

            // Turn counting starts at 1, which RemainingTurns and HasRunEnded rely on.
            _currentTurn = 1;
            _maxTurns = config.MaxTurns;

            _resources = new ResourceWallet();
            _resources.CopyFrom(config.StartingResources);

            _buildingSlots = new List<RuntimeBuildingSlotState>();
            var slotIdSet = new HashSet<string>();            
            if (config.StartingBuildingSlots != null)
            {
                for (int i = 0; i < config.StartingBuildingSlots.Length; i++)
                {
                    var slotDefinition = config.StartingBuildingSlots[i];
                    // Blank ids fall back to the position, e.g. the third definition becomes
                    // "Slot_2".
                    var slotId = string.IsNullOrWhiteSpace(slotDefinition.SlotId) ? $"Slot_{i}" : slotDefinition.SlotId;

                    // A duplicate id only produces a warning; the slot is still added, so two
                    // slots can share an id and GetSlot looks slots up by index.
                    if (!slotIdSet.Add(slotId))
                    {
                        Debug.LogWarning($"[GameRunState] Duplicate SlotId detected in config: {slotId}. Index: {i}");
                    }
                    _buildingSlots.Add(new RuntimeBuildingSlotState
                    {
                        SlotId = slotId,
                        AllowedBuildingType = slotDefinition.AllowedBuildingType,
                        CurrentBuildingData = null,
                        CurrentLevel = 0
                    });
                }
            }

            // Null trait entries from the config are dropped, and the king gets its own new list
            // rather than the config array.
            _currentKing = new RuntimeKing
            {
                DisplayName = string.IsNullOrWhiteSpace(config.StartingKingName) ? "Unknown King" : config.StartingKingName,
                Traits = config.StartingKingTraits != null
                    ? config.StartingKingTraits.Where(trait => trait != null).ToList()
                    : new List<KingTraitData>()
            };
            _heirKing = new RuntimeKing();
            _garrisonArmy = new RuntimeArmyGroup();
            _garrisonArmy.CopyFrom(config.StartingArmy);
            _expeditionArmy = new RuntimeArmyGroup();
            // The guard minimum is clamped to at least 0 and both expedition caps to at least 1,
            // so a config value of 0 for a cap still allows one unit and weight 1.
            _minimumGuardUnitsRequired = Mathf.Max(0, config.MinimumGuardUnitsRequired);
            _maxExpeditionUnitCount = Mathf.Max(1, config.MaxExpeditionUnitCount);
            _maxExpeditionWeight = Mathf.Max(1, config.MaxExpeditionWeight);
            _expeditionState = new RuntimeExpeditionState();
            _expeditionState.InitializeEmpty();
            // The run always starts in progress with the default summary, whatever a previous run
            // left behind.
            ResetRunEndState();
        }

        public RuntimeBuildingSlotState GetSlot(int slotIndex)
        {
            // Out-of-range indexes return null rather than throwing.
            if (slotIndex < 0 || slotIndex >= _buildingSlots.Count)
            {
                return null;
            }

            return _buildingSlots[slotIndex];
        }
        
        public void SetCurrentKing(RuntimeKing king)
        {
            if (king == null)
            {
                // A null king is replaced by a placeholder, so CurrentKing never becomes null
                // through this setter.
                _currentKing = new RuntimeKing { DisplayName = "Unknown King", Traits = new List<KingTraitData>() };
                return;
            }

            // Stored as a clone, so later edits to the passed king's name or trait list do not
            // reach the run state; the trait objects themselves stay shared.
            _currentKing = king.Clone();
        }

        public void SetHeirKing(RuntimeKing king)
        {
            if (king == null)
            {
                // Clearing the heir leaves a nameless king, so HasHeir becomes false.
                _heirKing = new RuntimeKing();
                return;
            }

            _heirKing = king.Clone();
        }

        public void SetRunEndResult(RunEndState result, string summary)
        {
            _runEndState = result;
            // Blank summaries fall back to a default text.
            _runEndSummary = string.IsNullOrWhiteSpace(summary) ? "Run finished." : summary;
        }

        public void ResetRunEndState()
        {
            _runEndState = RunEndState.InProgress;
            _runEndSummary = "Run in progress.";
        }
        
        public void AdvanceTurn()
        {
            _currentTurn += 1;
        }

        public void AdvanceTurns(int count)
        {
            // Zero or negative counts leave the turn unchanged.
            if (count <= 0)
            {
                return;
            }

            _currentTurn += count;
        }        
    }
}
