/*
 * Reads numbers in big-endian order: it takes the exact byte count, reverses the bytes on
 * little-endian hosts and converts them with BitConverter. Reads not overridden here keep
 * BinaryReader's little-endian order.
 */
using System;
using System.IO;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// Reads int, short and double in big-endian byte order.
    /// </summary>
    public class BinaryReaderBigEndian : BinaryReader {
        public BinaryReaderBigEndian(Stream input) : base(input) { }

        public override int ReadInt32() {
            return BitConverter.ToInt32(readReversed(4), 0);
        }

        public override short ReadInt16() {
            return BitConverter.ToInt16(readReversed(2), 0);
        }

        public override double ReadDouble() {
            return BitConverter.ToDouble(readReversed(8), 0);
        }

        private byte[] readReversed(int count) {
            byte[] bytes = ReadBytes(count);
            // ReadBytes returns fewer bytes at the end of the stream, so a short read throws
            // instead of converting partial data.
            if (bytes.Length < count)
                throw new EndOfStreamException();
            // For example, the bytes 00 00 01 02 reversed to 02 01 00 00 give 258.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
