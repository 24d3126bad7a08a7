/*
 * Lists the three game modes a game can run in: single, endless or dark.
 */
namespace Core  
{  
    public enum GameMode  
    {  
        Single,  
        Endless,  
        Dark  
    }  
}  
