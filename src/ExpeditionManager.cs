/*
 * Runs the expedition loop for one GameManager. It builds a session of distinct locations from the
 * run config, resolves a chosen location either at once (instant reward or event) or by loading
 * the battle scene, and later applies the battle result returned through BattleSceneContext.
 * Initialize must be called first; every other public method checks for a GameManager and run
 * state and returns false without them. Session, pending-battle and summary data live in the run
 * state's ExpeditionState. The session, instant, event and battle-start paths call
 * NotifyRunStateChanged after changing it, while the battle-result path ends the turn or hands a
 * king's death to the InheritanceManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    public class ExpeditionManager : MonoBehaviour
    {
        /// <summary>
        /// Only Initialize sets this. While it is null, HasRunState reports no run, so every check
        /// fails.
        /// </summary>
        private GameManager _gameManager;

        public void Initialize(GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        public bool HasReadyExpeditionParty()
        {
            if (!HasRunState())
            {
                return false;
            }

            // A party counts as ready as soon as the expedition army holds at least one unit.
            return _gameManager.CurrentRunState.ExpeditionArmy.TotalUnitCount > 0;
        }

        public bool CanGenerateNewSession()
        {
            if (!HasRunState())
            {
                return false;
            }

            // A new session is refused while a battle from the current one is still awaiting its
            // result.
            if (_gameManager.CurrentRunState.ExpeditionState.HasPendingBattle)
            {
                return false;
            }

            if (!HasReadyExpeditionParty())
            {
                return false;
            }

            // GenerateLocationBatch reads the config and pool without null checks of its own, so
            // this check must pass before it runs.
            if (_gameManager.RunConfig == null ||
                _gameManager.RunConfig.ExpeditionLocationPool == null ||
                _gameManager.RunConfig.ExpeditionLocationPool.Length == 0)
            {
                return false;
            }

            return true;
        }

        public bool GenerateNewExpeditionSession()
        {
            if (!CanGenerateNewSession())
            {
                return false;
            }

            LocationData[] locations = GenerateLocationBatch();

            // This is still possible after the pool check passes, when every entry in the pool is
            // null.
            if (locations == null || locations.Length == 0)
            {
                return false;
            }

            // The session is stored first and listeners are notified afterwards, so they see the
            // new locations.
            _gameManager.CurrentRunState.ExpeditionState.BeginNewSession(locations);
            _gameManager.NotifyRunStateChanged();

            Debug.Log("[ExpeditionManager] New expedition session generated.");
            return true;
        }

        public bool CanStartExpeditionAtSessionIndex(int sessionIndex)
        {
            if (!HasRunState())
            {
                return false;
            }

            GameRunState runState = _gameManager.CurrentRunState;

            if (!HasReadyExpeditionParty())
            {
                return false;
            }

            // A location can be started only inside an active session with no battle pending. An
            // index with no state or no LocationData returns false.
            if (!runState.ExpeditionState.HasActiveSession)
            {
                return false;
            }

            if (runState.ExpeditionState.HasPendingBattle)
            {
                return false;
            }

            RuntimeLocationState locationState = runState.ExpeditionState.GetLocationState(sessionIndex);

            if (locationState == null || locationState.LocationData == null)
            {
                return false;
            }

            return true;
        }

        public bool StartExpeditionAtSessionIndex(int sessionIndex)
        {
            if (!CanStartExpeditionAtSessionIndex(sessionIndex))
            {
                return false;
            }

            GameRunState runState = _gameManager.CurrentRunState;

            // SelectLocation can still refuse, and that becomes a plain false without any
            // resolution.
            if (!runState.ExpeditionState.SelectLocation(sessionIndex))
            {
                return false;
            }

            RuntimeLocationState locationState = runState.ExpeditionState.GetLocationState(sessionIndex);

            // Dispatches on the location's resolution type. The default case returns false even
            // though SelectLocation has already run for this index.
            switch (locationState.LocationData.ResolutionType)
            {
                case LocationResolutionType.InstantReward:
                    ResolveInstantReward(locationState);
                    return true;

                case LocationResolutionType.Event:
                    ResolveEvent(locationState);
                    return true;

                case LocationResolutionType.Battle:
                    StartBattleForLocation(sessionIndex, locationState);
                    return true;

                default:
                    Debug.LogWarning($"[ExpeditionManager] Unknown resolution type for {locationState.LocationData.DisplayName}");
                    return false;
            }
        }

        public bool TryConsumePendingBattleResultFromContext()
        {
            if (!HasRunState())
            {
                return false;
            }

            if (!BattleSceneContext.HasPendingResult)
            {
                return false;
            }

            // The result is consumed before the state checks, so it is applied exactly once.
            // Without pending state or location data, it goes through ApplyBattleResult with a
            // null location, whose default summary then names "Unknown location".
            BattleResultData result = BattleSceneContext.ConsumePendingResult();
            GameRunState runState = _gameManager.CurrentRunState;

            if (!runState.ExpeditionState.HasPendingBattle)
            {
                Debug.Log("[ExpeditionManager] Battle result received without pending runtime expedition state. Applying result through legacy fallback.");
                ApplyBattleResult(result, null);
                return true;
            }

            RuntimeLocationState locationState = runState.ExpeditionState.PendingBattleLocationState;

            if (locationState == null || locationState.LocationData == null)
            {
                Debug.Log("[ExpeditionManager] Battle result received without runtime location data. Applying result through legacy fallback.");
                ApplyBattleResult(result, null);
                return true;
            }

            ApplyBattleResult(result, locationState.LocationData);
            return true;
        }

        private void ResolveInstantReward(RuntimeLocationState locationState)
        {
            if (locationState == null || locationState.LocationData == null)
            {
                return;
            }

            // Rewards are added before the army returns to the garrison. The summary is stored and
            // the session cleared before listeners are notified, so they see the finished state.
            ApplySuccessRewards(locationState.LocationData);
            _gameManager.ArmyManager.ReturnAllExpeditionToGarrison();

            string summary = BuildSuccessSummary("Expedition completed", locationState.LocationData);
            _gameManager.CurrentRunState.ExpeditionState.SetLastSummary(summary);
            _gameManager.CurrentRunState.ExpeditionState.ClearCurrentSession();
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ExpeditionManager] Instant reward resolved at {locationState.LocationData.DisplayName}");
        }

        private void ResolveEvent(RuntimeLocationState locationState)
        {
            if (locationState == null || locationState.LocationData == null)
            {
                return;
            }

            // Resolves exactly like an instant reward; only the summary prefix and the log text
            // differ.
            ApplySuccessRewards(locationState.LocationData);
            _gameManager.ArmyManager.ReturnAllExpeditionToGarrison();

            string summary = BuildSuccessSummary("Event resolved", locationState.LocationData);
            _gameManager.CurrentRunState.ExpeditionState.SetLastSummary(summary);
            _gameManager.CurrentRunState.ExpeditionState.ClearCurrentSession();
            _gameManager.NotifyRunStateChanged();

            Debug.Log($"[ExpeditionManager] Event resolved at {locationState.LocationData.DisplayName}");
        }

        private void StartBattleForLocation(int sessionIndex, RuntimeLocationState locationState)
        {
            if (locationState == null || locationState.LocationData == null)
            {
                return;
            }

            // The input is built while the expedition army is still in place, since it snapshots
            // that army for the battle.
            BattleInputData battleInput = BuildBattleInput(sessionIndex, locationState.LocationData);

            // The pending index and input are recorded before LoadScene, so
            // TryConsumePendingBattleResultFromContext later finds HasPendingBattle and the
            // matching PendingBattleLocationState.
            _gameManager.CurrentRunState.ExpeditionState.SetPendingBattle(sessionIndex);
            _gameManager.CurrentRunState.ExpeditionState.SetLastSummary($"Battle requested at {locationState.LocationData.DisplayName}. Loading battle scene.");
            BattleSceneContext.SetPendingInput(battleInput);
            _gameManager.NotifyRunStateChanged();

            // Falls back to "BattleScene" unless the run config supplies a non-blank scene name.
            string sceneName = "BattleScene";

            if (_gameManager.RunConfig != null && !string.IsNullOrWhiteSpace(_gameManager.RunConfig.BattleSceneName))
            {
                sceneName = _gameManager.RunConfig.BattleSceneName;
            }

            SceneManager.LoadScene(sceneName);
        }

        private BattleInputData BuildBattleInput(int sessionIndex, LocationData locationData)
        {
            GameRunState runState = _gameManager.CurrentRunState;
            // Danger is built in four steps: player power, a picked difficulty factor K, a score
            // from power, turn and K, then a danger level mapped from that score. Each
            // intermediate value is logged.
            int   power      = PlayerPowerCalculator.CalculatePlayerPower(runState);
            float difficultyK = PlayerPowerCalculator.PickDifficultyK();
            int   score      = PlayerPowerCalculator.CalculateDangerScore(power, runState.CurrentTurn, difficultyK);
            int   danger     = PlayerPowerCalculator.ScoreToDangerLevel(score);

            Debug.Log($"[ExpeditionManager] DangerCalc — " +
                      $"PlayerPower={power}, Turn={runState.CurrentTurn}, K={difficultyK:F2}, " +
                      $"DangerScore={score}, DangerLevel={danger}");

            // Location Id "cave" in session 3 at index 1 gives EncounterId
            // "cave_session_3_index_1". RewardPreview is a new array of rebuilt entries, so
            // changing it leaves the location's SuccessRewards array untouched.
            return new BattleInputData
            {
                EncounterId              = $"{locationData.Id}_session_{runState.ExpeditionState.SessionNumber}_index_{sessionIndex}",
                LocationDisplayName      = locationData.DisplayName,
                SourceLocationData       = locationData,
                SuggestedDanger          = danger,
                ExpeditionSessionNumber  = runState.ExpeditionState.SessionNumber,
                ExpeditionUnits          = _gameManager.ArmyManager.CreateExpeditionBattleSnapshot(),
                RewardPreview            = CloneResources(locationData.SuccessRewards),
                KingName                 = runState.CurrentKing.DisplayName
            };
        }

        private void ApplyBattleResult(BattleResultData result, LocationData sourceLocation)
        {
            // A null result returns here, before the pending battle and the session are cleared.
            if (result == null)
            {
                Debug.LogWarning("[ExpeditionManager] Battle result is null.");
                return;
            }

            GameRunState runState = _gameManager.CurrentRunState;

            // Victory replaces the expedition army with the survivors, adds any rewards and
            // returns the army to the garrison. Retreat does the same without rewards. Defeat
            // empties the expedition army. Any other outcome leaves the army untouched.
            switch (result.Outcome)
            {
                case BattleOutcome.Victory:
                    _gameManager.ArmyManager.ReplaceExpeditionArmyFromBattleSnapshots(result.SurvivingUnits);
                    if (result.RewardResources != null && result.RewardResources.Length > 0)
                    {
                        _gameManager.AddResources(result.RewardResources, false);
                    }
                    _gameManager.ArmyManager.ReturnAllExpeditionToGarrison();
                    break;

                case BattleOutcome.Retreat:
                    _gameManager.ArmyManager.ReplaceExpeditionArmyFromBattleSnapshots(result.SurvivingUnits);
                    _gameManager.ArmyManager.ReturnAllExpeditionToGarrison();
                    break;

                case BattleOutcome.Defeat:
                    _gameManager.ArmyManager.ClearExpeditionArmy();
                    break;
            }

            // A non-blank summary from the battle wins; otherwise a default is built. For example,
            // Retreat at a null location gives "Retreated from Unknown location.".
            string summary = !string.IsNullOrWhiteSpace(result.Summary)
                ? result.Summary
                : BuildDefaultBattleSummary(result.Outcome, sourceLocation);

            // Cleared before the king-death branch, so both exits leave no pending battle and no
            // active session.
            runState.ExpeditionState.ClearPendingBattle();
            runState.ExpeditionState.ClearCurrentSession();

            // On the king's death, the summary goes to the InheritanceManager, and this method
            // neither stores it as the last summary nor ends the turn.
            if (result.KingDied)
            {
                _gameManager.InheritanceManager.HandleCurrentKingDeath(summary);
                return;
            }

            runState.ExpeditionState.SetLastSummary(summary);
            // Only this battle path ends the turn here; the instant-reward and event paths do not
            // call EndTurn.
            _gameManager.TurnManager.EndTurn();
            Debug.Log($"[ExpeditionManager] Battle result applied: {result.Outcome}");
        }

        private string BuildDefaultBattleSummary(BattleOutcome outcome, LocationData sourceLocation)
        {
            string placeName = sourceLocation != null ? sourceLocation.DisplayName : "Unknown location";

            switch (outcome)
            {
                case BattleOutcome.Victory:
                    return $"Victory at {placeName}.";
                case BattleOutcome.Retreat:
                    return $"Retreated from {placeName}.";
                case BattleOutcome.Defeat:
                    return $"Defeat at {placeName}.";
                default:
                    return $"Battle finished at {placeName}.";
            }
        }

        private void ApplySuccessRewards(LocationData locationData)
        {
            // A null location, as on the fallback paths, or an empty reward list adds nothing.
            if (locationData == null || locationData.SuccessRewards == null || locationData.SuccessRewards.Length == 0)
            {
                return;
            }

            _gameManager.AddResources(locationData.SuccessRewards, false);
        }

        private LocationData[] GenerateLocationBatch()
        {
            GameRunConfig config = _gameManager.RunConfig;
            // Copies the pool without null or repeated entries, so a location listed twice in the
            // config cannot appear twice in a session.
            List<LocationData> uniquePool = new List<LocationData>();

            for (int i = 0; i < config.ExpeditionLocationPool.Length; i++)
            {
                LocationData location = config.ExpeditionLocationPool[i];

                if (location != null && !uniquePool.Contains(location))
                {
                    uniquePool.Add(location);
                }
            }

            if (uniquePool.Count == 0)
            {
                return Array.Empty<LocationData>();
            }

            // The count is clamped to between 1 and the number of unique locations. With 5 unique
            // entries, a setting of 3 gives 3, 0 gives 1, and 10 gives 5.
            int desiredCount = Mathf.Clamp(config.GeneratedLocationCountPerExpedition, 1, uniquePool.Count);
            List<LocationData> generatedLocations = new List<LocationData>();

            for (int i = 0; i < desiredCount; i++)
            {
                // Each picked location is removed from the working list, so picks never repeat and
                // the range shrinks every step.
                int randomIndex = UnityEngine.Random.Range(0, uniquePool.Count);
                generatedLocations.Add(uniquePool[randomIndex]);
                uniquePool.RemoveAt(randomIndex);
            }

            return generatedLocations.ToArray();
        }

        private string BuildSuccessSummary(string prefix, LocationData locationData)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // For example, prefix "Event resolved", a location shown as "Forest" and rewards Wood
            // 10 and Food 5 give "Event resolved: Forest | Rewards: Wood+10, Food+5".
            builder.Append($"{prefix}: {locationData.DisplayName}");

            if (locationData.SuccessRewards != null && locationData.SuccessRewards.Length > 0)
            {
                builder.Append(" | Rewards: ");

                for (int i = 0; i < locationData.SuccessRewards.Length; i++)
                {
                    ResourceAmount reward = locationData.SuccessRewards[i];
                    builder.Append($"{reward.Type}+{reward.Amount}");

                    // The separator is written only between entries, so no trailing comma is left.
                    if (i < locationData.SuccessRewards.Length - 1)
                    {
                        builder.Append(", ");
                    }
                }
            }

            return builder.ToString();
        }

        private ResourceAmount[] CloneResources(ResourceAmount[] source)
        {
            if (source == null || source.Length == 0)
            {
                return Array.Empty<ResourceAmount>();
            }

            // Each entry is rebuilt from Type and Amount into a new array, so the result shares no
            // array with the source.
            ResourceAmount[] clone = new ResourceAmount[source.Length];

            for (int i = 0; i < source.Length; i++)
            {
                clone[i] = new ResourceAmount
                {
                    Type = source[i].Type,
                    Amount = source[i].Amount
                };
            }

            return clone;
        }

        private bool HasRunState()
        {
            // Used as the first check by every public entry point, so no method works before
            // Initialize or without a current run.
            return _gameManager != null && _gameManager.CurrentRunState != null;
        }
    }
}
