/*
 * Declares unit roles and trait modifier kinds; TraitModifier pairs one modifier kind with a float
 * value, serializable so it can be edited in the inspector.
 */
using UnityEngine;

namespace KingReborn
{
    public enum UnitRole
    {
        Frontline,
        Tank,
        Ranged,
        Scout,
        Elite
    }

    public enum TraitModifierType
    {
        ArmyDamagePercent,
        GoldIncomePercent,
        AmbushChancePercent,
        MoralePercent,
        BuildCostPercent,
        ExpeditionLootPercent
    }

    [System.Serializable]
    public struct TraitModifier
    {
        public TraitModifierType Type;
        public float Value;
    }
}
