/*
 * Drives a four-card expedition picker. It rolls four ExpeditionCard values from the current run
 * state, writes their texts into fixed inspector slots, tracks the clicked card and, when the
 * battle button is pressed, hands that card's data to the battle scene. Start wires the buttons,
 * subscribes to the GameManager's run-state event and generates the first set; later events
 * regenerate only when the turn number has changed. Each generation clears the selection and
 * disables the battle button, so a choice never carries over to new cards. Cards are addressed by
 * index 0 to 3, which switch statements map onto the numbered fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    /// <summary>
    /// Генерирует 4 экспедиционные карточки и управляет выбором + переходом в бой.
    ///
    /// НАСТРОЙКА В ИНСПЕКТОРЕ:
    /// Создайте 4 дочерних объекта (каждая карточка), каждый со своими:
    ///   - Text (TMP): LocationText0..3, DangerText0..3, RewardText0..3
    ///   - Image (фон): CardHighlight0..3 — подсветка выбранной карточки
    ///   - Корневой GameObject: CardPanel0..3
    ///
    /// Создайте кнопку "В бой" → подключите к GoToBattleButton.
    ///
    /// ЛОГИКА:
    /// 1. Игрок кликает на карточку → она выделяется (подсветка)
    /// 2. Кнопка "В бой" активна только когда выбрана карточка
    /// 3. По нажатию загружается BattleScene, в BattleInputData передается
    ///    локация/опасность/награды/юниты из выбранной карточки
    /// </summary>
    public class ExpeditionGenerator : MonoBehaviour
    {
        // ==================== 4 ПАНЕЛИ КАРТОЧЕК ====================
        [Header("Панели 4-х карточек (подключить корневой объект каждой карточки)")]
        public GameObject CardPanel0;
        public GameObject CardPanel1;
        public GameObject CardPanel2;
        public GameObject CardPanel3;

        // ==================== ТЕКСТЫ ЛОКАЦИИ ====================
        [Header("Тексты ЛОКАЦИИ (один TMP_Text на каждую карточку)")]
        public TMP_Text LocationText0;
        public TMP_Text LocationText1;
        public TMP_Text LocationText2;
        public TMP_Text LocationText3;

        // ==================== ТЕКСТЫ ОПАСНОСТИ ====================
        [Header("Тексты ОПАСНОСТИ (один TMP_Text на каждую карточку)")]
        public TMP_Text DangerText0;
        public TMP_Text DangerText1;
        public TMP_Text DangerText2;
        public TMP_Text DangerText3;

        // ==================== ТЕКСТЫ НАГРАДЫ ====================
        [Header("Тексты НАГРАДЫ (один TMP_Text на каждую карточку)")]
        public TMP_Text RewardText0;
        public TMP_Text RewardText1;
        public TMP_Text RewardText2;
        public TMP_Text RewardText3;

        // ==================== КНОПКИ ВЫБОРА КАРТОЧЕК ====================
        [Header("Кнопки выбора карточки (по одной на каждую)")]
        public Button CardButton0;
        public Button CardButton1;
        public Button CardButton2;
        public Button CardButton3;

        // ==================== ПОДСВЕТКА ВЫБРАННОЙ КАРТОЧКИ ====================
        [Header("Подсветка выбранной карточки (Image на фоне каждой карточки)")]
        public Image CardHighlight0;
        public Image CardHighlight1;
        public Image CardHighlight2;
        public Image CardHighlight3;

        // ==================== КНОПКА 'В БОЙ' (одна) ====================
        [Header("Кнопка 'В бой' (одна общая)")]
        public Button GoToBattleButton;

        // ==================== НАСТРОЙКИ ====================
        [Header("Имя сцены боя")]
        [SerializeField] private string _battleSceneName = "BattleScene";

        [Header("Цвет подсветки")]
        public Color SelectedColor = new Color(1f, 0.85f, 0f, 0.3f); // желтый полупрозрачный
        /// <summary>
        /// With alpha 0, unselected highlight images are fully transparent, so only the selected
        /// card's tint (alpha 0.3) is visible.
        /// </summary>
        public Color UnselectedColor = new Color(1f, 1f, 1f, 0f);     // прозрачный

        // ==================== ВНУТРЕННЕЕ СОСТОЯНИЕ ====================
        private int _selectedCardIndex = -1; // -1 = ничего не выбрано
        /// <summary>
        /// The turn the current cards were built for. It stays -1 until the first successful
        /// generation; HandleRunStateChanged compares against it so that changes within one turn do
        /// not reroll the cards.
        /// </summary>
        private int _lastGeneratedTurn = -1;

        [Header("Сгенерированные карточки (только для чтения)")]
        public ExpeditionCard Card0;
        public ExpeditionCard Card1;
        public ExpeditionCard Card2;
        public ExpeditionCard Card3;

        // ==================== ЖИЗНЕННЫЙ ЦИКЛ ====================

        private void Start()
        {
            // WireButtons runs first so the battle button starts disabled. If GameManager.Instance
            // is null here, nothing is subscribed and GenerateAllCards only logs, leaving all four
            // cards null.
            WireButtons();
            if (GameManager.Instance != null)
                GameManager.Instance.OnRunStateChanged += HandleRunStateChanged;
            GenerateAllCards();
        }

        private void OnDestroy()
        {
            // Removes the handler added in Start, so the GameManager's event no longer calls into
            // this destroyed component.
            if (GameManager.Instance != null)
                GameManager.Instance.OnRunStateChanged -= HandleRunStateChanged;
        }

        private void HandleRunStateChanged()
        {
            // Every run-state change calls this, but cards are rebuilt only when CurrentTurn
            // differs from _lastGeneratedTurn. Other changes within the same turn keep the current
            // cards and the player's selection.
            if (GameManager.Instance == null || GameManager.Instance.CurrentRunState == null) return;
            if (GameManager.Instance.CurrentRunState.CurrentTurn != _lastGeneratedTurn)
                GenerateAllCards();
        }

        // ==================== КНОПКИ ====================

        private void WireButtons()
        {
            // Each lambda captures a constant index, so button N always selects card N. A button
            // left unassigned in the inspector is skipped.
            if (CardButton0 != null) CardButton0.onClick.AddListener(() => SelectCard(0));
            if (CardButton1 != null) CardButton1.onClick.AddListener(() => SelectCard(1));
            if (CardButton2 != null) CardButton2.onClick.AddListener(() => SelectCard(2));
            if (CardButton3 != null) CardButton3.onClick.AddListener(() => SelectCard(3));

            if (GoToBattleButton != null)
                GoToBattleButton.onClick.AddListener(GoToBattle);

            // The button stays disabled until SelectCard runs, matching the rule that battle needs
            // a chosen card.
            SetGoButtonInteractable(false);
        }

        /// <summary>Выделить карточку по индексу (0-3).</summary>
        private void SelectCard(int index)
        {
            // There is no deselect: clicking the same card again keeps it selected, and only
            // GenerateAllCards resets the index to -1.
            _selectedCardIndex = index;
            RefreshHighlights();
            // The button is enabled without checking whether the card exists; GoToBattle repeats
            // that check before acting.
            SetGoButtonInteractable(true);
            Debug.Log($"[ExpeditionGenerator] Выбрана карточка {index}: {GetCard(index)?.LocationDisplayName}");
        }

        // ==================== ПЕРЕХОД В БОЙ ====================

        /// <summary>
        /// Идем в бой: берем выбранную карточку, формируем BattleInputData,
        /// загружаем BattleScene.
        /// </summary>
        private void GoToBattle()
        {
            // This guard still matters because GoToBattle is reachable through the listener even
            // if the button state and selection drift apart.
            if (_selectedCardIndex < 0)
            {
                Debug.LogWarning("[ExpeditionGenerator] Карточка не выбрана!");
                return;
            }

            ExpeditionCard selectedCard = GetCard(_selectedCardIndex);
            if (selectedCard == null)
            {
                Debug.LogWarning("[ExpeditionGenerator] Выбранная карточка пустая!");
                return;
            }

            // The input built below reads the turn, army and king from the run state. For example,
            // card 2 chosen on turn 5 gets EncounterId "expedition_card_2_turn_5".
            if (GameManager.Instance == null || GameManager.Instance.CurrentRunState == null)
            {
                Debug.LogWarning("[ExpeditionGenerator] GameManager недоступен!");
                return;
            }

            // Формируем данные для BattleScene
            BattleInputData input = new BattleInputData
            {
                EncounterId = $"expedition_card_{_selectedCardIndex}_turn_{GameManager.Instance.CurrentRunState.CurrentTurn}",
                LocationDisplayName = selectedCard.LocationDisplayName,
                SuggestedDanger = selectedCard.DangerLevel,
                ExpeditionUnits = GameManager.Instance.ArmyManager.CreateExpeditionBattleSnapshot(),
                RewardPreview = selectedCard.Rewards
            };
            // With no current king, the null-conditional falls back to the literal "King".
            input.KingName = GameManager.Instance.CurrentRunState.CurrentKing?.DisplayName ?? "King";

            // Отмечаем ожидающий бой в состоянии экспедиции
            GameManager.Instance.CurrentRunState.ExpeditionState.SetPendingBattle(_selectedCardIndex);

            // Сохраняем для BattleScene
            BattleSceneContext.SetPendingInput(input);

            Debug.Log($"[ExpeditionGenerator] Идем в бой: {selectedCard.LocationDisplayName}, опасность: {selectedCard.DangerLevel}");
            // The pending battle is marked and the input is stored in BattleSceneContext before
            // this call, because loading a scene this way unloads the current one, and this
            // component with it.
            SceneManager.LoadScene(_battleSceneName);
        }

        // ==================== ГЕНЕРАЦИЯ КАРТОЧЕК ====================

        private void GenerateAllCards()
        {
            // Without a run state, the previous cards, selection and turn stay as they were.
            if (GameManager.Instance == null || GameManager.Instance.CurrentRunState == null)
            {
                Debug.LogWarning("[ExpeditionGenerator] GameManager недоступен, генерация пропущена.");
                return;
            }

            // Recording the turn first means HandleRunStateChanged will not regenerate again for
            // this same turn.
            _lastGeneratedTurn = GameManager.Instance.CurrentRunState.CurrentTurn;
            _selectedCardIndex = -1;
            SetGoButtonInteractable(false);

            // Each card is rolled independently, so two or more cards can share the same location.
            Card0 = GenerateOneCard();
            Card1 = GenerateOneCard();
            Card2 = GenerateOneCard();
            Card3 = GenerateOneCard();

            // Because the selection was just reset to -1, RefreshHighlights sets all four
            // highlights to UnselectedColor.
            RefreshAllCardUI();
            RefreshHighlights();

            Debug.Log($"[ExpeditionGenerator] Карточки сгенерированы для хода {_lastGeneratedTurn}.");
        }

        private ExpeditionCard GenerateOneCard()
        {
            ExpeditionLocationType location = PickRandomLocation();
            // Danger is taken from the whole run state rather than from the rolled location, and
            // rewards are then scaled by it.
            int danger = PlayerPowerCalculator.CalculateDangerLevel(GameManager.Instance.CurrentRunState);
            ResourceAmount[] rewards = BuildRewards(location, danger);

            return new ExpeditionCard
            {
                Location = location,
                DangerLevel = danger,
                Rewards = rewards
            };
        }

        private ExpeditionLocationType PickRandomLocation()
        {
            // With integer arguments, Random.Range excludes the upper bound, so it yields 0, 1, 2
            // or 3, which is cast directly to ExpeditionLocationType.
            return (ExpeditionLocationType)Random.Range(0, 4);
        }

        /// <summary>Награда зависит от опасности (10 / 20 / 30) и выдается за каждый ресурс локации.</summary>
        private ResourceAmount[] BuildRewards(ExpeditionLocationType location, int dangerLevel)
        {
            int amount;
            // Thresholds map danger to the amount given for each resource. For example, danger 2
            // gives 10, 5 gives 20 and 9 gives 30; zero or negative danger also falls into the 10
            // band.
            if (dangerLevel <= 3) amount = 10;       // легко
            else if (dangerLevel <= 6) amount = 20;  // средне
            else amount = 30;                         // сложно

            switch (location)
            {
                case ExpeditionLocationType.Forest:
                    // Every location grants exactly two resource types at the same amount; a
                    // Forest card at danger 5 gives Wood 20 and Food 20.
                    return new ResourceAmount[]
                    {
                        new ResourceAmount { Type = ResourceType.Wood, Amount = amount },
                        new ResourceAmount { Type = ResourceType.Food, Amount = amount }
                    };
                case ExpeditionLocationType.BanditCamp:
                    return new ResourceAmount[]
                    {
                        new ResourceAmount { Type = ResourceType.Gold, Amount = amount },
                        new ResourceAmount { Type = ResourceType.Food, Amount = amount }
                    };
                case ExpeditionLocationType.OrcCamp:
                    return new ResourceAmount[]
                    {
                        new ResourceAmount { Type = ResourceType.Gold, Amount = amount },
                        new ResourceAmount { Type = ResourceType.Iron, Amount = amount }
                    };
                case ExpeditionLocationType.Mines:
                    return new ResourceAmount[]
                    {
                        new ResourceAmount { Type = ResourceType.Stone, Amount = amount },
                        new ResourceAmount { Type = ResourceType.Iron, Amount = amount }
                    };
                default:
                    // Reached only for an enum value outside the four cases; the card then shows
                    // the "no rewards" text.
                    return System.Array.Empty<ResourceAmount>();
            }
        }

        // ==================== ВИД ====================

        private void RefreshAllCardUI()
        {
            RefreshCardUI(0, Card0, LocationText0, DangerText0, RewardText0);
            RefreshCardUI(1, Card1, LocationText1, DangerText1, RewardText1);
            RefreshCardUI(2, Card2, LocationText2, DangerText2, RewardText2);
            RefreshCardUI(3, Card3, LocationText3, DangerText3, RewardText3);
        }

        private void RefreshCardUI(int index, ExpeditionCard card, TMP_Text locText, TMP_Text dangerText, TMP_Text rewardText)
        {
            // A missing card leaves that slot's texts as they were, rather than blanking them.
            if (card == null) return;

            if (locText != null) locText.text = card.LocationDisplayName;
            // A card with danger 4 shows "Опасность: 4"; the reward line prefixes
            // RewardsDisplayText in the same way.
            if (dangerText != null) dangerText.text = $"Опасность: {card.DangerLevel}";
            if (rewardText != null) rewardText.text = $"Награда: {card.RewardsDisplayText}";
        }

        private void RefreshHighlights()
        {
            // At most one index can match. A selection of -1 turns all four highlights off.
            SetHighlight(CardHighlight0, _selectedCardIndex == 0);
            SetHighlight(CardHighlight1, _selectedCardIndex == 1);
            SetHighlight(CardHighlight2, _selectedCardIndex == 2);
            SetHighlight(CardHighlight3, _selectedCardIndex == 3);
        }

        private void SetHighlight(Image img, bool selected)
        {
            if (img == null) return;
            img.color = selected ? SelectedColor : UnselectedColor;
        }

        private void SetGoButtonInteractable(bool interactable)
        {
            if (GoToBattleButton != null)
                GoToBattleButton.interactable = interactable;
        }

        private ExpeditionCard GetCard(int index)
        {
            // Any index outside 0 to 3, including the unselected -1, returns null, which callers
            // check for.
            switch (index)
            {
                case 0: return Card0;
                case 1: return Card1;
                case 2: return Card2;
                case 3: return Card3;
                default: return null;
            }
        }
    }
}
