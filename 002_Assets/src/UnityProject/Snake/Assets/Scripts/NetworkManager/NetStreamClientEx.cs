/*
 * Extension methods that decode typed values from a NetStream by pulling successive boxed values
 * and casting each to float or int. Each read consumes entries in a fixed order, so calls must
 * mirror the order the sender wrote them.
 */
using UnityEngine;

namespace Ralradex.Snake
{
    public static class NetStreamClientEx
    {
        public static void Read2DVector (this NetStream stream, ref Vector3 result)
        {
            // Only x and z are read; y keeps its current value, placing the vector on the
            // horizontal plane.
            result.x = (float)stream.ReadNext ();
            result.z = (float)stream.ReadNext();
        }

        public static Vector3 ReadVector3 (this NetStream stream)
        {
            return new Vector3 ((float)stream.ReadNext(), (float)stream.ReadNext(), (float)stream.ReadNext());
        }

        public static Color ReadColor (this NetStream stream)
        {
            return new Color ((float)stream.ReadNext(), (float)stream.ReadNext(), (float)stream.ReadNext(), (float)stream.ReadNext());
        }

        public static void ReadTileCoordinate (this NetStream stream, out int column, out int row)
        {
            int packedCoordinate = (int)stream.ReadNext ();
            column = packedCoordinate >> 16;
            // Column sits in the high 16 bits and row in the low 16; 0x00030005 unpacks to column
            // 3, row 5.
            row = packedCoordinate & 0x0000FFFF;
        }

        public static Vector3 TileCoordinateToWorldPosition (this NetStream stream)
        {
            int column, row;
            stream.ReadTileCoordinate (out column, out row);
            Vector3 result = Vector3.zero;
            // Fills a zero vector from the unpacked column and row via SnakeUtil.
            global::SnakeUtil.TileCoordinateToWorldPosition (ref result, column, row);
            return result;
        }
    }
}
