/*
 * On Start, logs a deprecation warning. If the scene has no BattleManager but a battle input is
 * pending, it writes a defeat result with no survivors or rewards and loads the run scene, so the
 * game does not stall in an empty battle scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    public class BattleSceneBootstrap : MonoBehaviour
    {
        private void Start()
        {
            Debug.LogWarning("BattleSceneBootstrap is deprecated! Please use BattleManager and BattleUI in this scene instead. Go back to Unity Editor and setup your Canvas.");

            // Auto-resolve to prevent getting stuck
            if (FindFirstObjectByType<BattleManager>() == null && BattleSceneContext.PeekPendingInput() != null)
            {
                Debug.LogError("BattleManager is missing. Auto-resolving battle.");
                // SetPendingResult also clears the input, so the run scene sees only this result.
                BattleSceneContext.SetPendingResult(new BattleResultData
                {
                    Outcome = BattleOutcome.Defeat,
                    Summary = "Auto resolved since BattleManager wasn't found in scene.",
                    SurvivingUnits = new BattleUnitSnapshot[0],
                    RewardResources = new ResourceAmount[0]
                });
                
                GameManager gm = GameObject.Find("GameManager")?.GetComponent<GameManager>();
                // Same scene-name rule as BattleManager, but the GameManager is looked up only by
                // object name.
                string sceneName = (gm != null && gm.RunConfig != null && !string.IsNullOrWhiteSpace(gm.RunConfig.RunSceneName)) ? gm.RunConfig.RunSceneName : "RunScene";
                SceneManager.LoadScene(sceneName);
            }
        }
    }
}
