/*
 * Draws a draggable debug window that lets a developer drive a running game through the
 * GameManager and read back a text dump of its run state. Each button in DrawWindowContents calls
 * a small helper that returns early without a manager, calls one manager method, logs the outcome
 * and rebuilds the cached state text. That text is rebuilt only after such actions or when the
 * manager raises one of the subscribed events, while the power line is queried on every GUI pass.
 * The manager comes from the inspector or a scene lookup, and the event subscriptions are added in
 * OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace KingReborn
{
    public class DevDebugOverlay : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GameManager _gameManager;

        [Header("General")]
        [SerializeField] private bool _isVisible = true;
        /// <summary>
        /// Read through the Input System keyboard, so the key only works while a Keyboard device
        /// exists; without one the overlay keeps its current visibility.
        /// </summary>
        [SerializeField] private Key _toggleKey = Key.F3;

        [Header("Window")]
        [SerializeField] private float _windowX = 16f;
        [SerializeField] private float _windowY = 16f;
        [SerializeField] private float _windowWidth = 640f;
        [SerializeField] private float _windowHeight = 1020f;

        [Header("State View")]
        [SerializeField] private float _stateViewHeight = 450f;

        [Header("Test Buildings")]
        [SerializeField] private BuildingData _farmData;
        [SerializeField] private BuildingData _lumberMillData;
        [SerializeField] private BuildingData _quarryData;

        [Header("Test Units")]
        [SerializeField] private UnitData _militiaData;
        [SerializeField] private UnitData _swordsmanData;
        [SerializeField] private UnitData _shieldmanData;
        [SerializeField] private UnitData _archerData;

        private Rect _windowRect;
        private bool _stylesInitialized;
        /// <summary>
        /// Separate offsets for the whole window content and for the nested state view, so
        /// scrolling one does not move the other between frames.
        /// </summary>
        private Vector2 _overlayScrollPosition;
        private Vector2 _stateScrollPosition;

        private GUIStyle _windowStyle;
        private GUIStyle _sectionStyle;
        private GUIStyle _labelStyle;
        private GUIStyle _buttonStyle;
        private GUIStyle _stateBoxStyle;

        /// <summary>
        /// Shown only until the first refresh; OnEnable rebuilds it right away, and a missing
        /// manager or run state replaces it with "Run state is null.".
        /// </summary>
        private string _cachedRunStateText = "Run state is not initialized.";

        /// <summary>
        /// Unity calls this in the editor when the component is added or reset, so the manager
        /// field is pre-filled from the scene without manual wiring.
        /// </summary>
        private void Reset()
        {
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }
        }

        private void Awake()
        {
            // The rect is built only once here, so the window keeps its dragged position across
            // OnEnable and OnDisable cycles.
            _windowRect = new Rect(_windowX, _windowY, _windowWidth, _windowHeight);
        }

        private void OnEnable()
        {
            // Order matters: the manager must be resolved before subscribing, and the text is
            // refreshed last so it reflects the state at the moment of enabling.
            TryResolveGameManager();
            SubscribeToGameManagerEvents();
            RefreshCachedRunState();
        }

        private void OnDisable()
        {
            // Removes handlers from whichever manager the field holds now, so the reference should
            // not be swapped while the component is enabled or the old manager keeps these
            // handlers.
            UnsubscribeFromGameManagerEvents();
        }

        private void Update()
        {
            // wasPressedThisFrame is true for a single frame only, so holding the key toggles once
            // rather than flickering.
            if (WasTogglePressed())
            {
                _isVisible = !_isVisible;
            }

            // Retries the lookup every frame while no manager is found, for example when the
            // manager is created after this component, then subscribes and shows its state.
            if (_gameManager == null)
            {
                TryResolveGameManager();
                SubscribeToGameManagerEvents();
                RefreshCachedRunState();
            }
        }

        private void OnGUI()
        {
            // OnGUI runs several times per frame (layout, repaint and input events), so everything
            // below must stay cheap; the heavy state text is cached elsewhere.
            if (!_isVisible)
            {
                return;
            }

            if (!ShouldDrawInCurrentScene())
            {
                return;
            }

            // Styles copy from GUI.skin, which can only be read inside OnGUI, so creation is
            // deferred to here rather than Awake.
            EnsureStyles();
            // The instance ID gives each overlay its own window id, and the returned rect is
            // stored so that drags persist into the next pass.
            _windowRect = GUI.Window(GetInstanceID(), _windowRect, DrawWindowContents, "KINGREBORN DEBUG", _windowStyle);
        }

        private void DrawWindowContents(int windowId)
        {
            if (_gameManager == null)
            {
                // Even without a manager the title strip stays draggable, so the window can be
                // moved out of the way.
                GUILayout.Label("GameManager not found.", _labelStyle);
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
                return;
            }

            // Opens the outer scroll view for the whole content; it is closed at the very end,
            // after the nested state view, and the pairs must stay balanced on every path.
            _overlayScrollPosition = GUILayout.BeginScrollView(_overlayScrollPosition);

            GUILayout.Space(4f);

            GUILayout.Label("Run Controls", _sectionStyle);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Start New Run", _buttonStyle, GUILayout.Height(30f)))
            {
                // Refreshing right after the call keeps the panel current even if the manager
                // raises no event for this action.
                _gameManager.StartNewRun();
                RefreshCachedRunState();
            }

            if (GUILayout.Button("Print State", _buttonStyle, GUILayout.Height(30f)))
            {
                PrintRunStateToConsole();
            }
            GUILayout.EndHorizontal();

            if (GUILayout.Button("End Turn", _buttonStyle, GUILayout.Height(34f)))
            {
                _gameManager.TurnManager.EndTurn();
                RefreshCachedRunState();
            }

            GUILayout.Space(10f);

            GUILayout.Label("Inheritance", _sectionStyle);
            if (GUILayout.Button("Simulate King Death", _buttonStyle, GUILayout.Height(34f)))
            {
                SimulateKingDeath();
            }

            GUILayout.Space(10f);

            GUILayout.Label("Victory / Defeat", _sectionStyle);
            // Queried live on each GUI pass rather than taken from the cached text, so this line
            // can be newer than the dump below.
            GUILayout.Label($"Current Power: {GetCurrentPowerSafe()} / Required: {GetRequiredPowerSafe()}", _labelStyle);
            if (GUILayout.Button("Resolve End Of Run Now", _buttonStyle, GUILayout.Height(34f)))
            {
                ResolveEndgameNow();
            }

            GUILayout.Space(10f);

            GUILayout.Label("Resources", _sectionStyle);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+100 Gold", _buttonStyle, GUILayout.Height(34f)))
            {
                AddSingleResource(ResourceType.Gold, 100);
            }

            if (GUILayout.Button("+100 Wood", _buttonStyle, GUILayout.Height(34f)))
            {
                AddSingleResource(ResourceType.Wood, 100);
            }

            if (GUILayout.Button("+100 Stone", _buttonStyle, GUILayout.Height(34f)))
            {
                AddSingleResource(ResourceType.Stone, 100);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+100 Iron", _buttonStyle, GUILayout.Height(34f)))
            {
                AddSingleResource(ResourceType.Iron, 100);
            }

            if (GUILayout.Button("+100 Food", _buttonStyle, GUILayout.Height(34f)))
            {
                AddSingleResource(ResourceType.Food, 100);
            }

            if (GUILayout.Button("+All x100", _buttonStyle, GUILayout.Height(34f)))
            {
                AddAllResources(100);
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);

            GUILayout.Label("Build Actions", _sectionStyle);
            GUILayout.BeginHorizontal();
            // Slot indices are fixed per button: farm to 0, lumber to 1, quarry to 2, and the
            // upgrade row targets the same three slots.
            if (GUILayout.Button("Build Farm\nSlot 0", _buttonStyle, GUILayout.Height(44f)))
            {
                TryBuild(0, _farmData);
            }

            if (GUILayout.Button("Build Lumber\nSlot 1", _buttonStyle, GUILayout.Height(44f)))
            {
                TryBuild(1, _lumberMillData);
            }

            if (GUILayout.Button("Build Quarry\nSlot 2", _buttonStyle, GUILayout.Height(44f)))
            {
                TryBuild(2, _quarryData);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Upgrade\nSlot 0", _buttonStyle, GUILayout.Height(40f)))
            {
                TryUpgrade(0);
            }

            if (GUILayout.Button("Upgrade\nSlot 1", _buttonStyle, GUILayout.Height(40f)))
            {
                TryUpgrade(1);
            }

            if (GUILayout.Button("Upgrade\nSlot 2", _buttonStyle, GUILayout.Height(40f)))
            {
                TryUpgrade(2);
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);

            GUILayout.Label("Army Hire", _sectionStyle);
            GUILayout.BeginHorizontal();
            // Militia hire in groups of 3 while the other units hire in groups of 2; each click is
            // one TryHire call with that count.
            if (GUILayout.Button("Hire\nMilitia x3", _buttonStyle, GUILayout.Height(44f)))
            {
                TryHire(_militiaData, 3);
            }

            if (GUILayout.Button("Hire\nSwordsman x2", _buttonStyle, GUILayout.Height(44f)))
            {
                TryHire(_swordsmanData, 2);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Hire\nShieldman x2", _buttonStyle, GUILayout.Height(44f)))
            {
                TryHire(_shieldmanData, 2);
            }

            if (GUILayout.Button("Hire\nArcher x2", _buttonStyle, GUILayout.Height(44f)))
            {
                TryHire(_archerData, 2);
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);

            GUILayout.Label("Expedition Assignment", _sectionStyle);
            GUILayout.BeginHorizontal();
            // Each send or return click moves exactly one unit of the given type between garrison
            // and expedition through ArmyManager.
            if (GUILayout.Button("Send 1\nSwordsman", _buttonStyle, GUILayout.Height(44f)))
            {
                TrySendToExpedition(_swordsmanData, 1);
            }

            if (GUILayout.Button("Send 1\nShieldman", _buttonStyle, GUILayout.Height(44f)))
            {
                TrySendToExpedition(_shieldmanData, 1);
            }

            if (GUILayout.Button("Send 1\nArcher", _buttonStyle, GUILayout.Height(44f)))
            {
                TrySendToExpedition(_archerData, 1);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Return 1\nArcher", _buttonStyle, GUILayout.Height(40f)))
            {
                TryReturnToGarrison(_archerData, 1);
            }

            if (GUILayout.Button("Return All\nExpedition", _buttonStyle, GUILayout.Height(40f)))
            {
                ReturnAllExpedition();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);

            GUILayout.Label("Expedition Session", _sectionStyle);
            if (GUILayout.Button("Generate New Expedition Map", _buttonStyle, GUILayout.Height(38f)))
            {
                GenerateNewExpeditionSession();
            }

            // Draws one button per generated location, or a status label when there is no session
            // or a battle is pending.
            DrawSessionLocationButtons();

            GUILayout.Space(10f);

            GUILayout.Label("Live Run State", _sectionStyle);
            // The box expands to its text, and with word wrap off in its style, long lines scroll
            // sideways inside this view instead of wrapping.
            _stateScrollPosition = GUILayout.BeginScrollView(_stateScrollPosition, GUILayout.Height(_stateViewHeight));
            GUILayout.Box(_cachedRunStateText, _stateBoxStyle, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
            GUILayout.EndScrollView();

            GUILayout.Space(4f);
            GUILayout.Label($"Toggle overlay: {_toggleKey}", _labelStyle);

            // Closes the outer scroll view opened at the top; it must come after the inner
            // EndScrollView so the nesting stays correct.
            GUILayout.EndScrollView();

            // Called last so the buttons drawn above receive clicks first; the 24-pixel strip
            // spans the title area, and the 10000 width covers any window width.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
        }

        private void DrawSessionLocationButtons()
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                return;
            }

            RuntimeExpeditionState expeditionState = _gameManager.CurrentRunState.ExpeditionState;

            // Without an active session there are no locations to list, so only a hint is drawn.
            if (!expeditionState.HasActiveSession)
            {
                GUILayout.Label("No active expedition session. Generate one first.", _labelStyle);
                return;
            }

            // A pending battle blocks starting another location, so the buttons are hidden until
            // it is resolved.
            if (expeditionState.HasPendingBattle)
            {
                GUILayout.Label("Pending battle exists. BattleScene should already be loaded.", _labelStyle);
                return;
            }

            GUILayout.Label("Generated Points:", _labelStyle);

            // Stays -1 unless a button was clicked in this GUI event, since GUILayout.Button
            // returns true only on the click.
            int selectedSessionIndex = -1;

            for (int i = 0; i < expeditionState.CurrentSessionLocations.Count; i++)
            {
                RuntimeLocationState sessionLocation = expeditionState.CurrentSessionLocations[i];
                // Null entries are skipped but the loop index still counts them, so labels and the
                // index passed on match the list position; with entry 1 null, the buttons read [0]
                // and [2], and the second sends 2.
                if (sessionLocation == null || sessionLocation.LocationData == null)
                {
                    continue;
                }

                string buttonText = $"Go To [{i}] {sessionLocation.LocationData.DisplayName} " +
                                    $"({sessionLocation.LocationData.ResolutionType})";

                if (GUILayout.Button(buttonText, _buttonStyle, GUILayout.Height(34f)))
                {
                    selectedSessionIndex = i;
                }
            }

            // Starting is deferred until every button is drawn, so the controls laid out in this
            // event stay the same even if the start changes the session list.
            if (selectedSessionIndex >= 0)
            {
                StartExpeditionAtIndex(selectedSessionIndex);
            }
        }

        private void TryBuild(int slotIndex, BuildingData buildingData)
        {
            // Every action helper follows this pattern: return quietly on missing inputs, call one
            // manager method, log success or failure, then rebuild the cached text.
            if (_gameManager == null || buildingData == null)
            {
                return;
            }

            bool success = _gameManager.KingdomManager.TryBuildBuilding(slotIndex, buildingData);
            Debug.Log(success
                ? $"[DevDebugOverlay] Built {buildingData.DisplayName} in slot {slotIndex}."
                : $"[DevDebugOverlay] Failed to build {buildingData.DisplayName} in slot {slotIndex}.");

            RefreshCachedRunState();
        }

        private void TryUpgrade(int slotIndex)
        {
            if (_gameManager == null)
            {
                return;
            }

            bool success = _gameManager.KingdomManager.TryUpgradeBuilding(slotIndex);
            Debug.Log(success
                ? $"[DevDebugOverlay] Upgraded slot {slotIndex}."
                : $"[DevDebugOverlay] Failed to upgrade slot {slotIndex}.");

            RefreshCachedRunState();
        }

        private void TryHire(UnitData unitData, int count)
        {
            if (_gameManager == null || unitData == null)
            {
                return;
            }

            bool success = _gameManager.ArmyManager.TryHireUnit(unitData, count);
            Debug.Log(success
                ? $"[DevDebugOverlay] Hired {count} x {unitData.DisplayName}."
                : $"[DevDebugOverlay] Failed to hire {count} x {unitData.DisplayName}.");

            RefreshCachedRunState();
        }

        private void TrySendToExpedition(UnitData unitData, int count)
        {
            if (_gameManager == null || unitData == null)
            {
                return;
            }

            bool success = _gameManager.ArmyManager.TryAssignToExpedition(unitData, count);
            Debug.Log(success
                ? $"[DevDebugOverlay] Sent {count} x {unitData.DisplayName} to expedition."
                : $"[DevDebugOverlay] Failed to send {count} x {unitData.DisplayName} to expedition.");

            RefreshCachedRunState();
        }

        private void TryReturnToGarrison(UnitData unitData, int count)
        {
            if (_gameManager == null || unitData == null)
            {
                return;
            }

            bool success = _gameManager.ArmyManager.TryReturnToGarrison(unitData, count);
            Debug.Log(success
                ? $"[DevDebugOverlay] Returned {count} x {unitData.DisplayName} to garrison."
                : $"[DevDebugOverlay] Failed to return {count} x {unitData.DisplayName} to garrison.");

            RefreshCachedRunState();
        }

        private void ReturnAllExpedition()
        {
            if (_gameManager == null)
            {
                return;
            }

            // No result is returned by this call, so unlike the other helpers nothing is logged
            // here.
            _gameManager.ArmyManager.ReturnAllExpeditionToGarrison();
            RefreshCachedRunState();
        }

        private void GenerateNewExpeditionSession()
        {
            if (_gameManager == null)
            {
                return;
            }

            bool success = _gameManager.ExpeditionManager.GenerateNewExpeditionSession();
            Debug.Log(success
                ? "[DevDebugOverlay] New expedition session generated."
                : "[DevDebugOverlay] Failed to generate expedition session.");

            RefreshCachedRunState();
        }

        private void StartExpeditionAtIndex(int sessionIndex)
        {
            if (_gameManager == null)
            {
                return;
            }

            bool success = _gameManager.ExpeditionManager.StartExpeditionAtSessionIndex(sessionIndex);
            Debug.Log(success
                ? $"[DevDebugOverlay] Started expedition at session index {sessionIndex}."
                : $"[DevDebugOverlay] Failed to start expedition at session index {sessionIndex}.");

            RefreshCachedRunState();
        }

        private void SimulateKingDeath()
        {
            if (_gameManager == null)
            {
                return;
            }

            bool success = _gameManager.InheritanceManager.DebugTriggerInheritance();
            Debug.Log(success
                ? "[DevDebugOverlay] Inheritance applied."
                : "[DevDebugOverlay] Failed to apply inheritance.");

            RefreshCachedRunState();
        }

        private void ResolveEndgameNow()
        {
            if (_gameManager == null)
            {
                return;
            }

            bool success = _gameManager.VictoryDefeatManager.DebugResolveEndgameNow();
            Debug.Log(success
                ? "[DevDebugOverlay] Endgame resolved."
                : "[DevDebugOverlay] Failed to resolve endgame.");

            RefreshCachedRunState();
        }

        private void AddSingleResource(ResourceType resourceType, int amount)
        {
            if (_gameManager == null)
            {
                return;
            }

            // A single entry is wrapped in an array so the same AddResources call serves both the
            // one-resource buttons and the add-all button.
            ResourceAmount[] resources = new ResourceAmount[]
            {
                new ResourceAmount
                {
                    Type = resourceType,
                    Amount = amount
                }
            };

            _gameManager.AddResources(resources, true);
            Debug.Log($"[DevDebugOverlay] Added {amount} {resourceType}.");
            RefreshCachedRunState();
        }

        private void AddAllResources(int amount)
        {
            if (_gameManager == null)
            {
                return;
            }

            ResourceAmount[] resources = new ResourceAmount[]
            {
                new ResourceAmount { Type = ResourceType.Gold, Amount = amount },
                new ResourceAmount { Type = ResourceType.Wood, Amount = amount },
                new ResourceAmount { Type = ResourceType.Stone, Amount = amount },
                new ResourceAmount { Type = ResourceType.Iron, Amount = amount },
                new ResourceAmount { Type = ResourceType.Food, Amount = amount }
            };

            _gameManager.AddResources(resources, true);
            Debug.Log($"[DevDebugOverlay] Added {amount} to all resources.");
            RefreshCachedRunState();
        }

        private int GetCurrentPowerSafe()
        {
            // Returns 0 when the manager or its victory manager is missing, so the label and dump
            // show 0 instead of throwing during GUI drawing.
            if (_gameManager == null || _gameManager.VictoryDefeatManager == null)
            {
                return 0;
            }

            return _gameManager.VictoryDefeatManager.GetCurrentKingdomPower();
        }

        private int GetRequiredPowerSafe()
        {
            if (_gameManager == null || _gameManager.VictoryDefeatManager == null)
            {
                return 0;
            }

            return _gameManager.VictoryDefeatManager.GetRequiredKingdomPower();
        }

        /// <summary>
        /// Builds the whole multi-section dump at once and stores it, so OnGUI only draws a string
        /// instead of walking the run state on every pass.
        /// </summary>
        private void RefreshCachedRunState()
        {
            if (_gameManager == null || _gameManager.CurrentRunState == null)
            {
                _cachedRunStateText = "Run state is null.";
                return;
            }

            GameRunState runState = _gameManager.CurrentRunState;
            // The initial capacity of 6000 characters only presizes the buffer; a longer dump
            // still grows it.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(6000);

            // For example, turn 3 of 20 is written as "Turn: 3/20".
            sb.AppendLine($"Turn: {runState.CurrentTurn}/{runState.MaxTurns}");
            sb.AppendLine($"Remaining Turns: {runState.RemainingTurns}");
            sb.AppendLine($"Run Ended By Turns: {runState.HasRunEnded}");
            sb.AppendLine($"Run Result: {runState.RunEndState}");
            sb.AppendLine($"Kingdom Power: {GetCurrentPowerSafe()} / {GetRequiredPowerSafe()}");
            sb.AppendLine($"Run End Summary: {runState.RunEndSummary}");
            sb.AppendLine();

            AppendKingBlock(sb, "Current King", runState.CurrentKing);
            sb.AppendLine();
            AppendKingBlock(sb, "Heir", runState.HeirKing);
            sb.AppendLine();

            sb.AppendLine("Resources:");
            for (int i = 0; i < runState.Resources.All.Count; i++)
            {
                ResourceStack stack = runState.Resources.All[i];
                sb.AppendLine($"- {stack.Type}: {stack.Amount}");
            }

            sb.AppendLine();
            sb.AppendLine("Building Slots:");
            for (int i = 0; i < runState.BuildingSlots.Count; i++)
            {
                RuntimeBuildingSlotState slot = runState.BuildingSlots[i];
                // A slot with no building prints "Current: Empty" alongside its level, for example
                // "[0] <slotId> | Allowed: <type> | Current: Empty | Level: <n>".
                string currentBuilding = slot.CurrentBuildingData != null ? slot.CurrentBuildingData.DisplayName : "Empty";
                sb.AppendLine($"[{i}] {slot.SlotId} | Allowed: {slot.AllowedBuildingType} | Current: {currentBuilding} | Level: {slot.CurrentLevel}");
            }

            sb.AppendLine();
            sb.AppendLine("Army Rules:");
            sb.AppendLine($"- Minimum Guard: {runState.MinimumGuardUnitsRequired}");
            sb.AppendLine($"- Max Expedition Units: {runState.MaxExpeditionUnitCount}");
            sb.AppendLine($"- Max Expedition Weight: {runState.MaxExpeditionWeight}");

            sb.AppendLine();
            sb.AppendLine("Garrison:");
            sb.AppendLine($"- Total Units: {runState.GarrisonArmy.TotalUnitCount}");
            sb.AppendLine($"- Total Weight: {runState.GarrisonArmy.TotalWeight}");
            for (int i = 0; i < runState.GarrisonArmy.Stacks.Count; i++)
            {
                RuntimeUnitStack stack = runState.GarrisonArmy.Stacks[i];
                // Null stacks or stacks without unit data are left out, while the totals above
                // still come from the army object itself.
                if (stack != null && stack.UnitData != null)
                {
                    sb.AppendLine($"  - {stack.UnitData.DisplayName}: {stack.Count}");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Expedition Party:");
            sb.AppendLine($"- Total Units: {runState.ExpeditionArmy.TotalUnitCount}");
            sb.AppendLine($"- Total Weight: {runState.ExpeditionArmy.TotalWeight}");
            for (int i = 0; i < runState.ExpeditionArmy.Stacks.Count; i++)
            {
                RuntimeUnitStack stack = runState.ExpeditionArmy.Stacks[i];
                if (stack != null && stack.UnitData != null)
                {
                    sb.AppendLine($"  - {stack.UnitData.DisplayName}: {stack.Count}");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Expedition Session:");
            sb.AppendLine($"- Session Number: {runState.ExpeditionState.SessionNumber}");
            sb.AppendLine($"- Has Active Session: {runState.ExpeditionState.HasActiveSession}");
            sb.AppendLine($"- Selected Location Index: {runState.ExpeditionState.SelectedLocationIndex}");
            sb.AppendLine($"- Pending Battle Index: {runState.ExpeditionState.PendingBattleLocationIndex}");
            sb.AppendLine($"- Last Summary: {runState.ExpeditionState.LastExpeditionSummary}");

            // Lists locations by their position in the session list, so the bracketed index
            // matches the one used by the Go To buttons.
            for (int i = 0; i < runState.ExpeditionState.CurrentSessionLocations.Count; i++)
            {
                RuntimeLocationState location = runState.ExpeditionState.CurrentSessionLocations[i];
                if (location != null && location.LocationData != null)
                {
                    sb.AppendLine($"[{i}] {location.LocationData.DisplayName} | Type: {location.LocationData.LocationType} | Resolve: {location.LocationData.ResolutionType}");
                }
            }

            _cachedRunStateText = sb.ToString();
        }

        /// <summary>
        /// Writes the title line, then either "- None" for a missing king or one without identity,
        /// or the name followed by the trait list.
        /// </summary>
        private void AppendKingBlock(System.Text.StringBuilder sb, string title, RuntimeKing king)
        {
            sb.AppendLine(title + ":");

            if (king == null || !king.HasIdentity)
            {
                sb.AppendLine("- None");
                return;
            }

            sb.AppendLine($"- Name: {king.DisplayName}");
            sb.AppendLine("- Traits:");

            // Returns after the "None" line, so a king with no traits ends the block there.
            if (king.Traits == null || king.Traits.Count == 0)
            {
                sb.AppendLine("  - None");
                return;
            }

            // Null traits are skipped; a list of A, null and B writes only the A and B lines.
            for (int i = 0; i < king.Traits.Count; i++)
            {
                KingTraitData trait = king.Traits[i];
                if (trait != null)
                {
                    sb.AppendLine($"  - {trait.DisplayName}");
                }
            }
        }

        private void PrintRunStateToConsole()
        {
            // Rebuilds first so the console gets the current state rather than whatever text was
            // cached by the last event or action.
            RefreshCachedRunState();
            Debug.Log("===== RUN STATE =====\n" + _cachedRunStateText);
        }

        private void SubscribeToGameManagerEvents()
        {
            if (_gameManager == null)
            {
                return;
            }

            // The three parameterless events share one handler; OnRunEnded carries a result
            // argument and so needs its own handler.
            _gameManager.OnRunStarted += HandleRunStateChanged;
            _gameManager.OnRunStateChanged += HandleRunStateChanged;
            _gameManager.OnFinalTurnReached += HandleRunStateChanged;
            _gameManager.OnRunEnded += HandleEndgameResolved;
        }

        private void UnsubscribeFromGameManagerEvents()
        {
            if (_gameManager == null)
            {
                return;
            }

            // Must remove the same four handlers added in SubscribeToGameManagerEvents, or the
            // manager keeps calling back into a disabled overlay.
            _gameManager.OnRunStarted -= HandleRunStateChanged;
            _gameManager.OnRunStateChanged -= HandleRunStateChanged;
            _gameManager.OnFinalTurnReached -= HandleRunStateChanged;
            _gameManager.OnRunEnded -= HandleEndgameResolved;
        }

        private void HandleRunStateChanged()
        {
            RefreshCachedRunState();
        }

        /// <summary>
        /// The result argument is not read; the dump is rebuilt from CurrentRunState, which is
        /// expected to hold the end state.
        /// </summary>
        private void HandleEndgameResolved(EndgameResultData result)
        {
            RefreshCachedRunState();
        }

        private void TryResolveGameManager()
        {
            // Keeps an inspector-assigned manager and only searches the scene when the field is
            // empty.
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }
        }

        private bool WasTogglePressed()
        {
            // Keyboard.current is null when no keyboard is connected, so the toggle reports false
            // instead of throwing.
            if (Keyboard.current == null)
            {
                return false;
            }

            return Keyboard.current[_toggleKey].wasPressedThisFrame;
        }

        private bool ShouldDrawInCurrentScene()
        {
            return true;
        }

        private void EnsureStyles()
        {
            // The flag makes the style setup run once; later passes reuse the same GUIStyle
            // objects.
            if (_stylesInitialized)
            {
                return;
            }

            _windowStyle = new GUIStyle(GUI.skin.window);
            _windowStyle.fontSize = 13;
            // The 22-pixel top padding leaves room for the title, which matches the 24-pixel drag
            // strip set in DrawWindowContents.
            _windowStyle.padding = new RectOffset(10, 10, 22, 10);

            _sectionStyle = new GUIStyle(GUI.skin.label);
            _sectionStyle.fontSize = 13;
            _sectionStyle.fontStyle = FontStyle.Bold;

            _labelStyle = new GUIStyle(GUI.skin.label);
            _labelStyle.fontSize = 12;
            _labelStyle.wordWrap = true;

            _buttonStyle = new GUIStyle(GUI.skin.button);
            _buttonStyle.fontSize = 12;
            _buttonStyle.wordWrap = true;
            _buttonStyle.alignment = TextAnchor.MiddleCenter;

            _stateBoxStyle = new GUIStyle(GUI.skin.box);
            _stateBoxStyle.fontSize = 12;
            _stateBoxStyle.alignment = TextAnchor.UpperLeft;
            // Word wrap stays off here so each dump line keeps its own row and wider lines scroll
            // horizontally in the state view.
            _stateBoxStyle.wordWrap = false;
            _stateBoxStyle.richText = false;
            _stateBoxStyle.padding = new RectOffset(8, 8, 8, 8);

            _stylesInitialized = true;
        }
    }
}
