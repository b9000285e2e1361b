/*
 * Holds the asset that defines a run's starting setup and rules. It covers starting resources and
 * building slots, starting king and heir generation, scene names, the turn limit, army and
 * expedition limits, and the power target for victory. GameRunState.Initialize receives the whole
 * asset, and GameManager reads RunSceneName to detect a return to the run scene.
 */
using System;
using UnityEngine;

namespace KingReborn
{
    /// <summary>
    /// Each slot pairs an identifier with the single building type it accepts; the debug dump
    /// prints both per slot.
    /// </summary>
    [Serializable]
    public class BuildingSlotDefinition
    {
        public string SlotId;
        public BuildingType AllowedBuildingType;
    }

    [CreateAssetMenu(menuName = "KingReborn/Data/Game Run Config", fileName = "GameRunConfig_")]
    public class GameRunConfig : ScriptableObject
    {
        [Header("Start Resources")]
        public ResourceAmount[] StartingResources;

        [Header("Kingdom Setup")]
        public BuildingSlotDefinition[] StartingBuildingSlots;
        public KingTraitData[] StartingKingTraits;

        [Header("Inheritance")]
        [Tooltip("Имена, из которых будет случайно выбираться наследник.")]
        public string[] PossibleHeirNames;

        [Tooltip("Пул черт, которые может получить наследник.")]
        public KingTraitData[] InheritanceTraitPool;

        [Header("Starting King")]
        public string StartingKingName = "King Edgar";

        /// <summary>
        /// The [Min] attributes clamp only inspector edits; values assigned from code pass through
        /// unchecked.
        /// </summary>
        [Min(0)]
        public int MinGeneratedHeirTraits = 1;

        [Min(0)]
        public int MaxGeneratedHeirTraits = 2;

        [Tooltip("Сколько ходов теряется при смене власти.")]
        [Min(0)]
        public int TurnsLostOnSuccession = 1;

        [Header("Scene Names")]
        public string RunSceneName = "RunScene";
        public string BattleSceneName = "BattleScene";

        [Header("Turns")]
        [Min(1)] public int MaxTurns = 30;

        [Header("Army Rules")]
        [Min(0)]
        public int MinimumGuardUnitsRequired = 2;

        [Min(1)]
        public int MaxExpeditionUnitCount = 4;

        [Min(1)]
        public int MaxExpeditionWeight = 8;

        [Header("Expedition Generation")]
        [Tooltip("Общий пул локаций, из которого генерируются точки интереса на поход.")]
        public LocationData[] ExpeditionLocationPool;

        [Tooltip("Сколько точек интереса создавать на один поход.")]
        [Min(1)]
        public int GeneratedLocationCountPerExpedition = 3;

        [Header("Starting Army")]
        public UnitCountEntry[] StartingArmy;

        [Header("Victory / Defeat")]
        [Tooltip("Минимальная сила королевства, которую нужно набрать к концу партии для победы.")]
        [Min(1)]
        public int TargetKingdomPowerToWin = 120;
    }
}
