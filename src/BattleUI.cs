/*
 * View layer for a battle. It forwards the four action buttons as OnActionClicked events, shows
 * names and health bars, and displays a result panel whose Continue button runs a callback from
 * the caller. Every reference is optional and skipped when unassigned. A missing result panel or
 * Continue button makes the callback run immediately.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace KingReborn
{
    public class BattleUI : MonoBehaviour
    {
        [Header("Header Info")]
        public TextMeshProUGUI LocationText;

        [Header("Player Details")]
        public TextMeshProUGUI PlayerNameText;
        public Slider PlayerHealthSlider;
        public TextMeshProUGUI PlayerHealthText;

        [Header("Enemy Details")]
        public TextMeshProUGUI EnemyNameText;
        public Slider EnemyHealthSlider;
        public TextMeshProUGUI EnemyHealthText;

        [Header("Actions")]
        public Button AttackButton;
        public Button DefenseButton;
        public Button KingsRoarButton;
        public Button RetreatButton;

        [Header("Result Panel")]
        public GameObject ResultPanel;
        public TextMeshProUGUI ResultSummaryText;
        public Button ContinueButton;
        
        /// <summary>
        /// BattleManager subscribes to this. Clicks with no subscriber do nothing because of the
        /// null-conditional invoke.
        /// </summary>
        public event Action<BattleAction> OnActionClicked;

        private void Start()
        {
            // Unity object checks are false for unassigned references, so those buttons get no
            // listener.
            if (AttackButton) AttackButton.onClick.AddListener(() => OnActionClicked?.Invoke(BattleAction.Attack));
            if (DefenseButton) DefenseButton.onClick.AddListener(() => OnActionClicked?.Invoke(BattleAction.Defense));
            if (KingsRoarButton) KingsRoarButton.onClick.AddListener(() => OnActionClicked?.Invoke(BattleAction.KingsRoar));
            if (RetreatButton) RetreatButton.onClick.AddListener(() => OnActionClicked?.Invoke(BattleAction.Retreat));

            // The panel stays hidden until ShowBattleResult.
            if (ResultPanel) ResultPanel.SetActive(false);
        }

        public void SetupInterface(string locationName, BattleEntity player, BattleEntity enemy)
        {
            if (LocationText) LocationText.text = locationName;
            if (PlayerNameText) PlayerNameText.text = player.EntityName;
            if (EnemyNameText) EnemyNameText.text = enemy.EntityName;

            // Fills the bars once, so they show starting health before any turn.
            UpdateHealthBars(player, enemy);
        }

        public void UpdateHealthBars(BattleEntity player, BattleEntity enemy)
        {
            if (PlayerHealthSlider)
            {
                // The max is set before the value, because a Slider clamps its value to the
                // current range.
                PlayerHealthSlider.maxValue = player.MaxHealth;
                PlayerHealthSlider.value = player.CurrentHealth;
            }
            if (PlayerHealthText)
            {
                PlayerHealthText.text = $"{player.CurrentHealth} / {player.MaxHealth}";
            }

            if (EnemyHealthSlider)
            {
                EnemyHealthSlider.maxValue = enemy.MaxHealth;
                EnemyHealthSlider.value = enemy.CurrentHealth;
            }
            if (EnemyHealthText)
            {
                EnemyHealthText.text = $"{enemy.CurrentHealth} / {enemy.MaxHealth}";
            }
        }

        public void ShowBattleResult(string summary, BattleOutcome outcome, Action onContinue)
        {
            if (ResultPanel)
            {
                ResultPanel.SetActive(true);
            }
            else
            {
                // Without a panel there is nothing to show, so the result is logged and the flow
                // continues at once.
                Debug.Log($"Battle Ended: {summary} ({outcome})");
                onContinue?.Invoke();
                return;
            }

            if (ResultSummaryText)
            {
                ResultSummaryText.text = summary;
                
                // Green for victory, red for defeat, yellow for retreat.
                switch(outcome) {
                    case BattleOutcome.Victory: ResultSummaryText.color = Color.green; break;
                    case BattleOutcome.Defeat: ResultSummaryText.color = Color.red; break;
                    case BattleOutcome.Retreat: ResultSummaryText.color = Color.yellow; break;
                }
            }

            if (ContinueButton != null)
            {
                // Clearing first stops callbacks from earlier calls stacking on the same button.
                ContinueButton.onClick.RemoveAllListeners();
                ContinueButton.onClick.AddListener(() => onContinue?.Invoke());
            }
            else
            {
                Debug.LogWarning("[BattleUI] ContinueButton is not assigned. Continuing automatically after battle result.");
                onContinue?.Invoke();
            }
        }
    }
}
