/*
 * Drives a shop-and-party screen: shop buttons open a popup for one unit, the popup hires or
 * levels that unit, and party slot buttons remove units from the expedition army. Start wires the
 * listeners, fills per-unit level and sprite dictionaries, hides the popup, subscribes to
 * GameManager's run-state event and draws once. Hiring, placement and dismissal go through
 * GameManager's ArmyManager, while unit levels live only in this component and change only the
 * displayed text and the upgrade cost. RefreshUI redraws shop labels and icons and maps the
 * flattened expedition unit list onto the slots in order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KingReborn.UI
{
    /// <summary>
    /// Вешается на любой пустой объект в сцене GameScene (Например, на сам EventSystem или Canvas).
    /// Обеспечивает:
    /// 1. Клик по слоту командира/войска (PartySlot 1-6) -> Удаление юнита с поля.
    /// 2. Клик по кнопке в магазине (UnitShop 1-4) -> Выскакивает всплывающее окно.
    /// 3. Покупка юнита / улучшение уровней за Золото.
    /// </summary>
    public class DorvitecSceneUI : MonoBehaviour
    {
        /// <summary>
        /// Slot i is bound to the i-th unit of the flattened expedition list, not to a stack; units
        /// beyond the array length are not shown.
        /// </summary>
        [Header("Левая часть: Отряд (Выдели 6 слотов под партию)")]
        [SerializeField]
        private PartySlotBinding[] _partySlots;

        /// <summary>
        /// Only entries with both a Unit and a ShopButton get a click listener in Start, but
        /// RefreshUI still relabels any entry whose Unit is set.
        /// </summary>
        [Header("Правая часть: Магазин (4 кнопки юнитов)")]
        [SerializeField]
        private UnitShopButtonBinding[] _shopUnits;

        [Header("Поп-ап панель (всплывающее окно)")]
        [SerializeField] private GameObject _popupPanel;
        [SerializeField] private Button _popupBuyButton;
        [SerializeField] private Button _popupUpgradeButton;
        [SerializeField] private Button _popupCloseButton;
        
        [SerializeField] private TMP_Text _popupTitleText;
        [SerializeField] private TMP_Text _popupInfoText;

        /// <summary>
        /// Unit whose popup is open; null means closed, and the buy and upgrade handlers return at
        /// once while it is null.
        /// </summary>
        private UnitData _selectedUnit = null;

        // Запоминаем локальный уровень юнитов (только для этого прототипа UI)
        private Dictionary<string, int> _unitLevels = new Dictionary<string, int>();
        /// <summary>
        /// Icon per unit Id, taken from CustomPng or else the portrait; Ids absent here fall back
        /// to UnitData.Portrait when drawn.
        /// </summary>
        private Dictionary<string, Sprite> _customGfx = new Dictionary<string, Sprite>();

        private void Start()
        {
            // Инициализация кнопок магазина
            for (int i = 0; i < _shopUnits.Length; i++)
            {
                // Declared inside the loop body, so each click lambda captures its own copy of the
                // binding.
                UnitShopButtonBinding binding = _shopUnits[i];
                if (binding.ShopButton != null && binding.Unit != null)
                {
                    // Задаем уровень по умолчанию = 1
                    if (!_unitLevels.ContainsKey(binding.Unit.Id))
                    {
                        // Guarded so a second binding for the same unit Id does not reset its
                        // level; such bindings share one level.
                        _unitLevels[binding.Unit.Id] = 1;
                    }

                    // Загружаем кастомную PNG
                    Sprite activePic = binding.CustomPng != null ? binding.CustomPng : binding.Unit.Portrait;
                    if (activePic != null)
                    {
                        // With duplicate Ids the last binding's picture wins, since this is a
                        // plain overwrite.
                        _customGfx[binding.Unit.Id] = activePic;
                    }

                    binding.ShopButton.onClick.AddListener(() => OpenPopup(binding.Unit));
                }
            }

            // Инициализация слотов (клик выгоняет юнита обратно в казармы)
            for (int i = 0; i < _partySlots.Length; i++)
            {
                // Copied to a per-iteration local because a C# for-loop variable is shared, and
                // capturing i would give every listener the final index.
                int slotIndex = i;
                if (_partySlots[i].SlotButton != null)
                {
                    _partySlots[i].SlotButton.onClick.AddListener(() => SellUnitFromSlot(slotIndex));
                }
            }

            // Кнопки в окне (Поп-ап)
            if (_popupBuyButton != null) _popupBuyButton.onClick.AddListener(() => BuySelectedUnit());
            if (_popupUpgradeButton != null) _popupUpgradeButton.onClick.AddListener(() => UpgradeSelectedUnit());
            if (_popupCloseButton != null) _popupCloseButton.onClick.AddListener(() => ClosePopup());

            // Runs before any listener can fire and also clears _selectedUnit.
            ClosePopup(); // Скрываем превью при старте
            
            // Without a GameManager at Start no subscription is made, so later run-state changes
            // will not redraw this UI.
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnRunStateChanged += RefreshUI;
            }

            RefreshUI();
        }

        private void OnDestroy()
        {
            if (GameManager.Instance != null)
            {
                // Unsubscribing keeps the event from calling RefreshUI on a destroyed component.
                GameManager.Instance.OnRunStateChanged -= RefreshUI;
            }
        }

        private void OpenPopup(UnitData unit)
        {
            _selectedUnit = unit;
            // A null unit still overwrites the selection but leaves the panel as it was.
            if (_selectedUnit == null) return;

            if (_popupPanel != null) _popupPanel.SetActive(true);

            UpdatePopupText();
        }

        private void ClosePopup()
        {
            _selectedUnit = null;
            if (_popupPanel != null) _popupPanel.SetActive(false);
        }

        private void UpdatePopupText()
        {
            if (_selectedUnit == null) return;

            // Ids never registered in Start default to level 1, the same default used everywhere
            // else here.
            int currentLvl = _unitLevels.ContainsKey(_selectedUnit.Id) ? _unitLevels[_selectedUnit.Id] : 1;
            // Cost grows linearly: level 1 costs 50 gold, level 2 costs 100, level 3 costs 150.
            int upgradeCost = 50 * currentLvl;

            if (_popupTitleText != null) _popupTitleText.text = $"{_selectedUnit.DisplayName} (Lv.{currentLvl})";
            if (_popupInfoText != null) _popupInfoText.text = $"Улучшение до ур.{currentLvl + 1} стоит: {upgradeCost} Золота\nСтаты (заглушка) пока не растут.";
        }

        private void BuySelectedUnit()
        {
            if (_selectedUnit == null || GameManager.Instance == null) return;

            // Проверяем найм. (запросим 1 юнита)
            if (GameManager.Instance.ArmyManager.TryHireUnit(_selectedUnit, 1))
            {
                // Немедленно переноим в Экспу(проброска слоту 1..6)
                bool placed = GameManager.Instance.ArmyManager.TryAssignToExpedition(_selectedUnit, 1);
                // Hire and placement are two separate ArmyManager calls; only a failed placement
                // triggers the garrison dismissal below, and a failed hire skips both.
                if (!placed)
                {
                    // если партия полна (все 6 слотов уже заняты), откатываем на кнопке в казармы.
                    GameManager.Instance.ArmyManager.TryDismissFromGarrison(_selectedUnit, 1, true);
                    Debug.Log("В отряде нет места (Макс 6) или сработало другое правило.");
                }
                else
                {
                    Debug.Log($"[{_selectedUnit.DisplayName}] успешно нанят!");
                }
            }

            // Redraws even when hiring failed, so the slots reflect whatever ArmyManager state
            // resulted.
            RefreshUI();
        }

        private void UpgradeSelectedUnit()
        {
            if (_selectedUnit == null || GameManager.Instance == null) return;

            // Uses the same level lookup and 50-per-level cost as UpdatePopupText, so the shown
            // price matches the charge.
            int currentLvl = _unitLevels.ContainsKey(_selectedUnit.Id) ? _unitLevels[_selectedUnit.Id] : 1;
            int cost = 50 * currentLvl;

            ResourceAmount[] costs = new[] { new ResourceAmount { Type = ResourceType.Gold, Amount = cost } };
            // Level changes only when TrySpendResources returns true; on failure nothing in this
            // component changes.
            if (GameManager.Instance.TrySpendResources(costs, false))
            {
                // Обновляем личный уровень прицепом
                _unitLevels[_selectedUnit.Id] = currentLvl + 1;
                // Popup text is refreshed first so it shows the new level and the next cost, e.g.
                // 100 gold after upgrading from level 1.
                UpdatePopupText();
                RefreshUI();
            }
        }

        private void SellUnitFromSlot(int slotIndex)
        {
            if (GameManager.Instance == null || GameManager.Instance.CurrentRunState == null) return;
            
            // Rebuilt at click time from the run state, so the index refers to the current order
            // rather than to what was last drawn.
            var currentParty = BuildOrderedPartyUnits();
            if (slotIndex >= 0 && slotIndex < currentParty.Count)
            {
                var unit = currentParty[slotIndex];
                // Only the UnitData and a count of one are passed, so the slot picks a unit type
                // rather than a particular stack entry.
                GameManager.Instance.ArmyManager.TryDismissFromExpedition(unit, 1, true);
                RefreshUI();
            }
        }

        /// <summary>
        /// Flattens expedition stacks into one entry per unit in stack order, skipping null stacks
        /// and stacks without UnitData; e.g. stacks [A x2, B x1] give [A, A, B], so slot index 2 is
        /// B. Returns an empty list without a GameManager or run state.
        /// </summary>
        private List<UnitData> BuildOrderedPartyUnits()
        {
            var units = new List<UnitData>();
            if (GameManager.Instance == null || GameManager.Instance.CurrentRunState == null) return units;
            
            var team = GameManager.Instance.CurrentRunState.ExpeditionArmy.Stacks;
            for (int i = 0; i < team.Count; i++)
            {
                if (team[i] != null && team[i].UnitData != null)
                {
                    // A stack Count of zero or less adds nothing.
                    for (int count = 0; count < team[i].Count; count++)
                    {
                        units.Add(team[i].UnitData);
                    }
                }
            }
            return units;
        }

        private void RefreshUI()
        {
            // 1. Обновляем кнопки магазина (они всегда видны в сетке справа)
            for (int i = 0; i < _shopUnits.Length; i++)
            {
                UnitShopButtonBinding b = _shopUnits[i];
                if (b.Unit != null)
                {
                    int lvl = _unitLevels.ContainsKey(b.Unit.Id) ? _unitLevels[b.Unit.Id] : 1;

                    // The label goes to NameText if set, otherwise to the first TMP_Text found
                    // under the shop button.
                    if (b.NameText != null)
                    {
                        b.NameText.text = $"{b.Unit.DisplayName} (Lv.{lvl})";
                    }
                    else if (b.ShopButton != null)
                    {
                        var buttonText = b.ShopButton.GetComponentInChildren<TMP_Text>();
                        if (buttonText != null) buttonText.text = $"{b.Unit.DisplayName} (Lv.{lvl})";
                    }

                    Image iconImage = b.IconImage;
                    // Falls back to the button's own Image, so the button background itself
                    // becomes the icon.
                    if (iconImage == null && b.ShopButton != null) iconImage = b.ShopButton.GetComponent<Image>();
                    
                    if (iconImage != null)
                    {
                        Sprite extPic = _customGfx.ContainsKey(b.Unit.Id) ? _customGfx[b.Unit.Id] : b.Unit.Portrait;
                        // A null picture leaves the current sprite untouched instead of blanking
                        // it.
                        if (extPic != null) iconImage.sprite = extPic;
                    }
                }
            }

            // 2. Обновляем панель: Слоты отряда слева от красной рамки!
            var currentParty = BuildOrderedPartyUnits();
            for (int i = 0; i < _partySlots.Length; i++)
            {
                PartySlotBinding b = _partySlots[i];
                Image iconImage = b.IconImage;
                if (iconImage == null && b.SlotButton != null) iconImage = b.SlotButton.GetComponent<Image>();

                // Slots at or beyond the flattened party count are drawn empty.
                if (i < currentParty.Count)
                {
                    // Есть юнит на этом слоте: Делаем иконку яркой, включаем слот
                    var runningUnit = currentParty[i];
                    if (iconImage != null)
                    {
                        iconImage.enabled = true;
                        // Unlike the shop branch, the sprite is assigned even when it is null.
                        var pic = _customGfx.ContainsKey(runningUnit.Id) ? _customGfx[runningUnit.Id] : runningUnit.Portrait;
                        iconImage.sprite = pic;
                        iconImage.color = Color.white;
                    }
                    
                    if (b.LevelText != null)
                    {
                        b.LevelText.gameObject.SetActive(true);
                        // Level is keyed by unit Id, so every copy of the same unit shows the same
                        // level.
                        int activeLvl = _unitLevels.ContainsKey(runningUnit.Id) ? _unitLevels[runningUnit.Id] : 1;
                        b.LevelText.text = $"Lv.{activeLvl}";
                    }
                }
                else
                {
                    // Пустая ячейка
                    if (iconImage != null)
                    {
                        // Просто убираем иконку, но ОСТАВЛЯЕМ СЛОТ ВИДИМЫМ, чтобы красная линия в UI не пропадала
                        iconImage.sprite = null;
                        // The image stays enabled with a null sprite; the filled branch later
                        // restores opaque white.
                        iconImage.color = new Color(1f, 1f, 1f, 0.2f); // полупрозрачный белый "очерк"
                    }
                    if (b.LevelText != null)
                    {
                        // Hides the level label; the filled branch turns it back on.
                        b.LevelText.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inspector wiring for one party slot; IconImage and LevelText are optional, and the button's
    /// own Image is used when IconImage is empty.
    /// </summary>
    [System.Serializable]
    public struct PartySlotBinding
    {
        public Button SlotButton;
        public Image IconImage;
        public TMP_Text LevelText;
    }
}
