/*
 * Runs one game as a persistent singleton. On Awake it keeps the first instance across scene
 * loads, collects the six required manager components from its own GameObject, hands each a
 * reference back to itself and subscribes to endgame resolution. StartNewRun rebuilds the run
 * state from the config, resets the kingdom and inheritance managers and raises the start and
 * change events. The resource helpers route checks, spending and gains through the state's wallet,
 * with optional change notification. TurnManager calls HandleTurnEnded after each turn, and
 * reloading the run scene makes the expedition manager consume any pending battle result.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    public enum GameFlowState
    {
        MainMenu,
        Initializing,
        RunScene,
        BattleScene,
        InheritanceScene,
        Result
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(TurnManager))]
    [RequireComponent(typeof(KingdomManager))]
    [RequireComponent(typeof(ArmyManager))]
    [RequireComponent(typeof(ExpeditionManager))]
    [RequireComponent(typeof(InheritanceManager))]
    [RequireComponent(typeof(VictoryDefeatManager))]
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }
        /// <summary>
        /// Instance is cleared before the deferred Destroy, so a new GameManager created in the
        /// same frame passes the duplicate check in Awake instead of destroying itself.
        /// </summary>
        public static void DestroyInstance()
        {
            if (Instance == null)
                return;

            GameManager old = Instance;
            Instance = null;
            UnityEngine.Object.Destroy(old.gameObject);
        }

        [Header("Configuration")]
        [SerializeField] private GameRunConfig _runConfig;

        [SerializeField] private bool _autoStartRun = true;

        [Header("Runtime (debug only)")]
        [SerializeField] private GameRunState _currentRunState = new GameRunState();

        private TurnManager _turnManager;
        private KingdomManager _kingdomManager;
        private ArmyManager _armyManager;
        private ExpeditionManager _expeditionManager;
        private InheritanceManager _inheritanceManager;
        private VictoryDefeatManager _victoryDefeatManager;

        public GameRunConfig RunConfig => _runConfig;
        public GameRunState CurrentRunState => _currentRunState;

        public event Action OnRunStarted;
        public event Action OnRunStateChanged;
        public event Action OnFinalTurnReached;
        public event Action<EndgameResultData> OnRunEnded;

        public TurnManager TurnManager => _turnManager;
        public KingdomManager KingdomManager => _kingdomManager;
        public ArmyManager ArmyManager => _armyManager;
        public ExpeditionManager ExpeditionManager => _expeditionManager;
        public InheritanceManager InheritanceManager => _inheritanceManager;
        public VictoryDefeatManager VictoryDefeatManager => _victoryDefeatManager;

        private void OnEnable()
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
        }

        /// <summary>
        /// The singleton slot is cleared only when this object owns it, so destroying a rejected
        /// duplicate leaves the live instance registered.
        /// </summary>
        private void OnDestroy()
        {
            if (_victoryDefeatManager != null)
            {
                _victoryDefeatManager.OnEndgameResolved -= HandleEndgameResolved;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Awake()
        {
            // A duplicate returns before any wiring, so its managers are never initialized and its
            // OnDestroy finds no subscription to remove.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            _turnManager = GetComponent<TurnManager>();
            _kingdomManager = GetComponent<KingdomManager>();
            _armyManager = GetComponent<ArmyManager>();
            _expeditionManager = GetComponent<ExpeditionManager>();
            _inheritanceManager = GetComponent<InheritanceManager>();
            _victoryDefeatManager = GetComponent<VictoryDefeatManager>();

            // Every manager gets its back-reference in Awake, before Start can auto-start a run
            // that calls into them.
            _turnManager.Initialize(this);
            _kingdomManager.Initialize(this);
            _armyManager.Initialize(this);
            _expeditionManager.Initialize(this);
            _inheritanceManager.Initialize(this);
            _victoryDefeatManager.Initialize(this);
            _victoryDefeatManager.OnEndgameResolved += HandleEndgameResolved;
        }

        /// <summary>
        /// Start runs after all Awake calls, so every manager is initialized before the automatic
        /// run begins.
        /// </summary>
        private void Start()
        {
            if (_autoStartRun)
            {
                StartNewRun();
            }
        }

        [ContextMenu("Debug/Start New Run")]
        public void StartNewRun()
        {
            // Without a config the call does nothing, and the previous state and event listeners
            // are left untouched.
            if (_runConfig == null)
            {
                Debug.LogError("[GameManager] RunConfig is not assigned.");
                return;
            }

            // Order matters: the new state exists and is initialized before the managers reset and
            // before OnRunStarted and OnRunStateChanged fire, so listeners read the new run.
            _currentRunState = new GameRunState();
            _currentRunState.Initialize(_runConfig);

            _kingdomManager.InitializeNewRun();
            _inheritanceManager.InitializeNewRun();

            OnRunStarted?.Invoke();
            NotifyRunStateChanged();

            Debug.Log("[GameManager] New run started.");
        }

        /// <summary>
        /// Swapping the config alone keeps the current run; it also changes which scene name
        /// HandleSceneLoaded treats as the run scene.
        /// </summary>
        public void ConfigureRunForRuntime(GameRunConfig config, bool startNewRunImmediately = false)
        {
            _runConfig = config;

            if (startNewRunImmediately)
            {
                StartNewRun();
            }
        }

        public void NotifyRunStateChanged()
        {
            OnRunStateChanged?.Invoke();
        }

        public bool HasEnoughResources(ResourceAmount[] costs)
        {
            if (_currentRunState == null)
                return false;

            return _currentRunState.Resources.CanAfford(costs);
        }

        /// <summary>
        /// Notification is off by default; a caller that leaves it off must call
        /// NotifyRunStateChanged itself for listeners to refresh.
        /// </summary>
        public bool TrySpendResources(ResourceAmount[] costs, bool notify = false)
        {
            if (_currentRunState == null)
                return false;

            // Spend is all-or-nothing: it checks the whole cost list first and deducts nothing if
            // any entry is unaffordable.
            bool success = _currentRunState.Resources.Spend(costs);

            if (success && notify)
            {
                NotifyRunStateChanged();
            }

            return success;
        }

        public void AddResources(ResourceAmount[] gains, bool notify = false)
        {
            if (_currentRunState == null)
                return;

            // Gains pass through the wallet's Add, so zero or negative amounts are ignored rather
            // than subtracted.
            _currentRunState.Resources.Apply(gains);

            if (notify)
            {
                NotifyRunStateChanged();
            }
        }

        internal void HandleTurnEnded()
        {
            if (_currentRunState == null)
                return;

            // TurnManager checks this after advancing the turn. On the final turn, the endgame is
            // resolved and OnFinalTurnReached fires in place of the usual change notification.
            if (_currentRunState.HasRunEnded)
            {
                _victoryDefeatManager.TryResolveEndgame();
                OnFinalTurnReached?.Invoke();
                return;
            }

            NotifyRunStateChanged();
        }

        private void HandleSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (_runConfig == null)
                return;

            // The match uses the exact scene name from the config, so a renamed scene stops
            // pending battle results from being consumed.
            if (scene.name == _runConfig.RunSceneName)
            {
                _expeditionManager.TryConsumePendingBattleResultFromContext();
            }
        }

        private void HandleEndgameResolved(EndgameResultData result)
        {
            OnRunEnded?.Invoke(result);
        }
    }
}
