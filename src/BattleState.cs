/*
 * Names the four battle actions and the three battle outcomes.
 */
namespace KingReborn
{
    public enum BattleAction
    {
        Attack,
        Defense,
        KingsRoar,
        Retreat
    }

    public enum BattleOutcome
    {
        Victory,
        Defeat,
        Retreat
    }
}
