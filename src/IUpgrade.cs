using System;  
  
namespace Core  
{  
    /// <summary>
    /// Purchasable upgrade; the callback receives the UpgradeAction triggered on activation.
    /// </summary>
    public interface IUpgrade  
    {  
        int Id { get; }  
        bool Unlocked { get; }  
        int Cost { get; }  
        void Activate();  
        void RegisterCallback(Action<UpgradeAction> callback);  
        void Unlock();  
        string GetDataAsString();  
        void SetData(int id, int cost);  
    }  
}  
