/*
 * Runs a turn-based fight between two BattleEntity objects. At Start it reads the queued input,
 * initializes both armies and the UI, then listens for action clicks. Each click runs a coroutine:
 * the player action, a delay, then the enemy counterattack, with a flag blocking overlapping
 * turns. When a side dies or the player retreats, EndBattle builds a result and shows it. On
 * continue, it stores the result in BattleSceneContext and loads the run scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    public class BattleManager : MonoBehaviour
    {
        [Header("References")]
        public BattleEntity PlayerArmy;
        public BattleEntity EnemyArmy;
        public BattleUI UI;

        [Header("Settings")]
        public float EnemyCounterAttackDelay = 0.5f;

        /// <summary>
        /// The input is only peeked, not consumed. It stays in the context until SetPendingResult
        /// replaces it.
        /// </summary>
        private BattleInputData _input;
        private bool _isBattleActive;
        /// <summary>
        /// This flag stays true for the whole turn, including the delay, so clicks during the
        /// counterattack wait are ignored.
        /// </summary>
        private bool _isProcessingTurn;
        private BattleOutcome _outcome;

        private void Start()
        {
            // Check if there's input
            _input = BattleSceneContext.PeekPendingInput();
            // With no input there is nothing to fight. The context is cleared and the run scene
            // reloads without a result.
            if (_input == null)
            {
                Debug.LogWarning("BattleInputData is missing. Returning to RunScene immediately.");
                ReturnToRunSceneWithoutResult();
                return;
            }

            InitializeBattle();
        }

        private void InitializeBattle()
        {
            PlayerArmy.Initialize(_input.KingName + "'s Army", _input.ExpeditionUnits);
            EnemyArmy.InitializeAsEnemy("Enemies at " + _input.LocationDisplayName, _input.SuggestedDanger);

            UI.SetupInterface(_input.LocationDisplayName, PlayerArmy, EnemyArmy);
            // The subscription happens only after a valid input, so actions are handled only once
            // the armies exist.
            UI.OnActionClicked += HandlePlayerAction;

            _isBattleActive = true;
            _isProcessingTurn = false;
        }

        private void HandlePlayerAction(BattleAction action)
        {
            if (!_isBattleActive || _isProcessingTurn)
                return;

            StartCoroutine(ProcessTurnCoroutine(action));
        }

        private IEnumerator ProcessTurnCoroutine(BattleAction playerAction)
        {
            _isProcessingTurn = true;

            // 1. Player Action
            switch (playerAction)
            {
                case BattleAction.Attack:
                    int attackDmg = PlayerArmy.GetTotalDamage();
                    EnemyArmy.TakeDamage(attackDmg);
                    Debug.Log($"[Игрок] ОБЫЧНАЯ АТАКА! Нанесено {attackDmg} урона.");
                    break;

                case BattleAction.Defense:
                    // The bonus is kept until the enemy counterattack. For example, 25 enemy
                    // damage against armor 2+20 deals just 3.
                    PlayerArmy.BonusArmor = 20;
                    Debug.Log($"[Игрок] ЗАЩИТА! Добавлено дополнительно 20 брони. Игрок готовится к удару.");
                    break;

                case BattleAction.KingsRoar:
                    // The bonus equals the base damage, so this hit is doubled: 25 becomes 50.
                    PlayerArmy.BonusDamage = PlayerArmy.Damage;
                    int roarDmg = PlayerArmy.GetTotalDamage();
                    EnemyArmy.TakeDamage(roarDmg);
                    Debug.Log($"[Игрок] КРИК КОРОЛЯ! Нанесено {roarDmg} урона (вместе с бонусом).");
                    break;

                case BattleAction.Retreat:
                    Debug.Log($"[Игрок] ОТСТУПЛЕНИЕ!");
                    // Retreat skips the counterattack entirely. Survivors are then based on
                    // current health.
                    _outcome = BattleOutcome.Retreat;
                    EndBattle();
                    yield break;
            }

            UI.UpdateHealthBars(PlayerArmy, EnemyArmy);

            // The check runs before the delay, so a killed enemy never counterattacks.
            if (CheckBattleEnd())
                yield break;

            // 2. Wait a bit for visual feedback
            yield return new WaitForSeconds(EnemyCounterAttackDelay);

            // 3. Enemy Action
            int enemyDmg = EnemyArmy.GetTotalDamage();
            PlayerArmy.TakeDamage(enemyDmg);
            Debug.Log($"[Враг] КОНТРАТАКА! Нанесено {enemyDmg} урона (учитывалась броня).");

            // Reset player temporary bonuses after enemy attacks
            PlayerArmy.BonusDamage = 0;
            PlayerArmy.BonusArmor = 0;

            UI.UpdateHealthBars(PlayerArmy, EnemyArmy);

            if (CheckBattleEnd())
                yield break;

            // This is reached only if the battle continues. After EndBattle, _isBattleActive
            // blocks input anyway.
            _isProcessingTurn = false;
        }

        private bool CheckBattleEnd()
        {
            // A mutual kill counts as a defeat.
            if (PlayerArmy.IsDead && EnemyArmy.IsDead)
            {
                _outcome = BattleOutcome.Defeat;
                EndBattle();
                return true;
            }
            else if (EnemyArmy.IsDead)
            {
                _outcome = BattleOutcome.Victory;
                EndBattle();
                return true;
            }
            else if (PlayerArmy.IsDead)
            {
                _outcome = BattleOutcome.Defeat;
                EndBattle();
                return true;
            }

            return false;
        }

        private void EndBattle()
        {
            _isBattleActive = false;
            // This stops the running turn coroutine, so no counterattack or later step follows the
            // end.
            StopAllCoroutines();

            BattleResultData result = GenerateResultData();
            
            // Finishing waits for the UI's continue callback. BattleUI may call it at once when
            // its panel or button is missing.
            UI.ShowBattleResult(result.Summary, _outcome, () =>
            {
                FinishBattle(result);
            });
        }

        private BattleResultData GenerateResultData()
        {
            BattleResultData result = new BattleResultData
            {
                Outcome = _outcome,
                SurvivingUnits = PlayerArmy.GetSurvivingUnits(),
                RewardResources = (_outcome == BattleOutcome.Victory) ? CloneResources(_input.RewardPreview) : System.Array.Empty<ResourceAmount>(),
                KingDied = false
            };

            switch (_outcome)
            {
                case BattleOutcome.Victory:
                    result.Summary = "Victory at " + _input.LocationDisplayName + ". Minor losses sustained.";
                    break;
                case BattleOutcome.Defeat:
                    // Defeat sends no units back, whatever health remained.
                    result.Summary = "Defeat at " + _input.LocationDisplayName + ". The expedition was lost.";
                    result.SurvivingUnits = System.Array.Empty<BattleUnitSnapshot>(); // Total loss
                    break;
                case BattleOutcome.Retreat:
                    result.Summary = "Retreat from " + _input.LocationDisplayName + ". No rewards gained.";
                    break;
            }

            return result;
        }

        private ResourceAmount[] CloneResources(ResourceAmount[] source)
        {
            if (source == null || source.Length == 0)
                return System.Array.Empty<ResourceAmount>();

            ResourceAmount[] result = new ResourceAmount[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = new ResourceAmount
                {
                    Type = source[i].Type,
                    Amount = source[i].Amount
                };
            }
            return result;
        }

        private void FinishBattle(BattleResultData result)
        {
            BattleSceneContext.SetPendingResult(result);
            LoadRunScene();
        }

        private void ReturnToRunSceneWithoutResult()
        {
            BattleSceneContext.ClearAll();
            LoadRunScene();
        }

        private void LoadRunScene()
        {
            string sceneName = "RunScene";
            
            // Uses the GameManager singleton, or else an object named "GameManager". A non-blank
            // RunSceneName in its config overrides "RunScene".
            GameManager gm = (GameManager.Instance != null) ? GameManager.Instance : GameObject.Find("GameManager")?.GetComponent<GameManager>();
            if (gm != null && gm.RunConfig != null && !string.IsNullOrWhiteSpace(gm.RunConfig.RunSceneName))
            {
                sceneName = gm.RunConfig.RunSceneName;
            }

            SceneManager.LoadScene(sceneName);
        }
    }
}
