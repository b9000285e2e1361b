/*
 * Names the eight kinds of building as a single enum.
 */
namespace KingReborn
{
    public enum BuildingType
    {
        Castle,
        Farm,
        LumberMill,
        Quarry,
        Mine,
        Barracks,
        ArcheryRange,
        ScoutTower
    }
}
