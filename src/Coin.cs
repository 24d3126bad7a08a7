/*
 * Holds a coin's index in its level, its maze location and whether it was collected.
 */
namespace Core {
    public class Coin {
        public int Id;
        public Vector2 Location;
        public bool Collected;
    }
}
