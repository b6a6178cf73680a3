/*
 * Writes int, short and double as BitConverter bytes, reversed on little-endian hosts so the most
 * significant byte comes first. Overloads not overridden here keep BinaryWriter's little-endian
 * order.
 */
using System;
using System.IO;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// Writes int, short and double in big-endian byte order.
    /// </summary>
    public class BinaryWriterBigEndian : BinaryWriter {
        public BinaryWriterBigEndian(Stream output) : base(output) { }

        public override void Write(int value) {
            writeReversed(BitConverter.GetBytes(value));
        }

        public override void Write(short value) {
            writeReversed(BitConverter.GetBytes(value));
        }

        public override void Write(double value) {
            writeReversed(BitConverter.GetBytes(value));
        }

        private void writeReversed(byte[] bytes) {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            // The byte array is written as is, so 258 goes out as 00 00 01 02.
            base.Write(bytes);
        }
    }
}
