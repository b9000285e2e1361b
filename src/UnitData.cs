/*
 * Holds the asset for one unit type: identity and art, armor and role, combat stats, food upkeep,
 * hire cost, and whether the unit may join expeditions or defend the castle. PlayerPowerCalculator
 * reads only Level, which sets each unit's power contribution.
 */
using UnityEngine;

namespace KingReborn
{
    [CreateAssetMenu(menuName = "KingReborn/Data/Unit", fileName = "UnitData_")]
    public class UnitData : ScriptableObject
    {
        [Header("Identity")]
        public string Id;
        public string DisplayName;
        [TextArea] public string Description;

        [Header("Visual")]
        public Sprite Portrait;
        public Sprite Icon;

        [Min(0)]
        public int Armor;

        public UnitRole Role;

        [Header("Combat Stats")]
        [Min(1)]
        public int MaxHp = 10;

        [Min(0)]
        public int Damage = 2;

        [Min(0)]
        public int UpkeepFoodPerTurn = 1;

        [Header("Progression")]
        [Range(1, 3)]
        public int Level = 1;

        [Header("Economy")]
        public ResourceAmount[] HireCost;

        [Header("Expedition")]
        [Min(1)]
        public int ExpeditionWeight = 1;

        public bool CanJoinExpedition = true;
        public bool CanDefendCastle = true;
    }
}
