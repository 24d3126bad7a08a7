namespace Core 
{  
    public enum TileFlag  
    {  
        /// <summary>
        /// Values are ordinal states, not combinable bits, since Current equals Marked | Walked.
        /// </summary>
        Floor = 0,  
        Marked = 1,  
        Walked = 2,  
        Current = 3, //cell which is about to be worked with  
        Solved = 4 //if Tile is in solved path  
    }  
}  
