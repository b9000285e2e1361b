/*
 * Declares run end states and the ways a location is resolved.
 */
namespace KingReborn
{
    public enum RunEndState
    {
        InProgress,
        Victory,
        Defeat
    }

    public enum LocationResolutionType
    {
        InstantReward,
        Event,
        Battle
    }
}
