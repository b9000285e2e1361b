/*
 * Game-run managers that each get a GameManager through Initialize and then work on its
 * CurrentRunState. Between them they hire units and move them between the garrison and expedition
 * armies, pick a ruler's successor and next heir, build and upgrade slots and pay their income,
 * and score the kingdom when the run ends. Every public operation first checks that the
 * GameManager and its run state exist, and returns a neutral value (0, false, an empty array or
 * nothing) if either is missing. Changing operations come in Can/Try pairs: the Try method re-runs
 * its Can check, then spends or moves, then calls NotifyRunStateChanged. Initialize must be called
 * first, or every call takes the no-state path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    /// <summary>
    /// Moves unit counts between the run's garrison and expedition armies, and charges or refunds
    /// hire costs through the GameManager. Each Try method repeats its Can check before changing
    /// anything, so callers do not have to call the Can method first.
    /// </summary>
    public class ArmyManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by Initialize; while it is null, HasRunState is false and every query returns
        /// its empty result.
        /// </summary>
        private GameManager _gameManager;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// Returns 0 both when there is no run state and when the unit is null, so a zero does not
        /// tell the caller which case applied.
        /// </summary>
        public int GetGarrisonCount(UnitData unitData)
        {
            if (!HasRunState() || unitData == null)
            {
                return 0;
            }

            return _gameManager.CurrentRunState.GarrisonArmy.GetCount(unitData);
        }

        public int GetExpeditionCount(UnitData unitData)
        {
            if (!HasRunState() || unitData == null)
            {
                return 0;
            }

            return _gameManager.CurrentRunState.ExpeditionArmy.GetCount(unitData);
        }

        /// <summary>
        /// Checks whether the player can afford count units at once: the per-unit hire cost is
        /// scaled by count, e.g. a cost of 20 gold with count 3 is checked as 60 gold.
        /// </summary>
        public bool CanHireUnit(UnitData unitData, int count = 1)
        {
            if (!HasRunState())
            {
                return false;
            }

            if (unitData == null || count <= 0)
            {
                return false;
            }

            ResourceAmount[] totalCost = MultiplyResourceAmounts(unitData.HireCost, count);
            return _gameManager.HasEnoughResources(totalCost);
        }

        /// <summary>
        /// Unlike the other queries, this works without a run state, since it only scales the
        /// unit's cost; the dismissal refunds use it, so they return the same total that hiring
        /// charges.
        /// </summary>
        public ResourceAmount[] GetHireCost(UnitData unitData, int count = 1)
        {
            if (unitData == null || count <= 0)
            {
                return Array.Empty<ResourceAmount>();
            }

            return MultiplyResourceAmounts(unitData.HireCost, count);
        }

        /// <summary>
        /// Hired units always go to the garrison; they reach the expedition only through
        /// TryAssignToExpedition.
        /// </summary>
        public bool TryHireUnit(UnitData unitData, int count = 1)
        {
            if (!CanHireUnit(unitData, count))
            {
                return false;
            }

            // The cost is computed again rather than passed over from CanHireUnit; if
            // TrySpendResources still fails, no units are added.
            ResourceAmount[] totalCost = MultiplyResourceAmounts(unitData.HireCost, count);
            if (!_gameManager.TrySpendResources(totalCost, false))
            {
                return false;
            }

            _gameManager.CurrentRunState.GarrisonArmy.Add(unitData, count);
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ArmyManager] Hired {count} x {unitData.DisplayName}.");
            return true;
        }

        /// <summary>
        /// An assignment is allowed only when all of these hold: the unit can join expeditions, the
        /// garrison holds at least count of it, the expedition stays within both its unit cap and
        /// its weight cap, and the garrison keeps at least the minimum guard size afterwards.
        /// </summary>
        public bool CanAssignToExpedition(UnitData unitData, int count = 1)
        {
            if (!HasRunState())
            {
                return false;
            }

            if (unitData == null || count <= 0)
            {
                return false;
            }

            if (!unitData.CanJoinExpedition)
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (state.GarrisonArmy.GetCount(unitData) < count)
            {
                return false;
            }

            // The unit cap counts units of every type already on the expedition, not just this
            // type.
            if (state.ExpeditionArmy.TotalUnitCount + count > state.MaxExpeditionUnitCount)
            {
                return false;
            }

            // Each unit weighs at least 1, so a weight of 0 or less still counts; e.g. weight 0
            // with count 3 adds 3, and weight 4 with count 3 adds 12.
            int addedWeight = Mathf.Max(1, unitData.ExpeditionWeight) * count;
            if (state.ExpeditionArmy.TotalWeight + addedWeight > state.MaxExpeditionWeight)
            {
                return false;
            }

            // The guard rule uses the whole garrison total. With 5 garrison units, 3 required
            // guards and count 3, 5 - 3 = 2 < 3, so the move is refused even if the garrison holds
            // enough of this unit type.
            if (state.GarrisonArmy.TotalUnitCount - count < state.MinimumGuardUnitsRequired)
            {
                return false;
            }

            return true;
        }

        public bool TryAssignToExpedition(UnitData unitData, int count = 1)
        {
            if (!CanAssignToExpedition(unitData, count))
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            // Units are removed from the garrison before they are added to the expedition; if the
            // removal fails, the expedition is left untouched.
            if (!state.GarrisonArmy.Remove(unitData, count))
            {
                return false;
            }

            state.ExpeditionArmy.Add(unitData, count);
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ArmyManager] Assigned {count} x {unitData.DisplayName} to expedition.");
            return true;
        }

        /// <summary>
        /// Returning units has no cap or guard checks; it only needs the expedition to hold enough
        /// of the unit.
        /// </summary>
        public bool CanReturnToGarrison(UnitData unitData, int count = 1)
        {
            if (!HasRunState())
            {
                return false;
            }

            if (unitData == null || count <= 0)
            {
                return false;
            }

            return _gameManager.CurrentRunState.ExpeditionArmy.GetCount(unitData) >= count;
        }

        public bool TryReturnToGarrison(UnitData unitData, int count = 1)
        {
            if (!CanReturnToGarrison(unitData, count))
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (!state.ExpeditionArmy.Remove(unitData, count))
            {
                return false;
            }

            state.GarrisonArmy.Add(unitData, count);
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ArmyManager] Returned {count} x {unitData.DisplayName} to garrison.");
            return true;
        }

        public bool CanDismissFromGarrison(UnitData unitData, int count = 1)
        {
            if (!HasRunState())
            {
                return false;
            }

            if (unitData == null || count <= 0)
            {
                return false;
            }

            return _gameManager.CurrentRunState.GarrisonArmy.GetCount(unitData) >= count;
        }

        /// <summary>
        /// When refundHireCost is true, the player gets back the full current hire cost of the
        /// dismissed units, as GetHireCost computes it; passing false removes the units with no
        /// refund.
        /// </summary>
        public bool TryDismissFromGarrison(UnitData unitData, int count = 1, bool refundHireCost = true)
        {
            if (!CanDismissFromGarrison(unitData, count))
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (!state.GarrisonArmy.Remove(unitData, count))
            {
                return false;
            }

            // The refund is added only after the removal succeeds, so a failed removal never
            // grants resources.
            if (refundHireCost)
            {
                _gameManager.AddResources(GetHireCost(unitData, count), false);
            }

            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ArmyManager] Dismissed {count} x {unitData.DisplayName} from garrison.");
            return true;
        }

        public bool CanDismissFromExpedition(UnitData unitData, int count = 1)
        {
            if (!HasRunState())
            {
                return false;
            }

            if (unitData == null || count <= 0)
            {
                return false;
            }

            return _gameManager.CurrentRunState.ExpeditionArmy.GetCount(unitData) >= count;
        }

        /// <summary>
        /// Works like TryDismissFromGarrison but takes the units from the expedition; the refund
        /// rule is the same.
        /// </summary>
        public bool TryDismissFromExpedition(UnitData unitData, int count = 1, bool refundHireCost = true)
        {
            if (!CanDismissFromExpedition(unitData, count))
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (!state.ExpeditionArmy.Remove(unitData, count))
            {
                return false;
            }

            if (refundHireCost)
            {
                _gameManager.AddResources(GetHireCost(unitData, count), false);
            }

            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ArmyManager] Dismissed {count} x {unitData.DisplayName} from expedition.");
            return true;
        }

        /// <summary>
        /// Moves every valid expedition stack back to the garrison in one pass and sends a single
        /// change notification at the end. Stacks that are null, have no unit data or have a count
        /// of zero or less are not moved.
        /// </summary>
        public void ReturnAllExpeditionToGarrison()
        {
            if (!HasRunState())
            {
                return;
            }

            GameRunState state = _gameManager.CurrentRunState;
            var expeditionStacks = state.ExpeditionArmy.Stacks;

            // Copy first because we are moving them.
            var tempEntries = new List<UnitCountEntry>();

            for (int i = 0; i < expeditionStacks.Count; i++)
            {
                RuntimeUnitStack stack = expeditionStacks[i];
                if (stack == null || stack.UnitData == null || stack.Count <= 0)
                {
                    continue;
                }

                tempEntries.Add(new UnitCountEntry
                {
                    UnitData = stack.UnitData,
                    Count = stack.Count
                });
            }

            // Each entry's full count is removed from the expedition and added to the garrison,
            // one unit type at a time.
            for (int i = 0; i < tempEntries.Count; i++)
            {
                state.ExpeditionArmy.Remove(tempEntries[i].UnitData, tempEntries[i].Count);
                state.GarrisonArmy.Add(tempEntries[i].UnitData, tempEntries[i].Count);
            }

            _gameManager.NotifyRunStateChanged();
            Debug.Log("[ArmyManager] Returned all expedition units to garrison.");
        }

        /// <summary>
        /// Throws the expedition units away: unlike ReturnAllExpeditionToGarrison, nothing goes
        /// back to the garrison and nothing is refunded.
        /// </summary>
        public void ClearExpeditionArmy()
        {
            if (!HasRunState())
            {
                return;
            }

            _gameManager.CurrentRunState.ExpeditionArmy.Clear();
            _gameManager.NotifyRunStateChanged();

            Debug.Log("[ArmyManager] Expedition army was cleared.");
        }

        /// <summary>
        /// Builds unit-and-count pairs from the expedition's valid stacks for use in battle. It
        /// does not change the run state, and it returns an empty array when there is no run state
        /// or no valid stack.
        /// </summary>
        public BattleUnitSnapshot[] CreateExpeditionBattleSnapshot()
        {
            if (!HasRunState())
            {
                return Array.Empty<BattleUnitSnapshot>();
            }

            var expeditionStacks = _gameManager.CurrentRunState.ExpeditionArmy.Stacks;
            var snapshots = new List<BattleUnitSnapshot>();

            for (int i = 0; i < expeditionStacks.Count; i++)
            {
                RuntimeUnitStack stack = expeditionStacks[i];
                if (stack == null || stack.UnitData == null || stack.Count <= 0)
                {
                    continue;
                }

                snapshots.Add(new BattleUnitSnapshot
                {
                    UnitData = stack.UnitData,
                    Count = stack.Count
                });
            }

            return snapshots.ToArray();
        }

        /// <summary>
        /// Replaces the expedition with the battle survivors. The army is cleared first, so any
        /// unit type missing from survivors is gone afterwards. A null array leaves the expedition
        /// empty, entries that are null or have a count of zero or less are skipped, and the
        /// garrison is not touched.
        /// </summary>
        public void ReplaceExpeditionArmyFromBattleSnapshots(BattleUnitSnapshot[] survivors)
        {
            if (!HasRunState())
            {
                return;
            }

            RuntimeArmyGroup expeditionArmy = _gameManager.CurrentRunState.ExpeditionArmy;
            expeditionArmy.Clear();

            if (survivors == null)
            {
                _gameManager.NotifyRunStateChanged();
                return;
            }

            for (int i = 0; i < survivors.Length; i++)
            {
                BattleUnitSnapshot snapshot = survivors[i];
                if (snapshot == null || snapshot.UnitData == null || snapshot.Count <= 0)
                {
                    continue;
                }

                expeditionArmy.Add(snapshot.UnitData, snapshot.Count);
            }

            _gameManager.NotifyRunStateChanged();
        }

        /// <summary>
        /// Shared guard for the public methods; it reads CurrentRunState at each call, so a run
        /// state the GameManager swaps in is used without calling Initialize again.
        /// </summary>
        private bool HasRunState()
        {
            return _gameManager != null && _gameManager.CurrentRunState != null;
        }

        /// <summary>
        /// Returns a new array in which each amount is raised to at least 0 and then multiplied,
        /// e.g. [{Gold, 15}, {Wood, -2}] times 2 gives [{Gold, 30}, {Wood, 0}]. A null or empty
        /// cost, or a multiplier of zero or less, gives an empty array.
        /// </summary>
        private ResourceAmount[] MultiplyResourceAmounts(ResourceAmount[] source, int multiplier)
        {
            if (source == null || source.Length == 0 || multiplier <= 0)
            {
                return Array.Empty<ResourceAmount>();
            }

            ResourceAmount[] result = new ResourceAmount[source.Length];

            for (int i = 0; i < source.Length; i++)
            {
                result[i] = new ResourceAmount
                {
                    Type = source[i].Type,
                    Amount = Mathf.Max(0, source[i].Amount) * multiplier
                };
            }

            return result;
        }
    }

    /// <summary>
    /// Applies the royal succession. On each death the stored heir is promoted (or a new ruler is
    /// generated if there is none), a new heir is generated, turns may be lost, and the change is
    /// reported through OnInheritanceApplied.
    /// </summary>
    public class InheritanceManager : MonoBehaviour
    {
        /// <summary>
        /// Used only when the run config supplies no non-blank heir names.
        /// </summary>
        private static readonly string[] FallbackNames =
        {
            "Prince Rowan",
            "Prince Cedric",
            "Prince Alden",
            "Prince Edric",
            "Prince Godric",
            "Prince Tristan",
            "Princess Elinor",
            "Princess Isolde",
            "Princess Lyanna",
            "Princess Matilda"
        };

        private GameManager _gameManager;

        /// <summary>
        /// Raised once for each applied succession, after the run state already holds the new king
        /// and heir and before the GameManager is notified.
        /// </summary>
        public event Action<InheritanceTransitionData> OnInheritanceApplied;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// Sets only the heir and leaves the current king unchanged; the king is passed in so the
        /// heir's name differs from the king's when possible.
        /// </summary>
        public void InitializeNewRun()
        {
            if (!HasRunState())
            {
                return;
            }

            GameRunState state = _gameManager.CurrentRunState;

            RuntimeKing initialHeir = GenerateRandomHeir(state.CurrentKing, null);
            state.SetHeirKing(initialHeir);
        }

        public bool DebugTriggerInheritance()
        {
            return HandleCurrentKingDeath("The king died during a debug test.");
        }

        /// <summary>
        /// The order of steps matters. The old king is cloned before SetCurrentKing replaces it,
        /// the next heir is generated from the new king, and turns are advanced before the summary
        /// and event, so listeners see the turn count after the succession. Returns false with no
        /// changes when there is no run state or no current king with an identity.
        /// </summary>
        public bool HandleCurrentKingDeath(string causeSummary)
        {
            if (!HasRunState())
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;
            GameRunConfig config = _gameManager.RunConfig;

            if (state.CurrentKing == null || !state.CurrentKing.HasIdentity)
            {
                Debug.LogError("[InheritanceManager] Current king is missing.");
                return false;
            }

            RuntimeKing deadKing = state.CurrentKing.Clone();
            RuntimeKing newKing;

            // Without a stored heir, a new ruler is generated on the spot, with a name that avoids
            // the dead king's.
            if (state.HasHeir)
            {
                newKing = state.HeirKing.Clone();
            }
            else
            {
                newKing = GenerateRandomHeir(deadKing, null);
            }

            // The new king is passed as both king and heir, so the next heir's name only has to
            // differ from the new ruler's.
            RuntimeKing nextHeir = GenerateRandomHeir(newKing, newKing);

            state.SetCurrentKing(newKing);
            state.SetHeirKing(nextHeir);

            int lostTurns = 0;
            if (config != null)
            {
                // Negative config values are treated as 0, so a succession never moves turns
                // backwards.
                lostTurns = Mathf.Max(0, config.TurnsLostOnSuccession);
            }

            if (lostTurns > 0)
            {
                // Losing turns can use up the run; HasRunEnded is checked below to catch that.
                state.AdvanceTurns(lostTurns);
            }

            string summary = BuildInheritanceSummary(causeSummary, deadKing, newKing, nextHeir, lostTurns);

            // The succession text is stored as the expedition state's last summary, so it can be
            // read back from there later.
            state.ExpeditionState.SetLastSummary(summary);

            // Listeners receive clones of the new king and heir rather than the instances the run
            // state holds; the previous king is already a clone.
            InheritanceTransitionData transition = new InheritanceTransitionData
            {
                PreviousKing = deadKing,
                NewKing = newKing.Clone(),
                NextHeir = nextHeir.Clone(),
                LostTurns = lostTurns,
                Summary = summary
            };

            OnInheritanceApplied?.Invoke(transition);

            // If the lost turns ended the run, control passes to the GameManager's turn-end
            // handling instead of a plain change notification.
            if (state.HasRunEnded)
            {
                _gameManager.HandleTurnEnded();
            }
            else
            {
                _gameManager.NotifyRunStateChanged();
            }

            Debug.Log($"[InheritanceManager] Succession applied. New ruler: {newKing.DisplayName}");
            return true;
        }

        /// <summary>
        /// A generated heir is given only a name and traits; every other RuntimeKing field keeps
        /// its default.
        /// </summary>
        private RuntimeKing GenerateRandomHeir(RuntimeKing currentKing, RuntimeKing currentHeir)
        {
            return new RuntimeKing
            {
                DisplayName = PickRandomName(currentKing, currentHeir),
                Traits = PickRandomTraits()
            };
        }

        /// <summary>
        /// The name pool is the config's non-blank PossibleHeirNames, or FallbackNames if none are
        /// left.
        /// </summary>
        private string PickRandomName(RuntimeKing currentKing, RuntimeKing currentHeir)
        {
            List<string> names = new List<string>();

            if (_gameManager != null && _gameManager.RunConfig != null && _gameManager.RunConfig.PossibleHeirNames != null)
            {
                for (int i = 0; i < _gameManager.RunConfig.PossibleHeirNames.Length; i++)
                {
                    string candidate = _gameManager.RunConfig.PossibleHeirNames[i];
                    if (!string.IsNullOrWhiteSpace(candidate))
                    {
                        names.Add(candidate);
                    }
                }
            }

            if (names.Count == 0)
            {
                for (int i = 0; i < FallbackNames.Length; i++)
                {
                    names.Add(FallbackNames[i]);
                }
            }

            if (names.Count == 0)
            {
                return "Unnamed Heir";
            }

            string currentKingName = currentKing != null ? currentKing.DisplayName : string.Empty;
            string currentHeirName = currentHeir != null ? currentHeir.DisplayName : string.Empty;

            // Makes up to 8 random draws, looking for a name that differs from both given names; a
            // blank given name is not compared. With two names, one of them equal to the king's,
            // each draw has a 1 in 2 chance of matching, so all 8 draws fail with a chance of 1 in
            // 256.
            for (int i = 0; i < 8; i++)
            {
                // UnityEngine.Random.Range with integers excludes its upper bound, so the index
                // stays within 0..Count-1.
                string candidate = names[UnityEngine.Random.Range(0, names.Count)];

                bool sameAsCurrentKing = !string.IsNullOrWhiteSpace(currentKingName) && candidate == currentKingName;
                bool sameAsCurrentHeir = !string.IsNullOrWhiteSpace(currentHeirName) && candidate == currentHeirName;

                if (!sameAsCurrentKing && !sameAsCurrentHeir)
                {
                    return candidate;
                }
            }

            // This last draw is not checked, so it can return a name equal to the king's or
            // heir's, e.g. when the pool holds only that name.
            return names[UnityEngine.Random.Range(0, names.Count)];
        }

        /// <summary>
        /// Draws distinct traits without replacement from InheritanceTraitPool, or from
        /// StartingKingTraits when that pool is null or empty; null entries and repeated entries
        /// are dropped first. With no run config or no traits, the heir gets an empty list.
        /// </summary>
        private List<KingTraitData> PickRandomTraits()
        {
            List<KingTraitData> traitPool = new List<KingTraitData>();

            if (_gameManager != null && _gameManager.RunConfig != null)
            {
                GameRunConfig config = _gameManager.RunConfig;

                if (config.InheritanceTraitPool != null && config.InheritanceTraitPool.Length > 0)
                {
                    for (int i = 0; i < config.InheritanceTraitPool.Length; i++)
                    {
                        KingTraitData candidate = config.InheritanceTraitPool[i];
                        if (candidate != null && !traitPool.Contains(candidate))
                        {
                            traitPool.Add(candidate);
                        }
                    }
                }
                else if (config.StartingKingTraits != null)
                {
                    for (int i = 0; i < config.StartingKingTraits.Length; i++)
                    {
                        KingTraitData candidate = config.StartingKingTraits[i];
                        if (candidate != null && !traitPool.Contains(candidate))
                        {
                            traitPool.Add(candidate);
                        }
                    }
                }
            }

            List<KingTraitData> result = new List<KingTraitData>();

            if (traitPool.Count == 0)
            {
                return result;
            }

            int minTraits = 1;
            int maxTraits = 2;

            if (_gameManager != null && _gameManager.RunConfig != null)
            {
                // A negative minimum counts as 0, and the maximum is raised to at least the
                // minimum, so the range is never inverted.
                minTraits = Mathf.Max(0, _gameManager.RunConfig.MinGeneratedHeirTraits);
                maxTraits = Mathf.Max(minTraits, _gameManager.RunConfig.MaxGeneratedHeirTraits);
            }

            // The +1 makes the maximum reachable, since the integer Range excludes its upper
            // bound; e.g. min 1 and max 2 yield 1 or 2.
            int traitCount = UnityEngine.Random.Range(minTraits, maxTraits + 1);
            // Clamped to the pool size so the removals below cannot run out of traits: min 2 and
            // max 3 with only 2 traits in the pool gives at most 2.
            traitCount = Mathf.Clamp(traitCount, 0, traitPool.Count);

            for (int i = 0; i < traitCount; i++)
            {
                int randomIndex = UnityEngine.Random.Range(0, traitPool.Count);
                result.Add(traitPool[randomIndex]);
                // Removing the picked trait keeps the same trait from appearing twice on one heir.
                traitPool.RemoveAt(randomIndex);
            }

            return result;
        }

        /// <summary>
        /// A blank cause is replaced by a generic death line. The lost-turn sentence is added only
        /// when turns were actually lost, e.g. 2 gives " The kingdom loses 2 turn(s) during the
        /// succession."
        /// </summary>
        private string BuildInheritanceSummary(string causeSummary, RuntimeKing previousKing, RuntimeKing newKing, RuntimeKing nextHeir, int lostTurns)
        {
            string baseSummary = string.IsNullOrWhiteSpace(causeSummary) ? "The ruler has died." : causeSummary;
            string lostTurnSuffix = lostTurns > 0 ? $" The kingdom loses {lostTurns} turn(s) during the succession." : string.Empty;

            return $"{baseSummary} {previousKing.DisplayName} is dead. {newKing.DisplayName} ascends to the throne. Next heir: {nextHeir.DisplayName}.{lostTurnSuffix}";
        }

        private bool HasRunState()
        {
            return _gameManager != null && _gameManager.CurrentRunState != null;
        }
    }

    /// <summary>
    /// Serializable record of one succession, handed to OnInheritanceApplied listeners. LostTurns
    /// is the number of turns already advanced, and Summary is the same text stored on the
    /// expedition state.
    /// </summary>
    [Serializable]
    public class InheritanceTransitionData
    {
        public RuntimeKing PreviousKing;
        public RuntimeKing NewKing;
        public RuntimeKing NextHeir;
        public int LostTurns;
        public string Summary;
    }

    /// <summary>
    /// Builds and upgrades buildings in the run's numbered slots, charging each level's cost
    /// through the GameManager. Each call to ApplyTurnIncome adds the production of every building,
    /// at its current level, to the resources.
    /// </summary>
    public class KingdomManager : MonoBehaviour
    {
        private GameManager _gameManager;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// The manager keeps no per-run state of its own, so starting a run only logs a message.
        /// </summary>
        public void InitializeNewRun()
        {
            Debug.Log("[KingdomManager] New run initialized.");
        }

        /// <summary>
        /// A new building must go into an empty slot whose allowed type matches the building's
        /// type, and the cost checked is the level 1 cost; a slotIndex with no slot returns false.
        /// </summary>
        public bool CanBuildBuilding(int slotIndex, BuildingData buildingData)
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                return false;
            }

            if (buildingData == null)
            {
                return false;
            }

            RuntimeBuildingSlotState slot = _gameManager.CurrentRunState.GetSlot(slotIndex);
            if (slot == null)
            {
                return false;
            }

            if (!slot.IsEmpty)
            {
                return false;
            }

            if (slot.AllowedBuildingType != buildingData.BuildingType)
            {
                return false;
            }

            // Building data without a level 1 entry cannot be built at all.
            BuildingLevelData level1 = buildingData.GetLevelData(1);
            if (level1 == null)
            {
                return false;
            }

            return _gameManager.HasEnoughResources(level1.CostToReachThisLevel);
        }

        public bool TryBuildBuilding(int slotIndex, BuildingData buildingData)
        {
            if (!CanBuildBuilding(slotIndex, buildingData))
            {
                return false;
            }

            RuntimeBuildingSlotState slot = _gameManager.CurrentRunState.GetSlot(slotIndex);
            BuildingLevelData level1 = buildingData.GetLevelData(1);

            if (!_gameManager.TrySpendResources(level1.CostToReachThisLevel, false))
            {
                return false;
            }

            slot.CurrentBuildingData = buildingData;
            slot.CurrentLevel = 1;

            _gameManager.NotifyRunStateChanged();
            Debug.Log($"[KingdomManager] Built {buildingData.DisplayName} in slot {slot.SlotId}.");
            return true;
        }

        /// <summary>
        /// An upgrade needs an occupied slot below its building's MaxLevel, plus level data for the
        /// next level. The cost is the next level's CostToReachThisLevel, e.g. a level 2 building
        /// is charged level 3's cost.
        /// </summary>
        public bool CanUpgradeBuilding(int slotIndex)
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                return false;
            }

            RuntimeBuildingSlotState slot = _gameManager.CurrentRunState.GetSlot(slotIndex);
            if (slot == null || slot.IsEmpty || slot.CurrentBuildingData == null)
            {
                return false;
            }

            if (slot.CurrentLevel >= slot.CurrentBuildingData.MaxLevel)
            {
                return false;
            }

            int nextLevel = slot.CurrentLevel + 1;
            BuildingLevelData nextLevelData = slot.CurrentBuildingData.GetLevelData(nextLevel);
            if (nextLevelData == null)
            {
                return false;
            }

            return _gameManager.HasEnoughResources(nextLevelData.CostToReachThisLevel);
        }

        public bool TryUpgradeBuilding(int slotIndex)
        {
            if (!CanUpgradeBuilding(slotIndex))
            {
                return false;
            }

            RuntimeBuildingSlotState slot = _gameManager.CurrentRunState.GetSlot(slotIndex);
            // Computed again from the same slot, so the level paid for is the level
            // CanUpgradeBuilding checked.
            int nextLevel = slot.CurrentLevel + 1;
            BuildingLevelData nextLevelData = slot.CurrentBuildingData.GetLevelData(nextLevel);

            if (!_gameManager.TrySpendResources(nextLevelData.CostToReachThisLevel, false))
            {
                return false;
            }

            // Raises the level by exactly one; the cost is paid before this, and nothing changes
            // if the payment fails.
            slot.CurrentLevel = nextLevel;

            _gameManager.NotifyRunStateChanged();
            Debug.Log($"[KingdomManager] Upgraded {slot.CurrentBuildingData.DisplayName} to level {slot.CurrentLevel}.");
            return true;
        }

        /// <summary>
        /// A missing or empty slot gives an empty array rather than null.
        /// </summary>
        public ResourceAmount[] GetCurrentProductionForSlot(int slotIndex)
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                return Array.Empty<ResourceAmount>();
            }

            RuntimeBuildingSlotState slot = _gameManager.CurrentRunState.GetSlot(slotIndex);
            if (slot == null || slot.IsEmpty || slot.CurrentBuildingData == null)
            {
                return Array.Empty<ResourceAmount>();
            }

            return slot.CurrentBuildingData.GetProductionForLevel(slot.CurrentLevel);
        }

        /// <summary>
        /// Sums the production of every occupied slot by resource type, so one AddResources call
        /// pays the whole turn; e.g. two buildings producing 3 and 5 Food add a single Food entry
        /// of 8. Negative amounts count as 0, so income never removes resources.
        /// </summary>
        public void ApplyTurnIncome()
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                return;
            }

            var slots = _gameManager.CurrentRunState.BuildingSlots;
            var totalByType = new Dictionary<ResourceType, int>();

            for (int i = 0; i < slots.Count; i++)
            {
                RuntimeBuildingSlotState slot = slots[i];
                if (slot == null || slot.IsEmpty || slot.CurrentBuildingData == null)
                {
                    continue;
                }

                ResourceAmount[] production = slot.CurrentBuildingData.GetProductionForLevel(slot.CurrentLevel);
                if (production == null)
                {
                    continue;
                }

                for (int j = 0; j < production.Length; j++)
                {
                    ResourceAmount amount = production[j];

                    if (!totalByType.ContainsKey(amount.Type))
                    {
                        totalByType[amount.Type] = 0;
                    }

                    totalByType[amount.Type] += Mathf.Max(0, amount.Amount);
                }
            }

            // With no producing buildings, nothing is added.
            if (totalByType.Count == 0)
            {
                return;
            }

            List<ResourceAmount> toAdd = new List<ResourceAmount>();

            foreach (var pair in totalByType)
            {
                toAdd.Add(new ResourceAmount
                {
                    Type = pair.Key,
                    Amount = pair.Value
                });
            }

            // Unlike the build and upgrade methods, paying income does not call
            // NotifyRunStateChanged here.
            _gameManager.AddResources(toAdd.ToArray(), false);
            Debug.Log("[KingdomManager] Turn income applied.");
        }
    }

    /// <summary>
    /// Scores the kingdom and decides Victory or Defeat once the run has ended, records the result
    /// on the run state and raises OnEndgameResolved.
    /// </summary>
    public class VictoryDefeatManager : MonoBehaviour
    {
        private GameManager _gameManager;

        public event Action<EndgameResultData> OnEndgameResolved;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// Kingdom power is building power plus army power plus resource power; e.g. buildings at
        /// levels 2 and 1 give 30, four level 1 units give 200, and 2500 of one resource gives 110,
        /// for a total of 340.
        /// </summary>
        public int GetCurrentKingdomPower()
        {
            if (!HasRunState())
            {
                return 0;
            }

            GameRunState state = _gameManager.CurrentRunState;

            int buildingPower = CalculateBuildingPower(state);
            int armyPower = CalculateArmyPower(state);
            int resourcePower = CalculateResourcePower(state);

            return buildingPower + armyPower + resourcePower;
        }

        /// <summary>
        /// Without a run config the target is 100; a configured target below 1 becomes 1, so a
        /// kingdom with power 0 cannot win.
        /// </summary>
        public int GetRequiredKingdomPower()
        {
            if (_gameManager == null || _gameManager.RunConfig == null)
            {
                return 100;
            }

            return Mathf.Max(1, _gameManager.RunConfig.TargetKingdomPowerToWin);
        }

        /// <summary>
        /// Resolves only when the run is still InProgress and its turns have ended. The result is
        /// Victory when power meets or exceeds the target, so equal power wins.
        /// </summary>
        public bool TryResolveEndgame()
        {
            if (!HasRunState())
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (state.RunEndState != RunEndState.InProgress)
            {
                return false;
            }

            if (!state.HasRunEnded)
            {
                return false;
            }

            int finalPower = GetCurrentKingdomPower();
            int requiredPower = GetRequiredKingdomPower();

            RunEndState result = finalPower >= requiredPower ? RunEndState.Victory : RunEndState.Defeat;
            string summary = BuildSummary(result, finalPower, requiredPower);

            // The result is written before the event and the notification, so listeners already
            // see the final state.
            state.SetRunEndResult(result, summary);

            EndgameResultData endgameData = new EndgameResultData
            {
                Result = result,
                FinalKingdomPower = finalPower,
                RequiredKingdomPower = requiredPower,
                Summary = summary
            };

            OnEndgameResolved?.Invoke(endgameData);
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[VictoryDefeatManager] Endgame resolved: {result}. Power {finalPower}/{requiredPower}");
            return true;
        }

        /// <summary>
        /// Forces the end by advancing through all remaining turns, then takes the normal
        /// resolution path, so the same checks and events apply.
        /// </summary>
        public bool DebugResolveEndgameNow()
        {
            if (!HasRunState())
            {
                return false;
            }

            GameRunState state = _gameManager.CurrentRunState;

            if (state.RunEndState != RunEndState.InProgress)
            {
                return false;
            }

            if (!state.HasRunEnded)
            {
                state.AdvanceTurns(state.RemainingTurns);
            }

            return TryResolveEndgame();
        }

        /// <summary>
        /// Each occupied slot adds 10 per level, e.g. a level 3 building gives 30; the building's
        /// type does not matter.
        /// </summary>
        private int CalculateBuildingPower(GameRunState state)
        {
            int total = 0;

            for (int i = 0; i < state.BuildingSlots.Count; i++)
            {
                RuntimeBuildingSlotState slot = state.BuildingSlots[i];
                if (slot == null || slot.IsEmpty || slot.CurrentBuildingData == null)
                {
                    continue;
                }

                total += slot.CurrentLevel * 10;
            }

            return total;
        }

        /// <summary>
        /// Counts both garrison and expedition units, so moving units between the two armies does
        /// not change power.
        /// </summary>
        private int CalculateArmyPower(GameRunState state)
        {
            int total = 0;

            for (int i = 0; i < state.GarrisonArmy.Stacks.Count; i++)
            {
                RuntimeUnitStack stack = state.GarrisonArmy.Stacks[i];
                if (stack == null || stack.UnitData == null || stack.Count <= 0)
                {
                    continue;
                }

                total += GetUnitPowerValue(stack.UnitData) * stack.Count;
            }

            for (int i = 0; i < state.ExpeditionArmy.Stacks.Count; i++)
            {
                RuntimeUnitStack stack = state.ExpeditionArmy.Stacks[i];
                if (stack == null || stack.UnitData == null || stack.Count <= 0)
                {
                    continue;
                }

                total += GetUnitPowerValue(stack.UnitData) * stack.Count;
            }

            return total;
        }

        /// <summary>
        /// Each resource adds 44 per 1000 held. The sum is kept as a float and rounded once, e.g.
        /// 250 gold and 250 wood give 11 each for 22. A single resource under 12 adds nothing on
        /// its own after rounding.
        /// </summary>
        private int CalculateResourcePower(GameRunState state)
        {
            float power = 0f;

            for (int i = 0; i < state.Resources.All.Count; i++)
            {
                ResourceStack stack = state.Resources.All[i];
                power += (stack.Amount / 1000f) * 44f;
            }

            return Mathf.RoundToInt(power);
        }

        private int CalculateRulerPower(GameRunState state)
        {
            if (state.CurrentKing == null || state.CurrentKing.Traits == null)
            {
                return 0;
            }

            int traitCount = 0;

            for (int i = 0; i < state.CurrentKing.Traits.Count; i++)
            {
                if (state.CurrentKing.Traits[i] != null)
                {
                    traitCount++;
                }
            }

            return traitCount * 5;
        }

        /// <summary>
        /// Unit power depends only on Level: 75 for level 2, 100 for level 3, and 50 for any other
        /// level, including 1 and levels above 3.
        /// </summary>
        private int GetUnitPowerValue(UnitData unitData)
        {
            if (unitData == null)
            {
                return 0;
            }

            switch (unitData.Level)
            {
                case 2: return 75;
                case 3: return 100;
                default: return 50;
            }
        }

        /// <summary>
        /// Uses the current king's name, which after a succession is the new ruler's, or "Unknown
        /// Ruler" when there is no king with an identity.
        /// </summary>
        private string BuildSummary(RunEndState result, int finalPower, int requiredPower)
        {
            string rulerName = "Unknown Ruler";

            if (_gameManager != null &&
                _gameManager.CurrentRunState != null &&
                _gameManager.CurrentRunState.CurrentKing != null &&
                _gameManager.CurrentRunState.CurrentKing.HasIdentity)
            {
                rulerName = _gameManager.CurrentRunState.CurrentKing.DisplayName;
            }

            if (result == RunEndState.Victory)
            {
                return $"Victory. {rulerName} led the kingdom to strength. Final kingdom power: {finalPower}. Required: {requiredPower}.";
            }

            return $"Defeat. {rulerName} could not strengthen the kingdom enough. Final kingdom power: {finalPower}. Required: {requiredPower}.";
        }

        private bool HasRunState()
        {
            return _gameManager != null && _gameManager.CurrentRunState != null;
        }
    }

    /// <summary>
    /// Per-run state for one location; IsRevealed starts as true, so a location is visible unless
    /// something sets it to false.
    /// </summary>
    [Serializable]
    public class RuntimeLocationState
    {
        public LocationData LocationData;
        public bool IsRevealed = true;
    }
}
