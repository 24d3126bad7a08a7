namespace Core  
{  
    /// <summary>
    /// Phases an upgrade action passes through, from starting to having elapsed.
    /// </summary>
    public enum UpgradeActionState  
    {  
        Started,  
        Elapsed  
    }  
}  
