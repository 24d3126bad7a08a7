/*
 * Marks what a maze cell holds: start, finish, chest, coin or nothing.
 */
namespace Core  
{  
    public enum TileType  
    {  
        Floor = 0,  
        Start = 1,  
        Finish = 2,  
        Chest = 3,  
        Coin = 4  
    }  
}  
