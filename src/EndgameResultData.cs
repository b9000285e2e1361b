/*
 * Serializable record of how a run ended: final versus required kingdom power, plus a summary.
 */
using System;

namespace KingReborn
{
    [Serializable]
    public class EndgameResultData
    {
        public RunEndState Result;
        public int FinalKingdomPower;
        public int RequiredKingdomPower;
        public string Summary;
    }
}
