using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// JSON through DataContractJsonSerializer, in UTF-8.
    /// </summary>
    public static class Json {
        /// <summary>
        /// Throws on text that is not JSON of type T.
        /// </summary>
        public static T FromString<T>(string json) {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
        }

        /// <summary>
        /// Gives default(T) (null) instead of throwing.
        /// </summary>
        public static T TryFromString<T>(string json) {
            try {
                return FromString<T>(json);
            } catch {
                return default(T);
            }
        }

        public static string ToString(object o) {
            return Encoding.UTF8.GetString(ToBytes(o));
        }

        public static byte[] ToBytes(object o) {
            using (var ms = new MemoryStream()) {
                new DataContractJsonSerializer(o.GetType()).WriteObject(ms, o);
                return ms.ToArray();
            }
        }
    }
}
