/*
 * Runs the expedition-selection panel. On the first initialization it finds the scene's UI
 * elements by name, attaches a location view to each of the four dungeon buttons, and wires the
 * begin and recall buttons. On each later enable, and on each run event from the game manager, it
 * first makes sure an expedition session exists if one can be generated. It then redraws gold,
 * food, every location binding and the begin button. The run state's expedition state owns the
 * selection; the panel caches the index and RefreshView realigns that cache with the run state. A
 * flag tracks the game-manager subscription, so repeated enable and disable cycles never register
 * the handlers twice.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace KingReborn
{
    public class ExpeditionSessionPanelController : MonoBehaviour
    {
        /// <summary>
        /// This is the scene loaded on recall; SceneManager.LoadScene by name only succeeds if a
        /// scene with this name is in the build settings.
        /// </summary>
        private const string PartySceneName = "Camp_dev";

        /// <summary>
        /// These serialized fields are overwritten by ResolveStaticSceneReferences on the first
        /// initialization, so any references assigned in the inspector are replaced by the name
        /// lookups.
        /// </summary>
        [SerializeField] private TMP_Text _goldText;
        [SerializeField] private TMP_Text _foodText;
        [SerializeField] private TMP_Text _beginExpeditionLabel;
        [SerializeField] private Button _beginExpeditionButton;
        [SerializeField] private Button _recallPartyButton;

        /// <summary>
        /// Filled once by BuildLocationViews, one entry per binding definition in definition order;
        /// RefreshView walks this list to bind each view.
        /// </summary>
        private readonly List<ExpeditionLocationButtonView> _locationViews = new List<ExpeditionLocationButtonView>();
        /// <summary>
        /// Enemy text keyed by location id; a view whose id has no entry here shows "Enemies: ?"
        /// instead.
        /// </summary>
        private readonly Dictionary<string, string> _enemySummaries = new Dictionary<string, string>();

        /// <summary>
        /// Guards the one-time scene lookup and view building, and makes OnEnable and RefreshView
        /// do nothing until InitializeRuntime has run.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Keeps SubscribeToGameManager idempotent, so re-enabling the panel or calling
        /// InitializeRuntime again never attaches the handlers twice.
        /// </summary>
        private bool _subscribed;
        /// <summary>
        /// A value of -1 means nothing is selected; RefreshView overwrites this with the run
        /// state's SelectedLocationIndex whenever the two differ.
        /// </summary>
        private int _selectedSessionIndex = -1;
        /// <summary>
        /// Cached after the first successful lookup; because Unity overloads == for destroyed
        /// objects, a destroyed manager compares as null and is looked up again.
        /// </summary>
        private GameManager _gameManager;

        /// <summary>
        /// Can be called before Start; only the first call builds the UI, while the session check,
        /// the subscription and the refresh run on every call.
        /// </summary>
        public void InitializeRuntime()
        {
            TryResolveGameManager();

            if (!_initialized)
            {
                ResolveStaticSceneReferences();
                BuildEnemySummaryTable();
                BuildLocationViews();
                WireStaticButtons();
                _initialized = true;
            }

            // The session is generated before the refresh so the first drawn view already shows
            // the new session's locations.
            EnsureSessionExistsIfPossible();
            SubscribeToGameManager();
            RefreshView();
        }

        private void Start()
        {
            InitializeRuntime();
        }

        /// <summary>
        /// On first activation Unity calls OnEnable before Start, so this returns early and Start
        /// does the setup; later re-enables resubscribe and redraw.
        /// </summary>
        private void OnEnable()
        {
            if (!_initialized)
                return;

            TryResolveGameManager();
            EnsureSessionExistsIfPossible();
            SubscribeToGameManager();
            RefreshView();
        }

        /// <summary>
        /// Detaches on disable so a hidden panel does not react to run events; OnEnable attaches
        /// again.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeFromGameManager();
        }

        private void OnDestroy()
        {
            UnsubscribeFromGameManager();
        }

        /// <summary>
        /// Each lookup goes by GameObject name, so renaming any of these objects in the scene
        /// breaks the binding.
        /// </summary>
        private void ResolveStaticSceneReferences()
        {
            _goldText = SceneUiLookup.FindRequiredComponent<TMP_Text>("Text_Gold");
            _foodText = SceneUiLookup.FindRequiredComponent<TMP_Text>("Text_Food");
            _beginExpeditionLabel = SceneUiLookup.FindRequiredComponent<TMP_Text>("Text_Begin_Expedition");
            _beginExpeditionButton = SceneUiLookup.FindRequiredComponent<Button>("Button_Begin_Expedition");
            _recallPartyButton = SceneUiLookup.FindRequiredComponent<Button>("Button_Recall_Party");
        }

        private void BuildEnemySummaryTable()
        {
            _enemySummaries.Clear();
            _enemySummaries["abandoned_tower"] = "Bandit x1, Bandit Archer x2";
            _enemySummaries["bandit_camp"] = "Bandit x4, Bandit Archer x2";
            _enemySummaries["ancient_ruins"] = "Orc x3, Troll x1";
            _enemySummaries["orc_camp"] = "Orc x5, Troll x2";
        }

        /// <summary>
        /// Each definition ties one location id to the five scene objects that display it; the id
        /// must match both the enemy table keys and the LocationData ids.
        /// </summary>
        private void BuildLocationViews()
        {
            _locationViews.Clear();

            LocationBindingDefinition[] definitions =
            {
                new LocationBindingDefinition(
                    "abandoned_tower",
                    "Button_Abandoned_Tower",
                    "Text_Abandoned_Tower",
                    "Text_Danger_Abandoned_Tower",
                    "Text_Reward_Abandoned_Tower",
                    "Text_Enemies_Abandoned_Tower"),
                new LocationBindingDefinition(
                    "bandit_camp",
                    "Button_Bandit_Camp",
                    "Text_Bandit_Camp",
                    "Text_Danger_Bandit_Camp",
                    "Text_Reward_Bandit_Camp",
                    "Text_Enemies_Bandit_Camp"),
                new LocationBindingDefinition(
                    "ancient_ruins",
                    "Button_Ancient_Ruins",
                    "Text_Ancient_Ruins",
                    "Text_Danger_Ancient_Ruins",
                    "Text_Reward_Ancient_Ruins",
                    "Text_Enemies_Ancient_Ruins"),
                new LocationBindingDefinition(
                    "orc_camp",
                    "Button_Orc_Camp",
                    "Text_Orc_Camp",
                    "Text_Danger_Orc_Camp",
                    "Text_Reward_Orc_Camp",
                    "Text_Enemies_Orc_Camp")
            };

            for (int i = 0; i < definitions.Length; i++)
            {
                Button button = SceneUiLookup.FindRequiredComponent<Button>(definitions[i].ButtonName);
                TMP_Text titleText = SceneUiLookup.FindRequiredComponent<TMP_Text>(definitions[i].TitleTextName);
                TMP_Text dangerText = SceneUiLookup.FindRequiredComponent<TMP_Text>(definitions[i].DangerTextName);
                TMP_Text rewardText = SceneUiLookup.FindRequiredComponent<TMP_Text>(definitions[i].RewardTextName);
                TMP_Text enemiesText = SceneUiLookup.FindRequiredComponent<TMP_Text>(definitions[i].EnemiesTextName);

                // GetOrAddComponent reuses a view already present on the button, so rebuilding
                // does not stack duplicate components.
                ExpeditionLocationButtonView view = SceneUiLookup.GetOrAddComponent<ExpeditionLocationButtonView>(button.gameObject);
                // The view calls back into OnLocationSelected with an int session index, not the
                // location id.
                view.Configure(
                    definitions[i].LocationId,
                    button,
                    titleText,
                    dangerText,
                    rewardText,
                    enemiesText,
                    OnLocationSelected);

                _locationViews.Add(view);
            }
        }

        /// <summary>
        /// Removing each listener before adding it leaves exactly one listener even if wiring runs
        /// again.
        /// </summary>
        private void WireStaticButtons()
        {
            if (_beginExpeditionButton != null)
            {
                _beginExpeditionButton.onClick.RemoveListener(OnBeginExpeditionClicked);
                _beginExpeditionButton.onClick.AddListener(OnBeginExpeditionClicked);
            }

            if (_recallPartyButton != null)
            {
                _recallPartyButton.onClick.RemoveListener(OnRecallPartyClicked);
                _recallPartyButton.onClick.AddListener(OnRecallPartyClicked);
            }
        }

        /// <summary>
        /// A new session is rolled only when none is active and the expedition manager allows it; a
        /// missing manager or run state leaves everything untouched.
        /// </summary>
        private void EnsureSessionExistsIfPossible()
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
                return;

            if (!_gameManager.CurrentRunState.ExpeditionState.HasActiveSession &&
                _gameManager.ExpeditionManager.CanGenerateNewSession())
            {
                _gameManager.ExpeditionManager.GenerateNewExpeditionSession();
            }
        }

        /// <summary>
        /// The cached index changes only if the run state accepts the selection; if it is rejected,
        /// the previous selection stays displayed.
        /// </summary>
        private void OnLocationSelected(int sessionIndex)
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
                return;

            bool selected = _gameManager.CurrentRunState.ExpeditionState.SelectLocation(sessionIndex);
            if (!selected)
                return;

            _selectedSessionIndex = sessionIndex;
            RefreshView();
        }

        private void OnBeginExpeditionClicked()
        {
            if (_gameManager == null)
                return;

            // With nothing selected the click only refreshes, which keeps the begin button
            // disabled and its label on "Choose a Dungeon".
            if (_selectedSessionIndex < 0)
            {
                RefreshView();
                return;
            }

            _gameManager.ExpeditionManager.StartExpeditionAtSessionIndex(_selectedSessionIndex);
        }

        /// <summary>
        /// The scene load runs even when there is no manager or run state, so the recall button
        /// always leaves this scene.
        /// </summary>
        private void OnRecallPartyClicked()
        {
            if (_gameManager != null && _gameManager.CurrentRunState != null)
            {
                _selectedSessionIndex = -1;
                _gameManager.CurrentRunState.ExpeditionState.ClearCurrentSession();
                _gameManager.CurrentRunState.ExpeditionState.SetLastSummary("Party recalled to camp.");
                // This panel stops listening first: its handler would roll a new session over the
                // one just cleared. Other listeners are notified before the scene changes.
                UnsubscribeFromGameManager();
                _gameManager.NotifyRunStateChanged();
            }

            SceneManager.LoadScene(PartySceneName);
        }

        /// <summary>
        /// Steps run in order: resources, selection sync, location bindings, then the begin button,
        /// whose state depends on the synced index.
        /// </summary>
        private void RefreshView()
        {
            if (!_initialized)
                return;

            TryResolveGameManager();
            if (_gameManager == null || _gameManager.CurrentRunState == null)
                return;

            GameRunState runState = _gameManager.CurrentRunState;

            if (_goldText != null)
                _goldText.text = runState.Resources.Get(ResourceType.Gold).ToString();

            if (_foodText != null)
                _foodText.text = runState.Resources.Get(ResourceType.Food).ToString();

            // The cached index can go stale when the session is regenerated or cleared, so it
            // follows the run state's own selection whenever the two differ.
            if (_selectedSessionIndex != runState.ExpeditionState.SelectedLocationIndex)
                _selectedSessionIndex = runState.ExpeditionState.SelectedLocationIndex;

            // For example, if the session lists bandit_camp at 0 and orc_camp at 1, the map holds
            // bandit_camp→0 and orc_camp→1, and the abandoned_tower view gets -1 with
            // hasLocationData false.
            Dictionary<string, int> locationIdToSessionIndex = BuildSessionIndexMap(runState.ExpeditionState);

            for (int i = 0; i < _locationViews.Count; i++)
            {
                ExpeditionLocationButtonView view = _locationViews[i];
                if (view == null)
                    continue;

                // Pool data is fetched even for locations absent from the session; the view
                // receives it together with hasLocationData false.
                LocationData locationData = FindLocationData(view.LocationId);
                int sessionIndex = locationIdToSessionIndex.ContainsKey(view.LocationId) ? locationIdToSessionIndex[view.LocationId] : -1;
                // A view is marked selected only when its location is in the session and its index
                // equals the synced selection.
                bool selected = sessionIndex >= 0 && sessionIndex == _selectedSessionIndex;
                bool hasLocationData = sessionIndex >= 0;
                string enemySummary = _enemySummaries.ContainsKey(view.LocationId) ? _enemySummaries[view.LocationId] : "Enemies: ?";

                view.BindLocation(locationData, sessionIndex, enemySummary, selected, hasLocationData);
            }

            // Begin requires both a selection and the expedition manager's approval for that
            // index; otherwise the button is disabled and relabelled.
            bool canBegin = _selectedSessionIndex >= 0 &&
                            _gameManager.ExpeditionManager.CanStartExpeditionAtSessionIndex(_selectedSessionIndex);

            if (_beginExpeditionButton != null)
                _beginExpeditionButton.interactable = canBegin;

            if (_beginExpeditionLabel != null)
                _beginExpeditionLabel.text = canBegin ? "Begin Expedition" : "Choose a Dungeon";
        }

        /// <summary>
        /// Maps each location id to its position in the current session list, skipping null entries
        /// and blank ids. Duplicate ids keep the last index. The map is empty when there is no
        /// active session.
        /// </summary>
        private Dictionary<string, int> BuildSessionIndexMap(RuntimeExpeditionState expeditionState)
        {
            Dictionary<string, int> map = new Dictionary<string, int>();

            if (expeditionState == null || !expeditionState.HasActiveSession)
                return map;

            for (int i = 0; i < expeditionState.CurrentSessionLocations.Count; i++)
            {
                RuntimeLocationState locationState = expeditionState.CurrentSessionLocations[i];
                if (locationState == null || locationState.LocationData == null)
                    continue;

                if (string.IsNullOrWhiteSpace(locationState.LocationData.Id))
                    continue;

                map[locationState.LocationData.Id] = i;
            }

            return map;
        }

        /// <summary>
        /// Performs a linear, case-insensitive search of the run config's location pool; it returns
        /// null if the manager, config or pool is missing, or if no id matches.
        /// </summary>
        private LocationData FindLocationData(string locationId)
        {
            if (_gameManager == null || _gameManager.RunConfig == null || _gameManager.RunConfig.ExpeditionLocationPool == null)
                return null;

            for (int i = 0; i < _gameManager.RunConfig.ExpeditionLocationPool.Length; i++)
            {
                LocationData locationData = _gameManager.RunConfig.ExpeditionLocationPool[i];
                if (locationData == null)
                    continue;

                if (string.Equals(locationData.Id, locationId, StringComparison.OrdinalIgnoreCase))
                    return locationData;
            }

            return null;
        }

        /// <summary>
        /// Both run start and run state changes go to the same handler.
        /// </summary>
        private void SubscribeToGameManager()
        {
            if (_subscribed || _gameManager == null)
                return;

            _gameManager.OnRunStarted += HandleRunStateChanged;
            _gameManager.OnRunStateChanged += HandleRunStateChanged;
            _subscribed = true;
        }

        private void UnsubscribeFromGameManager()
        {
            // A destroyed game manager takes its handlers with it, so the flag is cleared and a
            // later subscribe reaches the next manager.
            if (!_subscribed || _gameManager == null)
            {
                _subscribed = false;
                return;
            }

            _gameManager.OnRunStarted -= HandleRunStateChanged;
            _gameManager.OnRunStateChanged -= HandleRunStateChanged;
            _subscribed = false;
        }

        /// <summary>
        /// Regenerates a session if the current one was cleared, then redraws; OnRecallPartyClicked
        /// unsubscribes first to avoid exactly this regeneration.
        /// </summary>
        private void HandleRunStateChanged()
        {
            EnsureSessionExistsIfPossible();
            RefreshView();
        }

        /// <summary>
        /// Prefers the singleton Instance and falls back to a scene search; the result can still be
        /// null, and every caller checks for that.
        /// </summary>
        private void TryResolveGameManager()
        {
            if (_gameManager != null)
                return;

            _gameManager = GameManager.Instance != null
                ? GameManager.Instance
                : FindFirstObjectByType<GameManager>();
        }

        /// <summary>
        /// Holds the scene object names for one location, consumed only by BuildLocationViews.
        /// </summary>
        [Serializable]
        private struct LocationBindingDefinition
        {
            public string LocationId;
            public string ButtonName;
            public string TitleTextName;
            public string DangerTextName;
            public string RewardTextName;
            public string EnemiesTextName;

            public LocationBindingDefinition(
                string locationId,
                string buttonName,
                string titleTextName,
                string dangerTextName,
                string rewardTextName,
                string enemiesTextName)
            {
                LocationId = locationId;
                ButtonName = buttonName;
                TitleTextName = titleTextName;
                DangerTextName = dangerTextName;
                RewardTextName = rewardTextName;
                EnemiesTextName = enemiesTextName;
            }
        }
    }
}
