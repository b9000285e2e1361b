/*
 * In the battle scene, fills the shared battle context with a made-up encounter when nothing has
 * queued one, so the scene can be played on its own. It works in Awake with execution order -100,
 * so BattleManager.Start later peeks a ready input instead of returning to the run scene.
 */
using UnityEngine;

namespace KingReborn
{
    [DefaultExecutionOrder(-100)]
    public class BattleDebugStarter : MonoBehaviour
    {
        [Header("Настройки теста")]
        public bool EnableDebugStart = true;
        public string LocationName = "Тестовый Лес";
        public int EnemyDangerLevel = 3;
        public int PlayerUnitCount = 5;

        private void Awake()
        {
            // This only runs when no real input is queued, so a battle started from the run is
            // never overwritten.
            if (EnableDebugStart && !BattleSceneContext.HasPendingInput)
            {
                Debug.LogWarning("[BattleDebugStarter] Включаю тестовые данные для боя!");

                // Создаем фейкового юнита для теста
                UnitData testUnit = ScriptableObject.CreateInstance<UnitData>();
                testUnit.DisplayName = "Тестовый Рыцарь";
                testUnit.MaxHp = 20;
                testUnit.Damage = 5;
                testUnit.Armor = 2;

                // This is one stack of PlayerUnitCount copies. With the defaults,
                // BattleEntity.Initialize turns 5 of this unit into 100 HP, 25 damage and armor 2.
                BattleUnitSnapshot[] units = new BattleUnitSnapshot[]
                {
                    new BattleUnitSnapshot { UnitData = testUnit, Count = PlayerUnitCount }
                };

                ResourceAmount[] preview = new ResourceAmount[]
                {
                    new ResourceAmount { Type = ResourceType.Gold, Amount = 50 },
                    new ResourceAmount { Type = ResourceType.Wood, Amount = 100 }
                };

                BattleInputData input = new BattleInputData
                {
                    EncounterId = "debug_encounter",
                    LocationDisplayName = LocationName,
                    SuggestedDanger = EnemyDangerLevel,
                    ExpeditionSessionNumber = 1,
                    KingName = "Король-Тестировщик",
                    ExpeditionUnits = units,
                    RewardPreview = preview
                };

                // SetPendingInput also clears any leftover pending result.
                BattleSceneContext.SetPendingInput(input);
            }
        }
    }
}
