/*
 * Static hand-off between scenes that holds at most one pending battle input and one pending
 * result. It outlives scene loads. Setting either one clears the other, so the two never coexist.
 */
using UnityEngine;

namespace KingReborn
{
    public static class BattleSceneContext
    {
        public static BattleInputData PendingInput { get; private set; }
        public static BattleResultData PendingResult { get; private set; }

        public static bool HasPendingInput => PendingInput != null;
        public static bool HasPendingResult => PendingResult != null;

        public static void SetPendingInput(BattleInputData input)
        {
            PendingInput = input;
            PendingResult = null;
        }

        /// <summary>
        /// Reads without clearing, so repeated calls return the same input.
        /// </summary>
        public static BattleInputData PeekPendingInput()
        {
            return PendingInput;
        }

        public static void ClearPendingInput()
        {
            PendingInput = null;
        }

        public static void SetPendingResult(BattleResultData result)
        {
            PendingResult = result;
            PendingInput = null;
        }

        /// <summary>
        /// Read-once: returns the result and clears it, so a second call gives null.
        /// </summary>
        public static BattleResultData ConsumePendingResult()
        {
            BattleResultData result = PendingResult;
            PendingResult = null;
            return result;
        }

        public static void ClearAll()
        {
            PendingInput = null;
            PendingResult = null;
        }
    }
}
