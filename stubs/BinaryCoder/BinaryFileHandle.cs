// Stands in for the outside BinaryCoder library, which no package serves. Its own plain file
// format: the tree in preorder (0 inner node, 1 leaf with its character, 2 no node), then the
// number of bits and the bits packed into bytes.
using System.Collections;
using System.IO;

namespace BinaryCoder
{
    public static class BinaryFileHandle
    {
        public static void SaveAsBinary(BitArray bits, Node root, string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                WriteNode(writer, root);
                var bytes = new byte[(bits.Length + 7) / 8];
                bits.CopyTo(bytes, 0);
                writer.Write(bits.Length);
                writer.Write(bytes);
            }
        }

        /// <summary>
        /// Returns the bits at [0] and the root of the tree at [1].
        /// </summary>
        public static object[] LoadFromBinary(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var root = ReadNode(reader);
                var length = reader.ReadInt32();
                var bits = new BitArray(reader.ReadBytes((length + 7) / 8)) {Length = length};
                return new object[] {bits, root};
            }
        }

        private static void WriteNode(BinaryWriter writer, Node node)
        {
            if (node == null)
                writer.Write((byte) 2);
            else if (node.IsLeaf)
            {
                writer.Write((byte) 1);
                writer.Write((ushort) node.Symbol);
            }
            else
            {
                writer.Write((byte) 0);
                WriteNode(writer, node.Left);
                WriteNode(writer, node.Right);
            }
        }

        private static Node ReadNode(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case 1:
                    return new Node {Symbol = (char) reader.ReadUInt16()};
                case 0:
                    return new Node {Left = ReadNode(reader), Right = ReadNode(reader)};
                default:
                    return null;
            }
        }
    }
}
