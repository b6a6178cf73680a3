/*
 * Compresses and decompresses whole byte arrays in memory with raw Deflate, each call independent
 * of the others.
 */
using System.IO;
using System.IO.Compression;

namespace DORDANOR.Utils.Compression {
    /// <summary>
    /// Raw Deflate (no zlib or gzip header).
    /// </summary>
    public static class DeflateCompressor {
        public static byte[] Compress(byte[] data) {
            using (var ms = new MemoryStream()) {
                // The DeflateStream is disposed before ToArray so its last block is flushed into
                // ms; reading ms earlier would give truncated output.
                using (var ds = new DeflateStream(ms, CompressionMode.Compress))
                    ds.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data) {
            using (var ds = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var ms = new MemoryStream()) {
                // Decompression reads the stream to its end.
                ds.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
