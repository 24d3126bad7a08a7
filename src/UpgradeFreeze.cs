using System;
using System.Timers;

namespace Core
{
    /// <summary>
    /// Pauses the game and resumes it after five seconds.
    /// </summary>
    internal class UpgradeFreeze : IUpgrade
    {
        private const double timerInterval = 5000;
        private Action<UpgradeAction> callback;
        private Game game;
        private Timer timer;

        public UpgradeFreeze()
        {
        }

        /// <summary>
        ///     returns the data for Stats.cs
        /// </summary>
        public string GetDataAsString()
        {
            // id;unlocked
            string data = string.Format("{0};{1}", Id, Unlocked ? 1 : 0);
            return data;
        }

        /// <summary>
        /// Must run before Activate, because it creates the timer and fetches the game.
        /// </summary>
        public void SetData(int id, int cost)
        {
            Cost = cost;
            Initialize(id);
        }

        public int Cost { get; private set; }

        /// <summary>
        ///     Activates this shop item.
        /// </summary>
        public void Activate()
        {
            // Toggles rather than sets. If the game is already paused, this resumes it, and the
            // timer pauses it again.
            game.TogglePause();
            timer.Start();
        }

        /// <summary>
        ///     Registers the callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void RegisterCallback(Action<UpgradeAction> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        ///     Makes the upgrade available for use.
        /// </summary>
        public void Unlock()
        {
            Unlocked = true;
        }

        /// <summary>
        ///     Gets the upgrade id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="IUpgrade" /> item is unlocked.
        /// </summary>
        /// <value>
        ///     <c>true</c> if unlocked; otherwise, <c>false</c>.
        /// </value>
        public bool Unlocked { get; private set; }

        private void Initialize(int id)
        {
            Id = id;
            timer = new Timer(timerInterval);
            timer.Elapsed += timer_Elapsed;
            game = Game.GetInstance();
        }

        /// <summary>
        /// Runs on a timer thread pool thread rather than the caller's thread.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            game.TogglePause();
            timer.Stop();
        }
    }
}
