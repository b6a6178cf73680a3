using System;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// Enum values as wire strings: the name in lower case with '_' written '-'
    /// (COURSE_STATUS.ACTIVE is "active", URL_ZONE.WORLD_TEST is "world-test").
    /// </summary>
    public static class EnumStringConverter {
        public static string ToString<T>(T value) where T : struct, Enum {
            return value.ToString().ToLowerInvariant().Replace('_', '-');
        }

        /// <summary>
        /// Matching ignores case; unknown or missing text gives the enum's default (zero) value.
        /// </summary>
        public static T FromString<T>(string text) where T : struct, Enum {
            foreach (T value in Enum.GetValues(typeof(T))) {
                if (string.Equals(ToString(value), text, StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            return default(T);
        }
    }
}
