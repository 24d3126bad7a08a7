/*
 * Names the two kinds of treasure: a chest or a coin.
 */
namespace Core  
{  
    public enum TreasureType  
    {  
        Chest,  
        Coin  
    }  
  
}  
