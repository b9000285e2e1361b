/*
 * Declares two separate location enums; BanditCamp and OrcCamp appear in both but remain distinct
 * types.
 */
namespace KingReborn
{
    public enum ExpeditionLocationType
    {
        Forest,
        BanditCamp,
        OrcCamp,
        Mines
    }
    
    public enum LocationType
    {
        Ruins,      
        BanditCamp, 
        OrcCamp,    
        Mine,       
        Tower,      
        Temple      
    }
}
