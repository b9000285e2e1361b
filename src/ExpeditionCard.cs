/*
 * Serializable data for one expedition offer (location, danger level and reward list), with two
 * read-only properties that turn it into Russian display strings for the card UI. An enum value
 * outside the four listed locations shows a fixed "unknown" label.
 */
using System;
using System.Text;

namespace KingReborn
{
    [Serializable]
    public class ExpeditionCard
    {
        public ExpeditionLocationType Location;
        public int DangerLevel;
        public ResourceAmount[] Rewards;

        public string LocationDisplayName
        {
            get
            {
                switch (Location)
                {
                    case ExpeditionLocationType.Forest: return "Лес";
                    case ExpeditionLocationType.BanditCamp: return "Лагерь Бандитов";
                    case ExpeditionLocationType.OrcCamp: return "Лагерь Орков";
                    case ExpeditionLocationType.Mines: return "Шахты";
                    default: return "Неизвестно";
                }
            }
        }

        public string RewardsDisplayText
        {
            get
            {
                // A null or empty array shows a fixed "no rewards" text. Otherwise entries are
                // joined as "Type: Amount" with commas; for example, Wood 20 and Food 20 give
                // "Wood: 20, Food: 20".
                if (Rewards == null || Rewards.Length == 0)
                    return "Нет наград";

                var sb = new StringBuilder();
                for (int i = 0; i < Rewards.Length; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append($"{Rewards[i].Type}: {Rewards[i].Amount}");
                }
                return sb.ToString();
            }
        }
    }
}
