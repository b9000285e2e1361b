/*
 * Drives one selectable location button in the expedition view. Configure wires the UI references
 * and the selection callback. BindLocation fills the texts from location data and stores which
 * session slot the button stands for, and a click reports that slot index back through the
 * callback. Configure must run before SetSelected can recolor anything, because it captures the
 * button's original color block, and each selection change starts again from that block.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KingReborn
{
    public class ExpeditionLocationButtonView : MonoBehaviour
    {
        [SerializeField] private string _locationId;
        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _dangerText;
        [SerializeField] private TMP_Text _rewardText;
        [SerializeField] private TMP_Text _enemiesText;

        /// <summary>
        /// Receives the session index when the button is clicked; it is set only through Configure.
        /// </summary>
        private Action<int> _onSelected;
        /// <summary>
        /// -1 means the button is not bound to a session slot yet; HandleClicked ignores clicks
        /// until BindLocation stores a non-negative index.
        /// </summary>
        private int _sessionIndex = -1;
        private bool _hasVisualDefaults;
        private ColorBlock _defaultColors;

        public string LocationId => _locationId;
        public int SessionIndex => _sessionIndex;

        public void Configure(
            string locationId,
            Button button,
            TMP_Text titleText,
            TMP_Text dangerText,
            TMP_Text rewardText,
            TMP_Text enemiesText,
            Action<int> onSelected)
        {
            _locationId = locationId;
            _button = button;
            _titleText = titleText;
            _dangerText = dangerText;
            _rewardText = rewardText;
            _enemiesText = enemiesText;
            _onSelected = onSelected;

            if (_button != null)
            {
                // Snapshot of the button's colors at configure time; SetSelected copies from it so
                // that deselecting restores the original look instead of keeping the highlight.
                _defaultColors = _button.colors;
                _hasVisualDefaults = true;

                // Removing first keeps repeated Configure calls from registering HandleClicked
                // twice, which would fire the callback twice per click.
                _button.onClick.RemoveListener(HandleClicked);
                _button.onClick.AddListener(HandleClicked);
            }
        }

        public void BindLocation(
            LocationData locationData,
            int sessionIndex,
            string enemySummary,
            bool isSelected,
            bool canInteract)
        {
            _sessionIndex = sessionIndex;

            // Each text reference is optional; a missing one just skips that line of text.
            if (_titleText != null)
            {
                _titleText.text = locationData != null
                    ? locationData.DisplayName
                    : BuildFallbackTitle();
            }

            if (_dangerText != null)
            {
                _dangerText.text = locationData != null
                    ? $"Danger: {DangerToText(locationData.SuggestedDanger)}"
                    : "Danger: ?";
            }

            if (_rewardText != null)
            {
                _rewardText.text = locationData != null
                    ? $"Reward: {BuildRewardText(locationData.SuccessRewards)}"
                    : "Reward: ?";
            }

            if (_enemiesText != null)
            {
                // The enemy summary is shown exactly as given, without the label prefix the other
                // fields get.
                _enemiesText.text = string.IsNullOrWhiteSpace(enemySummary)
                    ? "Enemies: ?"
                    : enemySummary;
            }

            if (_button != null)
            {
                _button.interactable = canInteract;
            }

            // Applied last so the tint matches the new selection state after every rebind.
            SetSelected(isSelected);
        }

        public void SetSelected(bool isSelected)
        {
            if (_button == null || !_hasVisualDefaults)
            {
                return;
            }

            // ColorBlock is a struct, so this copy can be edited without touching the stored
            // defaults.
            ColorBlock colors = _defaultColors;

            if (isSelected)
            {
                Color active = new Color(1f, 0.92f, 0.7f, 1f);
                colors.normalColor = active;
                colors.highlightedColor = active;
                colors.selectedColor = active;
            }

            _button.colors = colors;
        }

        private void HandleClicked()
        {
            if (_sessionIndex < 0)
            {
                return;
            }

            _onSelected?.Invoke(_sessionIndex);
        }

        private string BuildFallbackTitle()
        {
            if (!string.IsNullOrWhiteSpace(_locationId))
            {
                // Used only when no location data is bound, e.g. an id "old_mine" is shown as "old
                // mine".
                return _locationId.Replace('_', ' ');
            }

            return "Unknown location";
        }

        private string BuildRewardText(ResourceAmount[] rewards)
        {
            // Only Gold and Food are summed; other resource types are skipped. E.g. Gold 10, Food
            // 5, Gold 3 gives "13 gold / 5 food".
            if (rewards == null || rewards.Length == 0)
            {
                return "None";
            }

            int gold = 0;
            int food = 0;

            for (int i = 0; i < rewards.Length; i++)
            {
                ResourceAmount reward = rewards[i];
                if (reward.Type == ResourceType.Gold)
                {
                    gold += reward.Amount;
                }
                else if (reward.Type == ResourceType.Food)
                {
                    food += reward.Amount;
                }
            }

            return $"{gold} gold / {food} food";
        }

        private string DangerToText(int suggestedDanger)
        {
            // E.g. 0 or 1 gives Low, 2 gives Medium, and 3 or more gives Hard, so negative values
            // also read as Low.
            if (suggestedDanger <= 1)
            {
                return "Low";
            }

            if (suggestedDanger == 2)
            {
                return "Medium";
            }

            return "Hard";
        }
    }
}
