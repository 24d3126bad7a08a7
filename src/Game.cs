/*
 * Runs one maze game as a single shared object that owns a Player and a Grid and wires their
 * callbacks to each other and to itself. Initialize builds a fresh player and grid, and on its
 * first call also loads the level and upgrade overviews, store and stats. LoadLevel or Generate
 * then build a maze, and Start places the player and prepares the score. Each MoveToNextWaypoint
 * call advances the player, and grid callbacks for marking and reaching the finish end the run.
 * Loading a level rebuilds the player and grid, so callbacks forwarded to them must be registered
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Core {
    public class Game {

        #region Fields

        /// <summary>
        /// Created lazily by GetInstance and returned by every later call.
        /// </summary>
        static Game instance;
        /// <summary>
        /// Set together with the grid's treasure callback in RegisterCollectedTreasureCallback,
        /// which is what lets CollectedTreasure call it without a null check.
        /// </summary>
        Action<Vector2, TreasureType> collectedTreasure;
        Level currentLevel = null;
        Grid grid;
        bool initialized;
        LevelOverview levelOverview;
        Action<string> log;
        /// <summary>
        /// Set by MarkedFinish and cleared by Initialize, Start and an endless-mode ReachedFinish;
        /// while set, Finished is true and a death no longer ends the run.
        /// </summary>
        bool markedFinish;
        GameMode mode;
        Action<IEnumerable<ITile>> newMazeGenerated;
        /// <summary>
        /// True after Initialize and after any maze generation, and false after Start, so Running
        /// reports false between building a maze and starting it.
        /// </summary>
        bool notStarted;
        bool paused;
        Player player;
        bool running;
        Score score;
        IUpgrade selectedUpgrade;
        Stats stats;
        Store store;
        UpgradeOverview upgradeOverview;

        #endregion

        #region Properties

        public GameMode Mode { get { return mode; } }
        public bool Finished => markedFinish || player.IsDead;
        public bool Running => running && !notStarted;
        public bool Failed => player.IsDead;
        public static double Version => 0.2;

        #endregion

        #region Constructors

        private Game() { }

        /// <summary>
        /// The private constructor leaves player and grid null, so Initialize has to run before
        /// most other members are used.
        /// </summary>
        public static Game GetInstance() => instance ?? (instance = new Game());
        #endregion

        #region Methods

        public IEnumerable<ITile> GetTiles() => grid.GetTiles().Cast<ITile>();
        public ITile GetTile(Vector2 location) => GetTile(location.X, location.Y);
        public ITile GetTile(int x, int y) => grid.GetTile(x, y);
        public Vector2 GetSize() => grid.Size;
        /// <summary>
        /// This parameterless method hides object.GetType on Game, so a call through a Game
        /// reference returns the maze type rather than the runtime type.
        /// </summary>
        public MazeType GetType() => grid.Type;

        public Vector2d GetPlayerLocation() => player.Location;
        public Vector2 GetPlayerTargetLocation() => player.TargetLocation;
        public double GetPlayerMovementSpeed() => player.MovementSpeed;

        public int GetSeed() => grid.Seed;

        public IEnumerable<IScore> GetScores() {
            var scores = new List<Score>(stats.GetScores());
            return scores.Cast<IScore>();
        }

        public IScore GetCurrentScore() => score;

        public int GetCoins() => store.GetCoins();

        /// <summary>
        /// Both lookups read the level overview's record for the id, not the maze that is currently
        /// running.
        /// </summary>
        public bool FoundChestInLevel(int levelId) => levelOverview.GetLevel(levelId).FoundChest;
        public int FoundCoinsInLevel(int levelId) => levelOverview.GetLevel(levelId).Coins.Count(c => c.Collected);

        /// <summary>
        /// Does nothing but log unless Initialize has run; it is meant to follow maze generation so
        /// that the grid has a start tile.
        /// </summary>
        public void Start() {
            if (initialized) {
                Log("Starting game");
                player.Location = new Vector2d(grid.GetStart().Location);
                // The grid's current-tile tracking is reset before the player's location is pushed
                // to it, so the new run does not begin from the previous run's tile.
                grid.InitializeLastCurrentTile();
                grid.SetPlayerLocation(player.Location, false);
                player.Waypoint = 0;
                player.InitializePath(grid.GetStart().Location);
                player.SetFirstTargetLocation();
                if (mode == GameMode.Endless)
                    grid.RemoveTreasures();
                var solver = new MazeSolver();
                solver.RegisterLogger(Log);
                // A length of -1 stays in place for the chest path when the grid has no chest, and
                // is passed to the score as is.
                int pathLength = -1;
                int pathLengthWithChest = -1;
                // Solving with false gives the route without the chest and with true the route
                // through it; the two point counts are what the score starts from.
                var path = new List<Vector2>(solver.Solve(grid.GetTiles(), false));
                pathLength = path.Count;
                if (grid.GetChest() != null) {
                    var pathChest = new List<Vector2>(solver.Solve(grid.GetTiles(), true));
                    pathLengthWithChest = pathChest.Count;
                }
                // Only single mode keeps a score; other modes run without one, so no score carries
                // over from an earlier level.
                if (mode == GameMode.Single) {
                    // The score is tied to currentLevel's id, so single mode needs a level loaded
                    // through LoadLevel or Generate before Start.
                    score = new Score(currentLevel.Id);
                    score.RegisterLogger(Log);
                    score.Start(pathLength, pathLengthWithChest);
                } else
                    score = null;
                // The finish flag is cleared here, so a maze that was solved or finished before
                // can be run again.
                running = true;
                notStarted = false;
                markedFinish = false;
                Log("everything started");
            } else {
                Log("game not initialized");
            }
        }

        /// <summary>
        /// Steps the player one time unit per call until running turns false, which happens only on
        /// a death in MoveToNextWaypoint or in ReachedFinish; if running is already false it
        /// returns at once.
        /// </summary>
        public void MoveToFinish() {
            while (running)
                MoveToNextWaypoint(1.0);
        }

        public ITile GetPlayerTile() {
            return grid.GetPlayerTile();
        }
        internal Tile GetLastMarkedTile() {
            return grid.GetLastMarkedTile();
        }

        public void ActivateUpgrade() {
            if (selectedUpgrade != null)
                selectedUpgrade.Activate();
        }

        public void SelectUpgrade(int id) {
            // GetUnlockedUpgrade fills selectedUpgrade through the out parameter, and the extra
            // wiring below runs only when it reports success.
            if (upgradeOverview.GetUnlockedUpgrade(out selectedUpgrade, id)) {
                Log("selected upgrade " + id);
                // This is the runtime type of the upgrade, compared exactly, so only an
                // UpgradeHint itself gets the hint callback and logger.
                var type = selectedUpgrade.GetType();
                if (type == typeof(UpgradeHint)) {
                    selectedUpgrade.RegisterCallback(UpgradeHintCallback);
                    ((UpgradeHint)selectedUpgrade).RegisterLogger(Log);
                }
            }
        }

        /// <summary>
        /// Marks at most the first five steps of the hint's path; a three-step path marks three
        /// tiles and an eight-step path marks five.
        /// </summary>
        void UpgradeHintCallback(UpgradeAction action) {
            var path = new List<Vector2>(action.Path);
            foreach (var pathStep in path.GetRange(0, Math.Min(5, path.Count)))
                grid.MarkSolvedTile(pathStep);
            if (score != null)
                score.UsedUpgrade();
        }

        /// <summary>
        /// While paused, MoveToNextWaypoint does nothing, and the score, present only in single
        /// mode, pauses its own timing too.
        /// </summary>
        internal void TogglePause() {
            paused = !paused;
            if (score != null)
                score.TogglePause();
            Log("toggle pause mode: " + paused);
        }

        private void LoadUpgradeOverviewFromString(string data) {
            Log("loading upgrades from file");
            upgradeOverview = UpgradeOverview.GetInstance();
            upgradeOverview.RegisterLogger(Log);
            upgradeOverview.LoadDataFromString(data);
        }

        public IEnumerable<IUpgrade> GetUpgrades() {
            return upgradeOverview.GetUnlockedUpgrades();
        }

        public void UnlockUpgrade(int id) {
            // The store's unlock is saved at once through stats.
            store.UnlockUpgrade(id);
            stats.SaveAllData();
        }

        private void LoadLevelOverview(string path) {
            levelOverview = LevelOverview.GetInstance();
            levelOverview.RegisterLogger(Log);
            levelOverview.LoadData(path);
        }

        private void LoadLevelOverviewFromString(string data) {
            levelOverview = LevelOverview.GetInstance();
            levelOverview.RegisterLogger(Log);
            levelOverview.LoadDataFromString(data);
        }

        public IEnumerable<ILevel> GetAllLevels() {
            var levels = new List<Level>(levelOverview.GetAllLevels());
            return levels.Cast<ILevel>();
        }

        /// <summary>
        /// Each call builds a new player and grid and rewires their callbacks, while the overviews,
        /// store and stats are only loaded on the first successful call; a failure is logged and
        /// rethrown.
        /// </summary>
        public void Initialize(string saveGamePath, string levelOverviewData, string upgradeOverviewData) {
            try {
                player = new Player();
                player.RegisterLogger(Log);
                player.Location = new Vector2d();
                player.MovementSpeed = 1;
                player.Path = new List<Vector2>();
                player.RegisterLogger(Log);
                player.RegisterReachedWaypointCallback(ReachedWaypoint);
                grid = new Grid();
                grid.RegisterLogger(Log);
                grid.RegisterMarkedFinishCallback(MarkedFinish);
                grid.RegisterReachedFinishCallback(ReachedFinish);
                grid.RegisterMarkedTreasureCallback(MarkedTreasure);
                // Every change of the player's location is forwarded to the grid, which tracks the
                // tile the player stands on.
                player.RegisterChangedLocationCallback(grid.SetPlayerLocation);
                if (!initialized) {
                    LoadLevelOverviewFromString(levelOverviewData);
                    LoadUpgradeOverviewFromString(upgradeOverviewData);
                    store = Store.GetInstance();
                    stats = Stats.GetInstance(saveGamePath);
                    stats.RegisterLogger(Log);
                    stats.LoadAllData();
                    // Levels are unlocked up to one past the highest completed one; a highest
                    // completed level of 3 passes 4.
                    levelOverview.UnlockLevels(stats.GetHighestCompletedLevel() + 1);
                }
                markedFinish = false;
                initialized = true;
                notStarted = true;
                Log("everything initialized");
            } catch (Exception ex) {
                Log(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reached only from Generate(Level), when initialized is already true, so the empty
        /// arguments are never read and only the player and grid are rebuilt.
        /// </summary>
        private void Initialize() {
            Initialize("", "", "");
        }

        public void SetPlayerMovementSpeed(float speed) {
            player.MovementSpeed = speed;
        }

        public void SetGameMode(GameMode mode) {
            this.mode = mode;
        }

        public void RegisterLogger(Action<string> log) {
            this.log = log;
        }

        public void RegisterTileChangedCallback(Action<ITile> callback) {
            grid.RegisterTileChangedCallback(callback);
        }

        public void RegisterNewMazeGeneratedCallback(Action<IEnumerable<ITile>> callback) {
            newMazeGenerated = callback;
        }

        public void RegisterCollectedTreasureCallback(Action<Vector2, TreasureType> callback) {
            collectedTreasure = callback;
            grid.RegisterCollectedTreasureCallback(CollectedTreasure);
        }

        public void RegisterChangedDirectionCallback(Action<Direction, Direction> callback) {
            player.RegisterChangedDirectionCallback(callback);
        }

        /// <summary>
        /// Coin locations and opened passages come from the current level, so currentLevel must be
        /// set before this runs.
        /// </summary>
        private void Generate(Vector2 size, MazeType type, int seed = 0) {
            // Tiles the grid reports as flagged neighbours become waypoints on the player's path.
            grid.RegisterNeighbourFlaggedCallback(AddWaypoint);
            grid.Generate(size, type, seed, false);
            foreach (var passage in currentLevel.Passages)
                grid.OpenPassages(passage.Key, passage.Value);
            var coinLocations = new List<Vector2>(currentLevel.GetCoinLocations(1));
            var objectLocations = new List<Vector2>(currentLevel.GetObjectLocations());
            grid.SpawnTreasuresAndObjects(coinLocations, objectLocations);
            // The maze-generated callback receives null here, unlike ContinueLevel, which passes
            // the tiles, so receivers must accept both.
            if (newMazeGenerated != null)
                newMazeGenerated(null);
            notStarted = true;
            Log("generated new level");
        }

        /// <summary>
        /// Without a level, the level overview generates one; the level becomes currentLevel before
        /// the grid is generated from its size, type and seed.
        /// </summary>
        private void Generate(Level level = null) {
            if (initialized) {
                Initialize();
                if (level == null)
                    level = levelOverview.GenerateLevel();
                currentLevel = level;
                Generate(level.Size, level.Type, level.Seed);
            }
        }

        public void Generate(int seed = 0, MazeType type = MazeType.HuntAndKill) {
            if (initialized) {
                // The maze type is handed to the level overview as its integer value along with
                // the seed.
                var level = levelOverview.GenerateLevel(seed, (int)type);
                Generate(level);
            }
        }

        public void LoadLevel(int id) {
            if (initialized) {
                var level = levelOverview.GetLevel(id);
                Generate(level);
            }
        }

        /// <summary>
        /// Builds the next maze on the existing grid without rebuilding the player or changing
        /// currentLevel, with no coins and the start and finish tiles passed as object locations.
        /// </summary>
        public void ContinueLevel(int width = 15, int height = 10) {
            var size = new Vector2(width, height);
            grid.GenerateNextLevel(size);
            var coinLocations = new List<Vector2>();
            var objectLocations = new List<Vector2>() {
                grid.GetStart().Location,
                grid.GetFinish().Location
            };
            grid.SpawnTreasuresAndObjects(coinLocations, objectLocations);
            notStarted = true;
            Log("generated next level");
            if (newMazeGenerated != null)
                newMazeGenerated(grid.GetTiles().Cast<ITile>());
        }

        public void MoveToNextWaypoint(double gameTime) {
            if (running && !paused) {
                // Acts only when the player's step returns true; a death before the finish is
                // marked stops the run, otherwise the grid gets the new location and whether the
                // path end was reached.
                if (player.MoveTowardsNextWaypoint(gameTime)) {
                    if (!markedFinish && player.IsDead) {
                        Log("player died");
                        if (score != null)
                            score.Stop(player.Path.Count - 1, player.IsDead);
                        running = false;
                    } else {
                        grid.SetPlayerLocation(player.Location, player.ReachedEndOfPath);
                        // A death after the finish was marked does not end the run; the player is
                        // revived and keeps moving.
                        if (player.IsDead) {
                            player.IsDead = false;
                            Log("player revived");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Speeds the player up tenfold so the remaining path to the finish plays out quickly. Only
        /// the first mark of a run counts, so the speed-up and the score are not taken twice.
        /// </summary>
        private void MarkedFinish() {
            // Only the first mark counts, so the speed-up and the score are not applied twice.
            if (markedFinish)
                return;
            markedFinish = true;
            player.MovementSpeed *= 10;
            if (score != null) {
                score.Stop(player.Path.Count - 1, player.IsDead);
                // Stats store the score only in single mode, the only mode with a score.
                stats.AddScore(score);
            }
        }

        private void ReachedFinish() {
            player.SetDirection(Direction.Right);
            // Stopping here ends MoveToFinish's loop and any further stepping.
            running = false;
            // In endless mode the flag and the finishing speed-up are cleared so the next continued
            // maze can be finished again at the run's own speed.
            if (mode == GameMode.Endless) {
                markedFinish = false;
                // Dividing undoes the finish speed-up; a speed of 1 becomes 10 on marking and
                // returns to 1 here.
                player.MovementSpeed /= 10;
            }
        }

        /// <summary>
        /// A tile is unmarked only if the remaining path will not pass it again, so tiles the path
        /// revisits keep their mark.
        /// </summary>
        private void ReachedWaypoint(Vector2 location, bool remainingPathContainsLocation) {
            if (!remainingPathContainsLocation)
                grid.MarkTile(location, false);
        }

        private void AddWaypoint(Vector2 location) {
            player.AddWaypoint(location);
        }

        public void FlagNeighbour(Direction direction, TileFlag flag) {
            // Flags only take effect while a run is active.
            if (running)
                grid.FlagNeighbour(direction, flag);
        }

        private void MarkedTreasure(Vector2 location, TreasureType type) {
            // Treasures count toward the score only in single mode; other modes have no score.
            if (score != null)
                score.FoundTreasure(location);
        }

        private void CollectedTreasure(Vector2 location, TreasureType type) {
            collectedTreasure(location, type);
        }

        /// <summary>
        /// The chest is removed only on request, while the listed coin locations are always
        /// cleared.
        /// </summary>
        private void SpawnObjects(List<Vector2> coinLocations, bool removeChest) {
            if (removeChest)
                grid.RemoveChest();
            grid.RemoveCoins(coinLocations);
        }

        /// <summary>
        /// Messages are dropped when no logger is registered, and a null message is logged as the
        /// text null.
        /// </summary>
        private void Log(object message) {
            if (log != null) {
                if (message != null)
                    log(message.ToString());
                else
                    log("null");
            }
        }

        /// <summary>
        /// Each axis is checked on its own; a player at (2.4, 3.0) against tile (2, 3) with
        /// tolerance 0.5 matches.
        /// </summary>
        private bool SameLocation(Vector2d one, Vector2 two, float tolerance) {
            return Math.Abs(one.X - two.X) <= tolerance && Math.Abs(one.Y - two.Y) <= tolerance;
        }

        public void Solve() {
            var solver = new MazeSolver();
            // The chest is included in the solution whenever the grid has one.
            var path = new List<Vector2>(solver.Solve(grid.GetTiles(), grid.GetChest() != null ? true : false));
            grid.InitializeLastCurrentTile();
            foreach (var location in path)
                grid.MarkTile(location, true);
            // After every tile on the solution is marked, one step is taken and the finish
            // handling is run directly, so the speed-up and any score apply at once.
            MoveToNextWaypoint(1.0);
            MarkedFinish();
        }
        #endregion
    }
}
