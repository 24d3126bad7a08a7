using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Holds one maze level's layout, its treasure state and its unlock flag.
    /// </summary>
    internal class Level : ILevel
    {
        public Vector2 LocationChest;
        public Vector2 LocationFinish;
        public Vector2 LocationStart;
        public int Seed;
        public Vector2 Size;
        public MazeType Type;
        private bool unlocked;
        public Level()
        {
            Coins = new List<Coin>();
            Passages = new Dictionary<Vector2, Direction>();
        }

        public List<Coin> Coins { get; private set; }
        /// <summary>
        ///     Sides opened in the editor on top of the generated maze, by tile
        /// </summary>
        public Dictionary<Vector2, Direction> Passages { get; private set; }
        public bool FoundChest { get; private set; }

        public int Id { get; set; }

        /// <summary>
        ///     Retrieves coins, that were collected in previous games
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Coin> GetCollectedCoins()
        {
            return Coins.Where(c => c.Collected);
        }

        /// <summary>
        ///     Marks the coin with the given id as found
        /// </summary>
        /// <param name="id"></param>
        public void FoundCoin(int id)
        {
            // An id with no matching coin leaves c null, so the next line throws
            // NullReferenceException.
            var c = Coins.FirstOrDefault(coin => coin.Id == id);
            c.Collected = true;
        }

        /// <summary>
        ///     Marks the chest of the level as found
        /// </summary>
        public void FlagChestAsFound()
        {
            FoundChest = true;
        }


        /// <summary>
        ///     Sets the treasure state of this level for restauration
        /// </summary>
        /// <param name="collectedCoinIds"></param>
        /// <param name="foundChest"></param>
        public void LoadTreasureProgress(List<int> collectedCoinIds, bool foundChest)
        {
            // Entries are used as list indexes, not matched against Coin.Id, so this relies on
            // each coin's Id equalling its position in Coins; an id outside the list throws
            // ArgumentOutOfRangeException.
            foreach (var c in collectedCoinIds) Coins[c].Collected = true;

            FoundChest = foundChest;
        }


        /// <summary>
        ///     Serializes the treasure state of this level for persistent storage
        /// </summary>
        /// <returns></returns>
        public string GetTreasureDataAsString()
        {
            // Format is "id;coinIds;chest", with coin ids joined by ':' and the chest as 1 or 0,
            // e.g. level 3 with coins 0 and 2 collected and no chest gives "3;0:2;0". With no
            // collected coins the middle field is empty: "3;;0".
            var s = Id + ";";
            if (Coins.Any(c => c.Collected))
            {
                foreach (var c in Coins.Where(c => c.Collected)) s += string.Format("{0}:", c.Id);
                // Drops the trailing ':' added after the last id.
                s = s.Remove(s.Length - 1);
            }
            s += ";";
            s += FoundChest ? 1 : 0;
            return s;
        }


        /// <summary>
        ///     Retrieves the locations of all coins of this level
        /// </summary>
        /// <param name="filter">0 = all coins, 1 = not collected coins only, 2 = collected coins only</param>
        /// <returns></returns>
        public IEnumerable<Vector2> GetCoinLocations(int filter = 0)
        {
            // Any filter value other than 0, 1 or 2 yields an empty sequence.
            switch (filter)
            {
                case 0:
                    foreach (var c in Coins) yield return c.Location;
                    break;
                case 1:
                    foreach (var c in Coins.Where(c => !c.Collected)) yield return c.Location;
                    break;
                case 2:
                    foreach (var c in Coins.Where(c => c.Collected)) yield return c.Location;
                    break;
            }
        }


        /// <summary>
        ///     Retrieves locations of objects like start, finish and maybe chest
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Vector2> GetObjectLocations()
        {
            List<Vector2> l = new List<Vector2>();
            l.Add(LocationStart);
            l.Add(LocationFinish);
            // The chest is left out once found, so callers get two or three locations.
            if (!FoundChest) l.Add(LocationChest);
            return l;
        }

        /// <summary>
        ///     Sets the state of this level to unlocked, so the player can advance to this level
        /// </summary>
        public void Unlock()
        {
            unlocked = true;
        }

        public int GetId()
        {
            return Id;
        }

        public bool Unlocked()
        {
            return unlocked;
        }

        public Vector2 GetSize()
        {
            return Size;
        }

        public MazeType GetLevelType()
        {
            return Type;
        }

        public int GetSeed()
        {
            return Seed;
        }
    }
}
