/*
 * Scores a run's strength from its buildings, its garrison and expedition armies, and its
 * resources, then turns that score into a randomized danger score and a level from 1 to 10.
 * Building power is 10 per building level, and each unit adds 50, 75 or 100 by its level. Each
 * resource type adds up to 44 as its amount fills toward 1000, and the total power is capped at
 * 1000. The danger score scales power by turn, a factor of 8 and a multiplier drawn from a
 * weighted table, so repeated calls on the same state can give different results.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    public static class PlayerPowerCalculator
    {
        /// <summary>
        /// KValues and KWeights are parallel arrays; the weights sum to 1.00, so each multiplier's
        /// chance is its weight (1.00 and 1.08 at 30% each).
        /// </summary>
        private static readonly float[] KValues = { 0.85f, 0.93f, 1.00f, 1.08f, 1.16f, 1.25f };
        private static readonly float[] KWeights = { 0.05f, 0.10f, 0.30f, 0.30f, 0.15f, 0.10f };

        /// <summary>
        /// This value is the fill cap for each resource and also the upper clamp for total power
        /// and danger score.
        /// </summary>
        private const int MaxResourceAmount = 1000;
        private const float ResourceWeightPerSlot = 44f;

        public static int GetUnitPower(int unitLevel)
        {
            switch (unitLevel)
            {
                case 1:
                    return 50;
                case 2:
                    return 75;
                case 3:
                    return 100;
                // Any level other than 2 or 3 scores as level 1, including 0 and out-of-range
                // values.
                default:
                    return 50;
            }
        }

        public static int CalculateBuildingPower(IReadOnlyList<RuntimeBuildingSlotState> buildingSlots)
        {
            if (buildingSlots == null)
                return 0;

            int totalBuildingLevels = 0;

            for (int i = 0; i < buildingSlots.Count; i++)
            {
                RuntimeBuildingSlotState slot = buildingSlots[i];
                if (slot == null || slot.IsEmpty)
                    continue;

                // Negative levels count as 0; slots at levels 2 and 3 plus one empty slot give
                // (2+3)*10 = 50.
                totalBuildingLevels += Mathf.Max(0, slot.CurrentLevel);
            }

            return totalBuildingLevels * 10;
        }

        public static int CalculateArmyPower(params RuntimeArmyGroup[] armyGroups)
        {
            int totalPower = 0;

            if (armyGroups == null)
                return totalPower;

            for (int i = 0; i < armyGroups.Length; i++)
            {
                RuntimeArmyGroup armyGroup = armyGroups[i];
                if (armyGroup == null)
                    continue;

                IReadOnlyList<RuntimeUnitStack> stacks = armyGroup.Stacks;
                for (int j = 0; j < stacks.Count; j++)
                {
                    RuntimeUnitStack stack = stacks[j];
                    if (stack == null || stack.UnitData == null || stack.Count <= 0)
                        continue;

                    // Three level-2 units add 75*3 = 225; stacks with no unit data or a
                    // non-positive count add nothing.
                    totalPower += GetUnitPower(stack.UnitData.Level) * stack.Count;
                }
            }

            return totalPower;
        }

        public static int CalculateResourcePower(ResourceWallet wallet)
        {
            if (wallet == null)
                return 0;

            float resourceWeight = 0f;

            IReadOnlyList<ResourceStack> stacks = wallet.All;
            for (int i = 0; i < stacks.Count; i++)
            {
                ResourceStack stack = stacks[i];
                if (stack == null)
                    continue;

                // Amounts are clamped to 0..1000 before scaling: 250 wood gives 0.25*44 = 11, and
                // 1500 stone counts as a full 44.
                float normalizedFill = Mathf.Clamp(stack.Amount, 0, MaxResourceAmount)
                                       / (float)MaxResourceAmount;

                resourceWeight += normalizedFill * ResourceWeightPerSlot;
            }

            return Mathf.RoundToInt(resourceWeight);
        }

        public static int CalculatePlayerPower(GameRunState state)
        {
            if (state == null)
                return 0;

            int buildingPower = CalculateBuildingPower(state.BuildingSlots);

            int armyPower = CalculateArmyPower(
                state.GarrisonArmy,
                state.ExpeditionArmy
            );

            int resourcePower = CalculateResourcePower(state.Resources);

            // The sum is clamped to 0..1000; 600 army power plus 300 building plus 150 resource
            // power reports 1000.
            return Mathf.Clamp(
                buildingPower + armyPower + resourcePower,
                0,
                MaxResourceAmount
            );
        }

        public static float PickDifficultyK()
        {
            // With roll 0.42 the running sum goes 0.05, 0.15, 0.45, and the first sum above the
            // roll selects multiplier 1.00.
            float roll = Random.value;
            float cumulative = 0f;

            for (int i = 0; i < KValues.Length; i++)
            {
                cumulative += KWeights[i];
                if (roll < cumulative)
                    return KValues[i];
            }

            // Reached only when the roll is not below the final running sum, which can happen at
            // roll 1.0 or through float rounding; the largest multiplier is returned.
            return KValues[KValues.Length - 1];
        }

        public static int CalculateDangerScore(int playerPower, int turn, float k)
        {
            // Power 500 on turn 10 with k 1.08 gives 0.5*10*8*1.08 = 43.2, rounded to 43 and
            // clamped to 0..1000.
            return Mathf.Clamp(Mathf.RoundToInt((playerPower / (float)MaxResourceAmount) * turn * 8f * k), 0, MaxResourceAmount);
        }

        public static int CalculateDangerScore(GameRunState state)
        {
            if (state == null)
                return 0;

            int playerPower = CalculatePlayerPower(state);
            int turn = state.CurrentTurn;
            float k = PickDifficultyK();

            return CalculateDangerScore(playerPower, turn, k);
        }

        /// <summary>
        /// The bands are uneven: 43 maps to 1, 200 to 4, 800 to 7, and anything above 950 to 10.
        /// </summary>
        public static int ScoreToDangerLevel(int dangerScore)
        {
            if (dangerScore <= 50) return 1;
            if (dangerScore <= 100) return 2;
            if (dangerScore <= 150) return 3;
            if (dangerScore <= 350) return 4;
            if (dangerScore <= 550) return 5;
            if (dangerScore <= 750) return 6;
            if (dangerScore <= 850) return 7;
            if (dangerScore <= 900) return 8;
            if (dangerScore <= 950) return 9;

            return 10;
        }

        /// <summary>
        /// The multiplier is drawn again on every call, so two calls on an unchanged state can
        /// return different levels.
        /// </summary>
        public static int CalculateDangerLevel(GameRunState state)
        {
            int dangerScore = CalculateDangerScore(state);
            return ScoreToDangerLevel(dangerScore);
        }
    }
}
