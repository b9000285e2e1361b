/*
 * Static holder for one expedition reward. Set copies a card's location, danger and reward array
 * reference and raises HasReward, ignoring a null card; Clear drops the flag and resets the values
 * to Forest, 0 and null.
 */
namespace KingReborn
{
    public static class PendingExpeditionReward
    {
        public static bool HasReward { get; private set; }
        public static ExpeditionLocationType Location { get; private set; }
        public static int DangerLevel { get; private set; }
        public static ResourceAmount[] Rewards { get; private set; }

        public static void Set(ExpeditionCard card)
        {
            if (card == null) return;
            HasReward = true;
            Location = card.Location;
            DangerLevel = card.DangerLevel;
            Rewards = card.Rewards;
        }

        public static void Clear()
        {
            HasReward = false;
            Location = ExpeditionLocationType.Forest;
            DangerLevel = 0;
            Rewards = null;
        }
    }
}
