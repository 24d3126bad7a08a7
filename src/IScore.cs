/*
 * Exposes the result of one level attempt through getters only: its total score, its level id, and
 * the chest, failure, time, coins and path quality of the run.
 */
namespace Core  
{  
    public interface IScore  
    {  
        int GetTotalScore();  
        int GetLevelId();  
        bool FoundChest { get; }  
        bool Failed { get; }  
        double TimeNeeded { get; }  
        int FoundCoins { get; }  
        bool FoundBestPath { get; }  
        bool FoundAdequatPath { get; }  
    }  
  
}  
