namespace Core  
{  
    //Alterations on top of perfect maze  
    public enum MazeType  
    {  
        RecursiveBacktracker = 0, //Perfect maze  
        Braid = 1, //Alteration of recursiveBacktracker which removes all dead ends  
        Prim = 2, //A version of Prims minimum spanning tree algorithm  
        HuntAndKill = 3 //Randomly hunt a slightly limited path and if there is no possibilty left look for other maze which still has dead ends and start another maze from there  
    }  
}  
