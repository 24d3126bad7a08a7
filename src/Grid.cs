/*
 * Keeps a two-dimensional tile array built by MazeGenerator, remembers which tiles are the start,
 * finish and chest, and turns player moves and positions into tile flags and callbacks. Generate
 * or GenerateNextLevel fills the array and finds those special tiles. FlagNeighbour then steps
 * from lastCurrentTile, which begins at start, and MarkTile moves the Current flag to a linked
 * neighbour. SetPlayerLocation rounds a continuous position to the nearest tile and either reports
 * the finish or collects treasure there. Every notification goes through a Register callback, and
 * Log calls the logger without a null check, so RegisterLogger must come before any path that
 * logs.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Core
{
    class Grid
    {
        /// <summary>
        /// Unit offsets for each direction, with Y growing downward because Up is -1; for example,
        /// Left from (3,4) gives (2,4).
        /// </summary>
        readonly Dictionary<Direction, int> DirectionX = new Dictionary<Direction, int>{ 
            {Direction.Left, -1}, {Direction.Right, 1}, { Direction.Up, 0}, {Direction.Down, 0} };
        readonly Dictionary<Direction, int> DirectionY = new Dictionary<Direction, int>{ 
            {Direction.Left, 0}, {Direction.Right, 0}, { Direction.Up, -1}, {Direction.Down, 1} };
        /// <summary>
        /// Indexed [x, y], as GetTile and RemoveCoins read it.
        /// </summary>
        private Tile[,] tiles;
        public Vector2 Size { get { return new Vector2(width, height); } }
        public int Seed { get; private set; }
        public MazeType Type { get; private set; }
        private Action<string> log;
        private Action<Vector2> neighbourFlagged;
        private Action<ITile> tileChanged;
        private Action<Vector2,TreasureType> collectedTreasure;
        private Action<Vector2,TreasureType> markedTreasure;
        private Action markedFinish;
        private Action reachedFinish;
        private int height;
        private int width;
        private Tile start;
        private Tile finish;
        private Tile chest;
        /// <summary>
        /// Locations are compared within this margin. Integer coordinates differ by at least 1, so
        /// for them it means exact equality.
        /// </summary>
        private double tolerance = 0.002;
        /// <summary>
        /// The tile holding the Current flag. FlagNeighbour steps from it, and MarkTile only moves
        /// the flag to one of its Neighbours.
        /// </summary>
        private Tile lastCurrentTile;
        /// <summary>
        /// The last position given to SetPlayerLocation. MarkTile's non-player branch and
        /// GetPlayerTile read it.
        /// </summary>
        private Vector2d playerLocation;

        public void RegisterLogger(Action<string> log)
        {
            this.log = log;
        }

        public void RegisterNeighbourFlaggedCallback(Action<Vector2> callback)
        {
            neighbourFlagged = callback;
        }

        public void RegisterTileChangedCallback(Action<ITile> callback)
        {
            tileChanged = callback;
        }

        public void RegisterCollectedTreasureCallback(Action<Vector2,TreasureType> callback)
        {
            collectedTreasure = callback;
        }

        public void RegisterMarkedTreasureCallback(Action<Vector2,TreasureType> callback)
        {
            markedTreasure = callback;
        }

        public void RegisterMarkedFinishCallback(Action callback)
        {
            markedFinish = callback;
        }

        public void RegisterReachedFinishCallback(Action callback)
        {
            reachedFinish = callback;
        }

        void Log(object message)
        {
            log(message.ToString());
        }

        /// <summary>
        /// Copies into a new list, so callers get an empty list rather than an exception before any
        /// grid exists.
        /// </summary>
        public IEnumerable<Tile> GetTiles()
        {
            var result = new List<Tile>();
            if(tiles != null)
            foreach(var tile in tiles)
                result.Add(tile);
            return result;
        }

        /// <summary>
        /// Seed is read back from the generator after generation rather than taken from the
        /// argument.
        /// </summary>
        public void Generate(Vector2 size, MazeType type, int seed, bool spawnObjects = true)
        {
            height = size.Y;
            width = size.X;
            Type = type;
            var generator = new MazeGenerator();
            generator.RegisterLogger(Log);
            tiles = generator.GenerateGrid(size, type, seed, spawnObjects);
            Seed = generator.Seed;
            // The fields are cleared first, so a tile type missing from the new grid leaves its
            // field null rather than on a tile of the previous grid.
            start = finish = chest = null;
            foreach(var tile in tiles)
            {
                if (tile.Type == TileType.Start)
                    start = tile;
                else if (tile.Type == TileType.Finish)
                    finish = tile;
                else if (tile.Type == TileType.Chest)
                    chest = tile;
            }
        }

        /// <summary>
        /// The new seed comes from a Random seeded with the old one, so a given starting seed
        /// always yields the same chain of levels. Type is kept from the last Generate, and the
        /// current tiles are passed to the generator.
        /// </summary>
        public void GenerateNextLevel(Vector2 size)
        {
            width = size.X;
            height = size.Y;
            var generator = new MazeGenerator();
            generator.RegisterLogger(Log);

            var random = new Random(Seed);
            Seed = random.Next(int.MaxValue);
            tiles = generator.GenerateGrid(new Vector2(size.X, size.Y), Type, Seed, tiles);
            start = finish = chest = null;
            foreach(var tile in tiles)
            {
                if (tile.Type == TileType.Start)
                    start = tile;
                else if (tile.Type == TileType.Finish)
                    finish = tile;
                else if (tile.Type == TileType.Chest)
                    chest = tile;
            }
        }

        /// <summary>
        /// This needs a start tile to already exist, since GetStart() is dereferenced. The old tile
        /// becomes Floor and the start field moves to the new one.
        /// </summary>
        public void SetStart(Vector2 location)
        {
            GetStart().Type = TileType.Floor;
            start = GetTile(location);
            start.Type = TileType.Start;
        }

        /// <summary>
        /// Like SetStart, this needs an existing finish tile, because GetFinish() is dereferenced.
        /// </summary>
        public void SetFinish(Vector2 location)
        {
            GetFinish().Type = TileType.Floor;
            finish = GetTile(location);
            finish.Type = TileType.Finish;
        }

        /// <summary>
        /// Needs a chest tile. The chest field becomes null once the chest is collected or removed,
        /// and then this call would dereference null.
        /// </summary>
        public void SetChest(Vector2 location)
        {
            GetChest().Type = TileType.Floor;
            chest = GetTile(location);
            chest.Type = TileType.Chest;
        }

        public Tile GetTile(int x, int y)
        {
            // There is no bounds check here; callers such as MarkTile test IsOutOfBounds first.
            return tiles[x, y];
        }

        public Tile GetTile(Vector2 location)
        {
            return GetTile(location.X, location.Y);
        }

        public Tile GetStart()
        {
            return start;
        }

        public Tile GetFinish()
        {
            return finish;
        }

        public Tile GetChest()
        {
            return chest;
        }

        /// <summary>
        /// With player input and a tile adjacent through Neighbours, the Current flag moves: the
        /// old tile becomes Marked and tileChanged fires for the old tile and then the new one.
        /// Otherwise the tile becomes Walked, but only if it is the tile the player stands on.
        /// Player input needs lastCurrentTile to be set, which FlagNeighbour does.
        /// </summary>
        public void MarkTile(Vector2 location, bool playerInput = true)
        {
            if (IsOutOfBounds(location))
                return;

            var tile = GetTile(location);
            var marked = false;

            if (playerInput && lastCurrentTile.Neighbours.Contains(tile))
            {
                tile.Flag = TileFlag.Current;
                lastCurrentTile.Flag = TileFlag.Marked;
                
                if (tileChanged != null)
                    tileChanged(lastCurrentTile);

                // Reassigned before neighbourFlagged, so the callback receives the new tile's
                // location.
                lastCurrentTile = tile;
                
                if (neighbourFlagged != null)
                    neighbourFlagged(lastCurrentTile.Location);
                
                marked = true;
                // The integer overload only reports treasure as marked. It does not change any
                // tile.
                CheckForTreasure(location);
            }
            else
            {
                // Adding 0.5 and truncating rounds to the nearest tile: 2.6 gives 3 and 2.4 gives
                // 2.
                var roundX = (int)(playerLocation.X + 0.5);
                var roundY = (int)(playerLocation.Y + 0.5);
                if (SameLocation(new Vector2(roundX, roundY), location, tolerance))
                {
                    tile.Flag = TileFlag.Walked;
                    marked = true;
                }
            }

            if (marked && tileChanged != null)
                tileChanged(tile);
        }

        /// <summary>
        /// Reports the chest if it lies at the location, otherwise the first coin there. It does
        /// nothing when no markedTreasure callback is registered.
        /// </summary>
        void CheckForTreasure(Vector2 location)
        {
            if (markedTreasure != null)
            {
                Tile tile = null;
                if (chest != null && SameLocation(location, chest.Location, tolerance))
                {
                    tile = chest;
                    markedTreasure(tile.Location, TreasureType.Chest);
                }
                else {
                    // The assignment inside the condition captures the matching coin tile. The
                    // method returns silently when there are no coins or none at this location.
                    if (!GetTiles().Any(t => t.Type == TileType.Coin) || (tile = GetTiles().Where(t => t.Type == TileType.Coin).FirstOrDefault(t2 => SameLocation(location, t2.Location, tolerance))) == null)
                        return;

                    Log("marked treasure @ " + location);
                    markedTreasure(tile.Location, TreasureType.Coin);
                }
            }
        }

        /// <summary>
        /// Collecting reports the treasure, then turns its tile into Floor and drops the chest field,
        /// so it cannot be collected twice.
        /// </summary>
        void CheckForTreasure(Vector2d location)
        {
            if (collectedTreasure != null)
            {
                Tile tile = null;
                if (chest != null && SameLocation(location, chest.Location, tolerance))
                {
                    tile = chest;
                    // The field is cleared before the callback so later checks skip the chest. Its
                    // tile type changes to Floor further down.
                    chest = null;
                    collectedTreasure(tile.Location, TreasureType.Chest);
                }
                else
                {
                    if (!GetTiles().Any(t => t.Type == TileType.Coin) ||
                        (tile = GetTiles().Where(t => t.Type == TileType.Coin).FirstOrDefault(t2 => SameLocation(location, t2.Location, tolerance))) == null)
                        return;
                    collectedTreasure(tile.Location, TreasureType.Coin);
                }

                if (tile != null)
                {
                    Log("collected treasure @ " + location);
                    // Turning the tile into Floor stops GetCoins and later checks from finding the
                    // coin or chest again.
                    tile.Type = TileType.Floor;
                }
            }
        }

        /// <summary>
        /// Compares a double position with tile coordinates, which is how a rounded player position
        /// is matched against chest, coin and finish tiles.
        /// </summary>
        bool SameLocation(Vector2d one, Vector2 two, double tolerance)
        {
            return Math.Abs(one.X - two.X) <= tolerance &&
                Math.Abs(one.Y - two.Y) <= tolerance;
        }
        bool SameLocation(Vector2 one, Vector2 two, double tolerance)
        {
            return Math.Abs(two.X - one.X) <= tolerance &&
                Math.Abs(two.Y - one.Y) <= tolerance;
        }

        bool IsOutOfBounds(Vector2 location)
        {
            // Bounds come from the width and height of the last generation, not from the array.
            // With a size of 10x10, valid coordinates are 0 to 9.
            return location.X < 0 || location.Y < 0 || location.X > Size.X-1 || location.Y > Size.Y-1;
        }

        public void FlagNeighbour(Direction direction, TileFlag flag)
        {
            // The first call falls back to start without setting its Current flag, unlike
            // InitializeLastCurrentTile.
            if (lastCurrentTile == null)
                lastCurrentTile = start;

            var x = lastCurrentTile.Location.X + this.DirectionX[direction];
            var y = lastCurrentTile.Location.Y + this.DirectionY[direction];
            var location = new Vector2(x, y);

            // Stepping Right from the finish flags the finish Marked and fires markedFinish before
            // MarkTile runs on the tile to its right.
            if(lastCurrentTile == finish && direction == Direction.Right)
            {
                if (markedFinish != null)
                    markedFinish();

                finish.Flag = TileFlag.Marked;
                if (tileChanged != null)
                    tileChanged(finish);

                Log("markedFinish @ " + location);
            }
             
            MarkTile(location);
        }

        /// <summary>
        /// Needs a start tile, so it must run after a grid with a start is generated.
        /// </summary>
        public void InitializeLastCurrentTile()
        {
            lastCurrentTile = start;
            lastCurrentTile.Flag = TileFlag.Current;
        }

        public void SetPlayerLocation(Vector2d location, bool lastWaypoint = false)
        {
            playerLocation = location;
            var roundX = (int)(playerLocation.X + 0.5);
            var roundY = (int)(playerLocation.Y + 0.5);
            // The parameter is replaced by the rounded position, so the finish and treasure checks
            // compare whole tile coordinates.
            location = new Vector2d(roundX, roundY);
            // lastWaypoint is tested first, so finish is only dereferenced on the last waypoint.
            // Without a reachedFinish callback, the finish tile is still checked for treasure.
            if (lastWaypoint && SameLocation(location, finish.Location, tolerance) && reachedFinish != null)
            {
                Log("reached finish @ " + location);
                reachedFinish();
                return;
            }

            CheckForTreasure(location);
        }

        /// <summary>
        /// Registered callbacks, Seed, Type and the stored width and height are left unchanged.
        /// </summary>
        public void Reset()
        {
            chest = null;
            finish = null;
            start = null;
            tiles = new Tile[0, 0];
            playerLocation = null;
            lastCurrentTile = null;
        }

        public void RemoveChest()
        {
            if(chest != null)
                chest.Type = TileType.Floor;
            chest = null;
        }

        /// <summary>
        /// Each listed tile becomes Floor whatever its current type. The coordinates are indexed
        /// directly, so they must lie inside the array.
        /// </summary>
        public void RemoveCoins(List<Vector2> coinLocations)
        {
            foreach (var location in coinLocations)
                tiles[location.X, location.Y].Type = TileType.Floor;
        }

        public IEnumerable<Tile> GetCoins()
        {
            foreach (var tile in tiles)
                if(tile.Type == TileType.Coin)
                    yield return tile;
        }

        /// <summary>
        /// objectLocations[0] is the start and [1] the finish; both entries must exist. A null
        /// entry keeps the current tile, which must then already exist because its Directions is
        /// updated below.
        /// </summary>
        public void SpawnTreasuresAndObjects(List<Vector2> coinLocations, List<Vector2> objectLocations)
        {
            foreach (var location in coinLocations)
                GetTile(location).Type = TileType.Coin;

            if (objectLocations[0] != null)
            {
                if (start != null)
                    start.Type = TileType.Floor;
                start = GetTile(objectLocations[0]);
                start.Type = TileType.Start;
            }
            // Sets bit 1 on the start tile here and bit 2 on the finish tile below, in the same
            // Directions bit field that OpenPassages ORs Direction values into.
            start.Directions |= 1;
            
            if (objectLocations[1] != null)
            {
                if (finish != null)
                    finish.Type = TileType.Floor;
                finish = GetTile(objectLocations[1]);
                finish.Type = TileType.Finish;
            }
            finish.Directions |= 2;

            // The chest is optional. Any earlier chest tile becomes Floor, as start and finish do.
            if (objectLocations.Count > 2 && objectLocations[2] != null)
            {
                if (chest != null)
                    chest.Type = TileType.Floor;
                chest = GetTile(objectLocations[2]);
                chest.Type = TileType.Chest;
            }
        }

        public void RemoveTreasures()
        {
            foreach (var tile in GetCoins())
                tile.Type = TileType.Floor;

            if (chest != null)
            {
                chest.Type = TileType.Floor;
                chest = null;            
            }
        }

        /// <summary>
        /// Needs SetPlayerLocation to have been called first, since playerLocation starts null and
        /// Reset clears it.
        /// </summary>
        public Tile GetPlayerTile()
        {
            return GetTile(new Vector2(playerLocation));
        }

        /// <summary>
        /// Before any move, the start tile counts as the last marked tile.
        /// </summary>
        internal Tile GetLastMarkedTile()
        {
            return lastCurrentTile ?? start;
        }


        /// <summary>
        /// Opens the given sides of a tile as MazeGenerator carves: a neighbour inside the grid gains
        /// the opposite side, and both Neighbours slots are linked. The slots follow the Direction
        /// bits (Left 0, Right 1, Up 2, Down 3), so the opposite of slot i is slot i ^ 1.
        /// </summary>
        public void OpenPassages(Vector2 location, Direction directions)
        {
            var tile = GetTile(location);
            tile.Directions |= (int) directions;
            for (var slot = 0; slot < 4; slot++)
            {
                var direction = (Direction) (1 << slot);
                var neighbour = new Vector2(location.X + DirectionX[direction], location.Y + DirectionY[direction]);
                // Sides that were not requested, or that lead off the grid, are skipped, but the
                // tile's own bits were already set above. For example, (0,0) opened Left and Down
                // keeps both bits but links only (0,1), which gains the Up bit.
                if ((directions & direction) == 0 || IsOutOfBounds(neighbour))
                    continue;
                var other = GetTile(neighbour);
                other.Directions |= 1 << (slot ^ 1);
                tile.Neighbours[slot] = other;
                other.Neighbours[slot ^ 1] = tile;
            }
        }

        /// <summary>
        /// Marks a tile Solved and notifies tileChanged. Like GetTile, it does no bounds check.
        /// </summary>
        public void MarkSolvedTile(Vector2 location)
        {
            var tile = GetTile(location);
            tile.Flag = TileFlag.Solved;
            if (tileChanged != null)
                tileChanged(tile);
        }
    }
}
