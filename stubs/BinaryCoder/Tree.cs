// Stands in for the outside BinaryCoder library, which no package serves: a Huffman coder whose
// tree is built from the character counts of a text.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BinaryCoder
{
    public class Tree
    {
        public Node Root { get; set; }

        /// <summary>
        /// Builds the tree from the character counts of data. The flag is always false in Core;
        /// this stand-in has no other mode.
        /// </summary>
        public void CreateTree(string data, bool flag)
        {
            var queue = new PriorityQueue<Node, int>();
            foreach (var group in data.GroupBy(c => c).OrderBy(g => g.Key))
                queue.Enqueue(new Node {Symbol = group.Key}, group.Count());
            // A text of one distinct character still needs a one-bit code.
            if (queue.Count == 1)
                queue.Enqueue(new Node {Left = queue.Dequeue()}, 0);
            while (queue.TryDequeue(out var first, out var firstCount))
            {
                if (!queue.TryDequeue(out var second, out var secondCount))
                {
                    Root = first;
                    break;
                }
                queue.Enqueue(new Node {Left = first, Right = second}, firstCount + secondCount);
            }
        }

        public BitArray Encode(string data)
        {
            var codes = new Dictionary<char, bool[]>();
            AddCodes(Root, new List<bool>(), codes);
            return new BitArray(data.SelectMany(c => codes[c]).ToArray());
        }

        public string Decode(BitArray bits)
        {
            var text = new StringBuilder();
            var node = Root;
            foreach (bool bit in bits)
            {
                node = bit ? node.Right : node.Left;
                if (node.IsLeaf)
                {
                    text.Append(node.Symbol);
                    node = Root;
                }
            }
            return text.ToString();
        }

        private static void AddCodes(Node node, List<bool> code, Dictionary<char, bool[]> codes)
        {
            if (node == null)
                return;
            if (node.IsLeaf)
            {
                codes[node.Symbol] = code.ToArray();
                return;
            }
            AddCodes(node.Left, new List<bool>(code) {false}, codes);
            AddCodes(node.Right, new List<bool>(code) {true}, codes);
        }
    }
}
