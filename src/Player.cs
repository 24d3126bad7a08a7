/*
 * Moves a player along a list of integer grid waypoints, one frame at a time, and reports progress
 * through registered callbacks. MoveTowardsNextWaypoint drives each frame: once the current
 * waypoint counts as reached, it fires the waypoint callback and fires the direction callback if
 * the heading changes. It then advances Waypoint and sets IsDead after the last one, and otherwise
 * steps on through MoveTowards. The constructor leaves both Path and the target unset, so
 * InitializePath (or Reset) and SetFirstTargetLocation must run before driving.
 */
using System;  
using System.Collections.Generic;  
using System.Linq;  
  
namespace Core  
{  
    /// <summary>
    /// Each value is its own bit, so the cast in Tile.GetDirections can hold combinations such as
    /// Left | Up (5).
    /// </summary>
    [Flags]  
    public enum Direction  
    {  
        Left = 1,  
        Right = 2,  
        Up = 4,  
        Down = 8,  
    }  
  
    class Player  
    {  
        public double MovementSpeed  
        {  
            get { return movementSpeed; }  
            set  
            {  
                movementSpeed = value;  
                // The tolerance is 0.002 whatever the speed; until this setter runs it stays 0, so
                // the tolerance rule then needs an exact match.
                tolerance = 0.002;  
            }  
        }  
  
        private double tolerance;  
        private double movementSpeed;  
        /// <summary>
        /// Receives the waypoint just reached and whether that same location appears again later in
        /// the path.
        /// </summary>
        private Action<Vector2, bool> reachedWaypoint;  
        private Action<Direction, Direction> changedDirection;  
        public List<Vector2> WalkedPath;  
        private Action<string> log;  
        private Direction currentDirection;  
  
        public Player()  
        {  
            WalkedPath = new List<Vector2>();  
            Waypoint = 0;  
            currentDirection = Direction.Right;  
        }  
  
        public Vector2d Location { get; set; }  
        public bool IsDead { get; set; }  
        public Vector2 TargetLocation { get; set; }  
        public List<Vector2> Path { get; set; }  
        public int Waypoint { get; set; }  
        public bool ReachedEndOfPath  
        {  
            get { return this.Waypoint >= this.Path.Count; }  
        }  
  
        public void RegisterLogger(Action<string> logger)  
        {  
            log = logger;  
        }  
  
        public void RegisterReachedWaypointCallback(Action<Vector2, bool> callback)  
        {  
            this.reachedWaypoint = callback;  
        }  
  
        public void RegisterChangedDirectionCallback(Action<Direction, Direction> callback)  
        {  
            this.changedDirection = callback;  
        }  
  
        private Action<Vector2d, bool> changedLocation;  
  
        public void RegisterChangedLocationCallback(Action<Vector2d, bool> callback)  
        {  
            this.changedLocation = callback;  
        }  
  
        /// <summary>
        /// Moves gameTime * movementSpeed along the unit vector to the target, stopping on the target
        /// rather than passing it. If the player already stands on the target, length is 0 and the
        /// division gives NaN coordinates.
        /// </summary>
        public void MoveTowards(Vector2 target, double gameTime)  
        {  
            this.TargetLocation = target;  
            Vector2d vector = target - this.Location;  
            double length = Math.Sqrt(Math.Pow(vector.X, 2) + Math.Pow(vector.Y, 2)); //calculating normalizing vector   
            double normalizedX = vector.X / length;  
            double normalizedY = vector.Y / length;  
  
            // Example: from (0,0) to (3,4) the length is 5; speed 2 with gameTime 1 steps 2 to
            // (1.2,1.6), while gameTime 10 is clipped to 5 and lands on (3,4).
            double step = Math.Min(gameTime * this.movementSpeed, length);  
            this.Location.X += normalizedX * step;  
            this.Location.Y += normalizedY * step;  
        }  
  
        public void MoveTowards(Vector2d target, double gameTime)  
        {  
            // The int cast truncates toward zero, so (2.7, -0.5) targets (2, 0).
            this.MoveTowards(new Vector2((int)target.X, (int)target.Y), gameTime);  
        }  
  
        public void SetFirstTargetLocation()  
        {  
            this.TargetLocation = this.Path[0];  
        }  
  
        public void AddWaypoint(Vector2 location)  
        {  
            this.Path.Add(location);  
        }  
  
        public void InitializePath(Vector2 location)  
        {  
            this.Path = new List<Vector2>{ location };  
        }  
  
        public bool MoveTowardsNextWaypoint(double gameTime)  
        {  
            // Returns false while no target is set, as after Reset, or once every waypoint has
            // been passed.
            if (this.TargetLocation != null && Waypoint < Path.Count)  
            {  
                if (ReachedNextWaypoint())  
                {  
                    if (this.reachedWaypoint != null)  
                        this.reachedWaypoint.Invoke(Path[Waypoint], this.RemainingPathContainsSameLocation());  
  
                    // The heading runs from the reached waypoint to the following one, so reaching
                    // the last waypoint never changes direction.
                    if (Waypoint + 1 < Path.Count)  
                    {  
                        Direction newDirection = this.GetDirection(Path[Waypoint], Path[Waypoint + 1]);  
                        if (newDirection != this.currentDirection && changedDirection != null)  
                            this.changedDirection.Invoke(this.currentDirection, newDirection);  
  
                        this.currentDirection = newDirection;  
                    }  
  
                    this.Waypoint++;  
                    // Passing the final waypoint ends the walk without a further step, yet still
                    // returns true for this frame.
                    if (Waypoint >= Path.Count)  
                    {  
                        this.IsDead = true;  
                        return true;  
                    }  
                }  
  
                // Runs both when nothing was reached and right after advancing, so the step
                // already heads for the new waypoint.
                this.MoveTowards(Path[Waypoint], gameTime);  
                return true;  
            }  
            else  
                return false;  
        }  
  
        public void SetDirection(Direction direction)  
        {  
            if (direction != this.currentDirection)  
            {  
                if (this.changedDirection != null)  
                    this.changedDirection.Invoke(this.currentDirection, direction);  
  
                this.currentDirection = direction;  
            }  
        }  
  
        private Direction GetDirection(Vector2 locationOne, Vector2 locationTwo)  
        {  
            Direction direction = Direction.Right;  
            // Up means increasing Y; (2,3) to (2,5) gives Up, equal points fall into this branch
            // and give Left, and a diagonal pair keeps the default Right.
            if (locationOne.Y == locationTwo.Y)  
            {  
		direction = (Direction)(locationOne.X < locationTwo.X ? Direction.Right : Direction.Left);  
            }  
            else if (locationOne.X == locationTwo.X)  
            {  
                direction = (Direction)(locationOne.Y < locationTwo.Y ? Direction.Up : Direction.Down);  
            }  
  
            return direction;  
        }  
  
        private void Log(object message)  
        {  
            this.log(message.ToString());  
        }  
  
        /// <summary>  
        /// This method is used to prevent scorepoints to be added multiple times (for example on corners)  
        /// </summary>  
        /// <returns>true if following points contain the same location;false on none existing same points </returns>  
        private bool RemainingPathContainsSameLocation()  
        {  
            // Only indices after the current waypoint are searched, with exact comparison; Path
            // (0,0),(1,0),(0,0) at Waypoint 0 gives true.
            List<Vector2> followingPath = this.Path.Where((t, i) => i > this.Waypoint).ToList();  
            return followingPath.Any(w => this.SameLocation(w, this.Path[Waypoint]));  
        }  
  
        private bool ReachedNextWaypoint()  
        {  
            // The distance rule catches an overshoot: previous (0,0), next (1,0), Location (1.1,0)
            // gives 1 < 1.1, so it counts as reached; the first waypoint has no predecessor and
            // relies on tolerance alone.
            bool distanceRule = Waypoint > 0 && Vector2d.Distance(Path[Waypoint - 1], Path[Waypoint]) < Vector2d.Distance(Path[Waypoint - 1], Location);  
            bool toleranceRule = this.SameLocation(Location, Path[Waypoint], tolerance);  
  
            return distanceRule || toleranceRule;  
        }  
  
        private bool SameLocation(Vector2 one, Vector2 two)  
        {  
            return this.SameLocation(new Vector2d(one.X, one.Y), two, 0);  
        }  
  
        private bool SameLocation(Vector2d one, Vector2 two, double tolerance)  
        {  
            // Each axis is checked on its own, so the accepted area is a square around the point,
            // not a circle.
            return Math.Abs(one.X - two.X) <= tolerance && Math.Abs(one.Y - two.Y) <= tolerance;  
        }  
  
        public void Reset()  
        {  
            // Location, heading, speed and callbacks are kept; only path progress, target and
            // death state are cleared.
            this.WalkedPath = new List<Vector2>();  
            this.TargetLocation = null;  
            this.Path = new List<Vector2>();  
            this.Waypoint = 0;  
            this.IsDead = false;  
        }  
    }  
}  
