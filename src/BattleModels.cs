/*
 * Plain serializable records passed between the run scene and the battle scene through
 * BattleSceneContext. The input describes the encounter and the expedition army. The result
 * reports outcome, surviving stacks, rewards and a summary.
 */
using System;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class BattleUnitSnapshot
    {
        public UnitData UnitData;
        /// <summary>
        /// Min only constrains Inspector edits. BattleEntity still skips counts of zero or less.
        /// </summary>
        [Min(0)] public int Count;
    }

    [Serializable]
    public class BattleInputData
    {
        [Header("Encounter")]
        public string EncounterId;
        public string LocationDisplayName;
        public LocationData SourceLocationData;
        public int SuggestedDanger;
        public int ExpeditionSessionNumber;

        [Header("Player Army")]
        public BattleUnitSnapshot[] ExpeditionUnits;

        [Header("Preview")]
        public ResourceAmount[] RewardPreview;
        public string KingName;
    }

    [Serializable]
    public class BattleResultData
    {
        public BattleOutcome Outcome;
        public BattleUnitSnapshot[] SurvivingUnits;
        public ResourceAmount[] RewardResources;
        public bool KingDied;
        public string Summary;
    }
}
