/*
 * Builds a rectangular maze as a grid of Tile objects. Initialize seeds a single Random and
 * creates tiles that have no passages. A carving routine then links neighbouring tiles by setting
 * matching direction bits and Neighbours references on both sides. SetStartAndFinish marks a Start
 * tile and a Finish tile, and SpawnTreasures can add a chest and coins. Every carving routine
 * treats a tile whose Directions is 0 as unvisited, and all randomness goes through the one seeded
 * Random, so the same size, type and seed reproduce the same maze while the order of random draws
 * stays unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public class MazeGenerator
    {
        #region Constants

        /// <summary>
        /// Column offset for one step in each direction; paired with DirectionY to find the
        /// neighbouring cell.
        /// </summary>
        private readonly Dictionary<Direction, int> DirectionX = new Dictionary<Direction, int>
        {
            {Direction.Left, -1},
            {Direction.Right, 1},
            {Direction.Up, 0},
            {Direction.Down, 0}
        };

        private readonly Dictionary<Direction, int> DirectionY = new Dictionary<Direction, int>
        {
            {Direction.Left, 0},
            {Direction.Right, 0},
            {Direction.Up, -1},
            {Direction.Down, 1}
        };

        /// <summary>
        /// Slot in a tile's Neighbours array for each direction, so Left uses slot 0 and Down slot
        /// 3.
        /// </summary>
        private readonly Dictionary<Direction, int> Directions = new Dictionary<Direction, int>
        {
            {Direction.Left, 0},
            {Direction.Right, 1},
            {Direction.Up, 2},
            {Direction.Down, 3}
        };

        /// <summary>
        /// Signed step used only by RemoveDeadEnds to reach the cell opposite a dead end's single
        /// opening: an opening to the Left gives +1, one column to the right.
        /// </summary>
        private readonly Dictionary<Direction, int> OppositeDirection = new Dictionary<Direction, int>
        {
            {Direction.Up, 1},
            {Direction.Down, -1},
            {Direction.Left, 1},
            {Direction.Right, -1}
        };

        private readonly Dictionary<Direction, Direction> Opposites = new Dictionary<Direction, Direction>
        {
            {Direction.Up, Direction.Down},
            {Direction.Down, Direction.Up},
            {Direction.Left, Direction.Right},
            {Direction.Right, Direction.Left}
        };

        #endregion

        #region Public fields

        /// <summary>
        /// The seed used by the latest generation, including one drawn when 0 was passed in;
        /// passing it back with the same size and type reproduces the maze.
        /// </summary>
        public int Seed { get; private set; }

        #endregion

        #region Private fields

        private int width;
        private int height;
        private Tile[,] tiles;
        private Random rnd;
        private Tile start;
        private Tile finish;

        #endregion

        private Action<string> log;

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        private void Log(object message)
        {
            log(message.ToString());
        }

        #region Methods for generating the grids

        /// <summary>
        /// Order matters: start and finish are set after carving and before treasures, and
        /// SpawnTreasure writes only onto Floor tiles, so treasures never replace Start or Finish.
        /// Braid carves a perfect maze first and then opens its dead ends, which adds loops.
        /// </summary>
        internal Tile[,] GenerateGrid(Vector2 size, MazeType type, int seed, bool spawnObjects = true)
        {
            Initialize(size.X, size.Y, seed);

            switch (type)
            {
                case MazeType.RecursiveBacktracker:
                    GenerateRecursiveBacktracker(new Vector2(rnd.Next(width), rnd.Next(height)));
                    break;
                case MazeType.Braid:
                    GenerateRecursiveBacktracker(new Vector2(rnd.Next(width), rnd.Next(height)));
                    RemoveDeadEnds();
                    break;
                case MazeType.Prim:
                    GeneratePrim();
                    break;
                case MazeType.HuntAndKill:
                    GenerateHuntAndKill();
                    break;
            }

            SetStartAndFinish();

            if (spawnObjects)
            {
                SpawnTreasures();
            }

            return tiles;
        }

        /// <summary>
        /// Builds a new grid of the given size and carves it outward from the Finish cell of grid,
        /// so the next maze begins where the previous one ended. If grid has no Finish tile,
        /// nothing is carved or marked and the blank tiles are returned; this overload never spawns
        /// treasures.
        /// </summary>
        internal Tile[,] GenerateGrid(Vector2 size, MazeType type, int seed, Tile[,] grid)
        {
            Initialize(size.X, size.Y, seed, grid);
            var startLocation = GetStartLocation(grid);
            if (startLocation != null)
            {
                // Moves the old finish column by the old grid's last column index: for a 10-wide
                // grid with finish at 9:4, GetUpperBound(0) is 9 and the new start is 0:4 on the
                // left edge.
                startLocation.X -= grid.GetUpperBound(0);
                switch (type)
                {
                    case MazeType.RecursiveBacktracker:
                        GenerateRecursiveBacktracker(startLocation);
                        break;
                    case MazeType.Prim:
                        GeneratePrim(startLocation);
                        break;
                    case MazeType.HuntAndKill:
                        GenerateHuntAndKill(startLocation);
                        break;
                    case MazeType.Braid:
                        GenerateRecursiveBacktracker(startLocation);
                        RemoveDeadEnds();
                        break;
                }

                SetStartAndFinish(startLocation);
            }
            return tiles;
        }

        public ITile[,] GenerateGrid(Vector2 size, MazeType type, int seed)
        {
            return GenerateGrid(size, type, seed, false);
        }

        /// <summary>
        /// Resets the Start and Finish tiles of grid to Floor in place and returns the location of
        /// the last Finish tile found, or null when there is none.
        /// </summary>
        private Vector2 GetStartLocation(Tile[,] grid)
        {
            Vector2 startLocation = null;
            for (var i = 0; i <= grid.GetUpperBound(0); i++)
            {
                for (var j = 0; j <= grid.GetUpperBound(1); j++)
                {
                    if (grid[i, j].Type == TileType.Start)
                    {
                        grid[i, j].Type = TileType.Floor;
                    }else if (grid[i, j].Type == TileType.Finish)
                    {
                        grid[i, j].Type = TileType.Floor;
                        startLocation = new Vector2(i, j);
                    }
                }
            }
            return startLocation;
        }

        /// <summary>
        /// A seed of 0 asks for a random one, which is drawn and then used to seed rnd, so Seed
        /// always holds the value that reproduces the run. Every tile is rebuilt with Directions 0,
        /// that is with no passages.
        /// </summary>
        private void Initialize(int width, int height, int seed, Tile[,] grid = null)
        {
            if (seed == 0)
            {
                rnd = new Random();
                seed = rnd.Next(int.MinValue, int.MaxValue);
                rnd = new Random(seed);
                Seed = seed;
            }
            else
            {
                rnd = new Random(seed);
                Seed = seed;
            }

            this.height = height;
            this.width = width;

            tiles = new Tile[width, height];

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    var tile = new Tile
                    {
                        Location = new Vector2(i, j),
                        Directions = 0
                    };
                    tiles[i, j] = tile;
                }
            }
        }

        /// <summary>
        /// Retries until start and finish are at least 75% of the longest span apart, the diagonal
        /// between the outermost tiles. For a 10x10 grid that is 0.75*12.73, about 9.5.
        /// startPosition is never changed, so start always stays on the left edge and finish on the
        /// right.
        /// </summary>
        private void SetStartAndFinish(Vector2 startLocation = null)
        {
            var startPosition = 0;
            var x = 0;
            var y = 0;
            var end1X = 0;
            var end1Y = 0;

            var maxDistance = Vector2.Distance(new Vector2(0, 0), new Vector2(width - 1, height - 1));

            if (startLocation != null)
            {
                x = startLocation.X;
                y = startLocation.Y;
                // With a fixed start, the target shrinks to the span from it to the farthest
                // corner on the right edge, so a start in any row still leaves a reachable target.
                maxDistance = Vector2.Distance(new Vector2(x, y), new Vector2(width - 1, y < height / 2 ? height - 1 : 0));
            }

            double distance = 0;

            // Each pass redraws the rows. For a 10x10 grid with startPosition 0, start row 0 and
            // finish row 0 are 9 apart, short of 9.5, so it retries; rows 0 and 9 are 12.73 apart
            // and are accepted.
            while (distance < maxDistance * 0.75)
            {
                switch (startPosition)
                {
                    case 0:
                        if(startLocation == null) y = rnd.Next(height);
                        end1X = width - 1;
                        end1Y = rnd.Next(height);
                        break;
                    case 1:
                        if (startLocation == null)
                        {
                            y = rnd.Next(height);
                            x = width - 1;
                        }
                        end1X = 0;
                        end1Y = rnd.Next(height);
                        break;
                    case 2:
                        if (startLocation == null) x = rnd.Next(width);
                        end1Y = height - 1;
                        end1X = rnd.Next(width);
                        break;
                    case 3:
                        if (startLocation == null)
                        {
                            x = rnd.Next(width);
                            y = height - 1;
                        }
                        end1Y = 0;
                        end1X = rnd.Next(width);
                        break;
                }

                distance = Vector2.Distance(new Vector2(x, y), new Vector2(end1X, end1Y));
            }

            // Tile types are set only after the loop settles; GetStartLocation later looks for the
            // Finish type to chain the next maze.
            start = tiles[x, y];
            start.Type = TileType.Start;
            finish = tiles[end1X, end1Y];
            finish.Type = TileType.Finish;
        }

        /// <summary>
        /// One chest, then coins for 7.5% of the cells, truncated: a 10x10 grid gets 7 coins and a
        /// 3x3 grid none.
        /// </summary>
        private void SpawnTreasures()
        {
            SpawnTreasure(TileType.Chest);
            var amount = (int)(width * height * 0.075);
            for (var i = 0; i < amount; i++)
            {
                SpawnTreasure(TileType.Coin);
            }
        }

        /// <summary>
        /// Redraws random cells until one has type Floor, so Start, Finish and earlier treasures
        /// are not overwritten; the loop has no other exit.
        /// </summary>
        private void SpawnTreasure(TileType type)
        {
            int i = rnd.Next(width), j = rnd.Next(height);
            while (tiles[i,j].Type != TileType.Floor)
            {
                i = rnd.Next(width);
                j = rnd.Next(height);
            }
            tiles[i, j].Type = type;
        }

        /// <summary>
        /// Depth-first carve: tries the four directions in random order and, for each in-bounds
        /// neighbour that still has no passages, links the two cells and recurses from the
        /// neighbour. Each remaining direction is checked again after a recursive call returns,
        /// because deeper calls may have visited that neighbour meanwhile. Recursion depth grows
        /// with the length of the carved path.
        /// </summary>
        private void GenerateRecursiveBacktracker(Vector2 currentLocation)
        {
            var listofdirections = new List<Direction> {Direction.Left, Direction.Right, Direction.Up, Direction.Down};

            // Random sort keys shuffle the directions; they are drawn once, when the foreach
            // starts.
            var directions = listofdirections.OrderBy(d => rnd.Next());
            foreach (var direction in directions)
            {
                var newlocationx = currentLocation.X + DirectionX[direction];
                var newlocationy = currentLocation.Y + DirectionY[direction];

                var newlocation = new Vector2(newlocationx, newlocationy);

                if (IsOutOfBounds(newlocation)) continue;

                if (GetTilePassages(newlocation) != 0) continue;

                // Both cells get the passage bit and a Neighbours back-link, so each side of a
                // passage agrees with the other.
                tiles[currentLocation.X, currentLocation.Y].Directions |= (int) direction;
                tiles[newlocationx, newlocationy].Directions |= (int) Opposites[direction];
                tiles[currentLocation.X, currentLocation.Y].Neighbours[Directions[direction]] =
                    tiles[newlocation.X, newlocation.Y];
                tiles[newlocation.X, newlocation.Y].Neighbours[Directions[Opposites[direction]]] =
                    tiles[currentLocation.X, currentLocation.Y];

                GenerateRecursiveBacktracker(newlocation);
            }
        }

        /// <summary>
        /// Opens each dead end, meaning a tile whose Directions is a single bit, by carving through
        /// the opposite wall into the next cell, whatever that cell already has, which creates a
        /// loop. The code treats bits 1 and 2 as horizontal and 4 and 8 as vertical; a dead end
        /// whose opposite side is the grid edge stays as it is.
        /// </summary>
        private void RemoveDeadEnds()
        {
            foreach (var t in tiles)
            {
                var location = t.Location;
                var oldLocation = new Vector2(location.X, location.Y);
                Vector2 newLocation = null;
                // Zero, two or more passages match no case, so newLocation stays null and the tile
                // is skipped.
                var passages = t.Directions;

                switch (passages)
                {
                    case 1:
                    case 2:
                        newLocation =
                            new Vector2(location.X + OppositeDirection[(Direction) passages], oldLocation.Y);
                        break;
                    case 4:
                    case 8:
                        newLocation =
                            new Vector2(location.X, location.Y + OppositeDirection[(Direction) passages]);
                        break;
                }

                if (newLocation == null || IsOutOfBounds(newLocation)) continue;
                tiles[oldLocation.X, oldLocation.Y].Directions |= (int) Opposites[(Direction) passages];
                tiles[newLocation.X, newLocation.Y].Directions |= passages;
                tiles[oldLocation.X, oldLocation.Y].Neighbours[Directions[Opposites[(Direction) passages]]] =
                    tiles[newLocation.X, newLocation.Y];
                tiles[newLocation.X, newLocation.Y].Neighbours[Directions[(Direction) passages]] =
                    tiles[oldLocation.X, oldLocation.Y];
            }
        }

        /// <summary>
        /// Grows the maze from one cell through a pool of frontier cells. Each round picks a random
        /// pool member, carves into one of its unvisited neighbours chosen at random and adds that
        /// neighbour to the pool. A member leaves once it had at most one unvisited neighbour in a
        /// round, and the loop ends when the pool is empty.
        /// </summary>
        private void GeneratePrim(Vector2 startLocation = null)
        {
            int x, y;
            if (startLocation != null)
            {
                x = startLocation.X;
                y = startLocation.Y;
            }
            else
            {
                x = rnd.Next(width);
                y = rnd.Next(height);
            }
            var pool = new List<Tile>{tiles[x, y]};
            while (pool.Any())
            {
                var index = rnd.Next(pool.Count);
                var tile = pool[index];
                var location = tile.Location;
                // Copied into a list so the shuffle is drawn once and Any, First and Count all see
                // the same order.
                var directions = new List<Direction>(
                    UnvisitedNeighbours(location).OrderBy(n => rnd.Next()));
                if (directions.Any())
                {
                    var direction = directions.First();
                    var newx = location.X + DirectionX[direction];
                    var newy = location.Y + DirectionY[direction];
                    tiles[location.X, location.Y].Directions |= (int) direction;
                    tiles[newx, newy].Directions |= (int) Opposites[direction];
                    tiles[location.X, location.Y].Neighbours[Directions[direction]] = tiles[newx, newy];
                    tiles[newx, newy].Neighbours[Directions[Opposites[direction]]] = tiles[location.X, location.Y];
                    pool.Add(tiles[newx, newy]);
                }
                // With one option the carve just used it, and with none there was nothing to do;
                // either way the tile has no unvisited neighbours left.
                if (directions.Count <= 1)
                {
                    pool.Remove(tile);
                }
            }
        }

        /// <summary>
        /// Random walk that carves into unvisited neighbours until stuck, then hunts: it joins the
        /// first unvisited tile that touches a visited one to that neighbour and resumes walking
        /// from it. The loop runs while any tile still has Directions 0.
        /// </summary>
        private void GenerateHuntAndKill(Vector2 startLocation = null)
        {
            int x, y;
            if (startLocation != null)
            {
                x = startLocation.X;
                y = startLocation.Y;
            }
            else
            {
                x = rnd.Next(width - 1);
                y = rnd.Next(height - 1);
            }
            var tileList  = new List<Tile>();
            foreach (var tile in tiles)
            {
                tileList.Add(tile);
            }
            var currentTile = new Vector2(x, y);
            while (tileList.Any(t => t.Directions == 0))
            {
                // A deferred query: Any and First each rerun the shuffle and draw fresh random
                // numbers, and the direction taken comes from the second shuffle.
                var directions = UnvisitedNeighbours(new Vector2(currentTile.X, currentTile.Y)).OrderBy(d => rnd.Next());
                if (directions.Any())
                {
                    var direction = directions.First();
                    var newx = currentTile.X + DirectionX[direction];
                    var newy = currentTile.Y + DirectionY[direction];
                    tiles[currentTile.X, currentTile.Y].Directions |= (int) direction;
                    tiles[newx, newy].Directions |= (int) Opposites[direction];
                    tiles[currentTile.X, currentTile.Y].Neighbours[Directions[direction]] = tiles[newx, newy];
                    tiles[newx, newy].Neighbours[Directions[Opposites[direction]]] = tiles[currentTile.X, currentTile.Y];
                    currentTile = new Vector2(newx, newy);
                }
                else
                {
                    List<Direction> visitedNeighbours = null;
                    // The predicate saves each candidate's visited neighbours in
                    // visitedNeighbours, so after First returns the variable holds the list for
                    // the matched tile. Enumerating a two-dimensional array advances the last
                    // index fastest, so the scan runs 0:0, 0:1 and on down the first column before
                    // the next.
                    var tile = tileList.First(t => t.Directions == 0 && (visitedNeighbours = VisitedNeighbours(t.Location).ToList()).Any());
                    var direction = visitedNeighbours.First();
                    currentTile = tile.Location;
                    var newTileVector = new Vector2(currentTile.X + DirectionX[direction], currentTile.Y + DirectionY[direction]);
                    var newTile = tiles[newTileVector.X, newTileVector.Y];

                    tile.Directions |= (int) direction;
                    newTile.Directions |= (int) Opposites[direction];
                    tile.Neighbours[Directions[direction]] = newTile;
                    newTile.Neighbours[Directions[Opposites[direction]]] = tile;
                }
                tileList = new List<Tile>();
                foreach (var tile in tiles)
                {
                    tileList.Add(tile);
                }
            }
        }

        private IEnumerable<Direction> UnvisitedNeighbours(Vector2 tileLocation)
        {
            var listofdirections =
                new List<Direction> {Direction.Left, Direction.Right, Direction.Up, Direction.Down};
            foreach (var s in listofdirections)
            {
                var newlocation = new Vector2(tileLocation.X + DirectionX[s], tileLocation.Y + DirectionY[s]);

                if (IsOutOfBounds(newlocation)) continue;

                if (GetTilePassages(newlocation) != 0) continue;

                yield return s;
            }
        }

        private IEnumerable<Direction> VisitedNeighbours(Vector2 tileLocation)
        {
            var listofdirections =
                new List<Direction> { Direction.Left, Direction.Right, Direction.Up, Direction.Down };
            foreach (var s in listofdirections)
            {
                var newlocation = new Vector2(tileLocation.X + DirectionX[s], tileLocation.Y + DirectionY[s]);

                if (IsOutOfBounds(newlocation)) continue;

                if (GetTilePassages(newlocation) != 0) yield return s;
            }
        }

        private bool IsOutOfBounds(Vector2 location)
        {
           if (location.X < 0 || location.Y < 0 || location.X > width - 1 || location.Y > height - 1) return true;
           return false;
        }

        private int GetTilePassages(Vector2 location)
        {
            return tiles[location.X, location.Y].Directions;
        }

        #endregion
    }
}
