/*
 * Exposes a level's id, unlock state, size, maze type and seed through getters only.
 */
namespace Core  
{  
    public interface ILevel  
    {  
        int GetId();  
        bool Unlocked();  
        Vector2 GetSize();  
        MazeType GetLevelType();  
        int GetSeed();  
    }  
}  
