using System;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// Seconds since DateInDays.ZeroDate (1970-01-01); the date's kind is not converted.
    /// </summary>
    public static class UnixTimeStamp {
        public static double ToUnixTimeStamp(this DateTime dt) {
            return (dt - DateInDays.ZeroDate).TotalSeconds;
        }

        public static DateTime ToDateTime(this int unixSeconds) {
            return DateInDays.ZeroDate.AddSeconds(unixSeconds);
        }
    }
}
