/*
 * Finds a route through a maze of linked tiles by breadth-first search from the start tile to the
 * finish, optionally through the chest first. The public Solve overloads copy the tiles into the
 * tiles field, and the private Solve runs CalcPath once or twice and joins the segments in walking
 * order. Search results are kept in each tile's Parent link, so every run overwrites links left by
 * an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    class MazeSolver
    {
        Action<string> log;
        List<Tile> tiles;

        public void RegisterLogger(Action<string> log)
        {
            this.log = log;
        }

        void Log(object message) { log(message.ToString()); }

        public IEnumerable<Vector2> Solve(IEnumerable<Tile> tiles, bool withChest = false)
        {
            this.tiles = new List<Tile>(tiles);

            Tile start = this.tiles.FirstOrDefault(t => t.Type == TileType.Start);

            return Solve(start, withChest);
        }

        public IEnumerable<Vector2> Solve(IEnumerable<Tile> tiles, Tile start)
        {
            this.tiles = new List<Tile>(tiles);

            return Solve(start, false);
        }

        IEnumerable<Vector2> Solve(Tile start, bool withChest)
        {
            Tile current = start;
            // Backtracking in CalcPath stops at a null Parent, so each segment's origin must have
            // none, or stale links would extend the route.
            current.Parent = null;
            var ret = new List<Vector2>();
            if (withChest)
            {
                Tile chest = tiles.FirstOrDefault(t => t.Type == TileType.Chest);
                ret.AddRange(CalcPath(current, chest));
                current = chest;
                current.Parent = null;
            }


            Tile finish = tiles.FirstOrDefault(t => t.Type == TileType.Finish);
            ret.InsertRange(0, CalcPath(current, finish));

            // Both segments were collected backwards, the later segment put in front, so one
            // reversal gives start-to-finish order across the whole route.
            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// A tile gets its Parent only when first queued, and the queue is first-in first-out, so
        /// the chain back from the target has the fewest steps. Locations come out target-first and
        /// leave out the origin itself.
        /// </summary>
        IEnumerable<Vector2> CalcPath(Tile current, Tile target)
        {
            List<Tile> queue = new List<Tile>();
            List<Tile> done = new List<Tile>();
            while (current != target)
            {
                foreach (Tile n in current.Neighbours)
                {
                    if (n == null || done.Contains(n) || queue.Contains(n))
                        continue;
                    n.Parent = current;
                    queue.Add(n);
                }
                done.Add(current);
                if (queue.Count > 0)
                {
                    current = queue[0];
                    queue.RemoveAt(0);
                }
                else
                    break;
            }
            while (current.Parent != null)
            {
                Vector2 spot = current.Location;
                current = current.Parent;
                yield return spot;
            }
        }
    }
}
