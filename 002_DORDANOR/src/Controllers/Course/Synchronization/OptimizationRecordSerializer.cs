/*
 * Converts an OptimizationRecord to and from a fixed-layout big-endian byte array that has no
 * header or length fields, so a value's position alone identifies it. Serialize and Deserialize
 * walk the same fields in the same order with the same loop bounds. Changing a loop in one method
 * requires the same change in the other, or every later value shifts. A null input gives a null
 * output in both directions.
 */
using System.IO;

using DORDANOR.Model.Core;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course.Synchronization {
    public static class OptimizationRecordSerializer {
        /// <summary>
        /// The layout is as follows. OFM, RFM and Cases are 20×20 blocks of 32-bit ints. DFM and
        /// DFCases are 20 ints each. Ret and RetCases are 20×20×20 blocks of 16-bit values. Then
        /// come FirstGradeGraph (20 doubles), FirstGradeCases (20 ints), FIGradeGraph (30 doubles)
        /// and FIGradeGraphCases (30 ints). The ints and shorts alone take 1290×4 + 16000×2 = 37160
        /// bytes.
        /// </summary>
        public static byte[] Serialize(OptimizationRecord optRec) {
            if (optRec == null)
                return null;

            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriterBigEndian bw = new BinaryWriterBigEndian(ms)) {
                    // Indices run row-major, with the last index changing fastest, so OFM[0,1] is
                    // written right after OFM[0,0].
                    for (int g = 0; g < 20; g++) {
                        for (int gI = 0; gI < 20; gI++)
                            bw.Write((int) optRec.OFM[g, gI]);
                    }
                    for (int g = 0; g < 20; g++) {
                        for (int gI = 0; gI < 20; gI++)
                            bw.Write((int) optRec.RFM[g, gI]);
                    }

                    for (int i = 0; i < 20; i++) {
                        for (int j = 0; j < 20; j++)
                            bw.Write((int) optRec.Cases[i, j]);
                    }

                    for (int g = 0; g < 20; g++)
                        bw.Write((int) optRec.DFM[g]);
                    for (int k = 0; k < 20; k++)
                        bw.Write((int) optRec.DFCases[k]);
                    for (int k = 0; k < 20; k++) {
                        for (int l = 0; l < 20; l++) {
                            for (int gI = 0; gI < 20; gI++)
                                bw.Write((short) optRec.Ret[k, l, gI]);
                        }
                    }
                    for (int m = 0; m < 20; m++) {
                        for (int gI = 0; gI < 20; gI++) {
                            for (int h = 0; h < 20; h++)
                                bw.Write((short) optRec.RetCases[m, gI, h]);
                        }
                    }
                    for (int n = 0; n < 20; n++)
                        bw.Write(optRec.FirstGradeGraph[n]);
                    for (int o = 0; o < 20; o++)
                        bw.Write((int) optRec.FirstGradeCases[o]);
                    for (int p = 0; p < 30; p++)
                        bw.Write(optRec.FIGradeGraph[p]);
                    for (int q = 0; q < 30; q++)
                        bw.Write((int) optRec.FIGradeGraphCases[q]);

                    // ToArray copies everything written to the stream into the returned array.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads values back in exactly Serialize's order. Narrowing casts restore the element
        /// types: each 32-bit value becomes a ushort and each 16-bit value a byte, keeping the low
        /// bits. Values that fit those types come back unchanged; for example, a Ret entry of 200
        /// is written as the short 200 and read back as the byte 200. Bytes past the end of the
        /// layout are not read.
        /// </summary>
        public static OptimizationRecord Deserialize(byte[] bytes) {
            if (bytes == null)
                return null;

            // Starts from a new record whose arrays the loops below fill in place, element by
            // element.
            OptimizationRecord optRec = new OptimizationRecord();

            using (MemoryStream ms = new MemoryStream(bytes)) {
                using (BinaryReaderBigEndian br = new BinaryReaderBigEndian(ms)) {
                    for (int g = 0; g < 20; g++) {
                        for (int gI = 0; gI < 20; gI++)
                            optRec.OFM[g, gI] = (ushort) br.ReadInt32();
                    }
                    for (int g = 0; g < 20; g++) {
                        for (int gI = 0; gI < 20; gI++)
                            optRec.RFM[g, gI] = (ushort) br.ReadInt32();
                    }
                    for (int i = 0; i < 20; i++) {
                        for (int j = 0; j < 20; j++)
                            optRec.Cases[i, j] = (ushort) br.ReadInt32();
                    }
                    for (int g = 0; g < 20; g++)
                        optRec.DFM[g] = (ushort) br.ReadInt32();
                    for (int k = 0; k < 20; k++)
                        optRec.DFCases[k] = (ushort) br.ReadInt32();
                    for (int k = 0; k < 20; k++) {
                        for (int l = 0; l < 20; l++) {
                            for (int gI = 0; gI < 20; gI++)
                                optRec.Ret[k, l, gI] = (byte) br.ReadInt16();
                        }
                    }
                    for (int m = 0; m < 20; m++) {
                        for (int gI = 0; gI < 20; gI++) {
                            for (int h = 0; h < 20; h++)
                                optRec.RetCases[m, gI, h] = (byte) br.ReadInt16();
                        }
                    }
                    for (int n = 0; n < 20; n++)
                        optRec.FirstGradeGraph[n] = br.ReadDouble();
                    for (int o = 0; o < 20; o++)
                        optRec.FirstGradeCases[o] = (ushort) br.ReadInt32();
                    for (int p = 0; p < 30; p++)
                        optRec.FIGradeGraph[p] = br.ReadDouble();
                    for (int q = 0; q < 30; q++)
                        optRec.FIGradeGraphCases[q] = (ushort) br.ReadInt32();
                }
            }

            return optRec;
        }
    }
}
