// Stands in for the outside BinaryCoder library, which no package serves: a node of the Huffman tree.
namespace BinaryCoder
{
    public class Node
    {
        public char Symbol;
        public Node Left;
        public Node Right;

        public bool IsLeaf => Left == null && Right == null;
    }
}
