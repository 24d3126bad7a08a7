/*
 * Defines the contract for buyable upgrades: an id, a coin cost and unlock state set through
 * SetData and Unlock, and persistence through GetDataAsString. Activate reports its result to a
 * registered callback as an UpgradeAction with a state and a path.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public enum UpgradeActionState
    {
        Activated,
        Deactivated
    }

    public class UpgradeAction
    {
        public UpgradeActionState State { get; set; }
        public IEnumerable<Vector2> Path { get; set; }
    }

    public interface IUpgrade
    {
        int Cost { get; }
        void Activate();
        void RegisterCallback(Action<UpgradeAction> callback);
        void Unlock();
        int Id { get; }
        bool Unlocked { get; }

        string GetDataAsString();
        void SetData(int id, int cost);
    }
}
