/*
 * Holds per-building configuration assets: an ordered list of per-level entries (sprite, cost to
 * reach the level, production each turn) that callers look up by 1-based level. The lookup methods
 * never throw on a bad level. They return null entry data, or an empty cost or production array.
 */
using System;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class BuildingLevelData
    {
        [Min(1)]
        public int Level = 1;

        [Tooltip("Спрайт здания на этом уровне.")]
        public Sprite Sprite;

        [Tooltip("Стоимость достижения этого уровня.")]
        public ResourceAmount[] CostToReachThisLevel;

        [Tooltip("Доход, который это здание даёт в конце хода на этом уровне.")]
        public ResourceAmount[] ProductionPerTurn;
    }

    [CreateAssetMenu(menuName = "KingReborn/Data/Building", fileName = "BuildingData_")]
    public class BuildingData : ScriptableObject
    {
        [Header("Identity")]
        public string Id;
        public string DisplayName;
        [TextArea] public string Description;
        public BuildingType BuildingType;

        [Header("Visual")]
        public Sprite Icon;

        [Header("Progression")]
        public BuildingLevelData[] Levels;

        /// <summary>
        /// The level count is the array length, so level N lives at Levels[N-1]; with 3 entries the
        /// valid levels are 1, 2 and 3.
        /// </summary>
        public int MaxLevel => Levels != null ? Levels.Length : 0;

        public BuildingLevelData GetLevelData(int level)
        {
            if (Levels == null)
                return null;

            // Level 0, negative levels and Levels.Length+1 all fall outside the valid range and
            // return null.
            if (level < 1 || level > Levels.Length)
                return null;

            return Levels[level - 1];
        }

        public ResourceAmount[] GetCostForLevel(int level)
        {
            BuildingLevelData levelData = GetLevelData(level);
            // The empty-array fallback covers only an invalid level; a valid level whose cost
            // field was never filled still returns that null field.
            return levelData != null ? levelData.CostToReachThisLevel : Array.Empty<ResourceAmount>();
        }

        public ResourceAmount[] GetProductionForLevel(int level)
        {
            BuildingLevelData levelData = GetLevelData(level);
            return levelData != null ? levelData.ProductionPerTurn : Array.Empty<ResourceAmount>();
        }
    }
}
