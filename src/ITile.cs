/*
 * Exposes one maze cell's type, open directions, location and flag through getters only.
 */
namespace Core  
{  
    public interface ITile  
    {  
        TileType GetTileType();  
        Direction GetDirections();  
        Vector2 GetLocation();  
        TileFlag GetFlags();  
    }  
}  
