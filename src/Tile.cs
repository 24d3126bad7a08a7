/*
 * Backs ITile with a mutable maze cell whose public fields are written directly and returned by
 * the getters. Directions is kept as an int and cast to the Direction flags, so 5 reads as Left |
 * Up. Neighbours starts as four empty slots.
 */
namespace Core  
{  
    class Tile: ITile  
    {  
        public TileType Type;  
        public int Directions;  
        public TileFlag Flag;  
        public Vector2 Location;  
        public Tile[] Neighbours;  
  
        public Tile()  
        {  
            Neighbours = new Tile[4];  
        }  
  
        public Tile Parent { get; set; }  
  
        public TileType GetTileType()  
        {  
            return Type;  
        }  
  
        public Direction GetDirections()  
        {  
            return (Direction)Directions;  
        }  
  
        public Vector2 GetLocation()  
        {  
            return Location;  
        }  
  
        public TileFlag GetFlags()  
        {  
            return Flag;  
        }  
    }  
}  
