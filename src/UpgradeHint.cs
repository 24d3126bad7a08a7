using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Finds a path from the last marked tile with MazeSolver and hands it to the registered
    /// callback.
    /// </summary>
    internal class UpgradeHint : IUpgrade
    {
        private Action<UpgradeAction> callback;
        private Game game;
        private Action<string> log;

        public int Id { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="IUpgrade" /> item is unlocked.
        /// </summary>
        /// <value>
        ///     <c>true</c> if unlocked; otherwise, <c>false</c>.
        /// </value>
        public bool Unlocked { get; private set; }

        /// <summary>
        ///     Gets the coin cost for the upgrade
        /// </summary>
        public int Cost { get; private set; }

        /// <summary>
        ///     Gets the data as string for Stats.cs
        /// </summary>
        public string GetDataAsString()
        {
            // id;unlocked
            string data = string.Format("{0};{1}", Id, Unlocked ? 1 : 0);
            return data;
        }

        /// <summary>
        /// Must run before Activate so that game is set.
        /// </summary>
        public void SetData(int id, int cost)
        {
            Cost = cost;
            Initialize(id);
        }

        /// <summary>
        ///     Triggers the action for this shop item.
        /// </summary>
        public void Activate()
        {
            Log("activating hint");
            var solver = new MazeSolver();
            IEnumerable<Tile> tiles = game.GetTiles().Cast<Tile>();
            Tile lastMarkedTile = game.GetLastMarkedTile();
            Log(lastMarkedTile);
            // path may be lazy and is passed to the logger and the callback unevaluated. Logging
            // it prints its type rather than its contents.
            IEnumerable<Vector2> path = solver.Solve(tiles, lastMarkedTile);
            Log(path);

            Log(callback);
            // the path with the tiles to the last marked tile is returned
            if (callback != null)
            {
                // State is left at its default, Activated.
                var action = new UpgradeAction {Path = path};
                callback(action);
            }
        }

        public void RegisterCallback(Action<UpgradeAction> callback)
        {
            this.callback = callback;
        }

        public void Unlock()
        {
            Unlocked = true;
        }

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        /// <summary>
        /// Does nothing until a logger is registered. Null messages are logged as a placeholder
        /// instead of throwing.
        /// </summary>
        private void Log(object message)
        {
            if (log != null)
                if (message != null)
                    log(message.ToString());
                else
                    log("message is null");
        }

        private void Initialize(int id)
        {
            Id = id;
            game = Game.GetInstance();
        }
    }
}
