using System;

namespace DORDANOR.Utils.Converters {
    public static class DateTimeConverter {
        /// <summary>
        /// Drops the milliseconds (and smaller parts), which the database records do not keep.
        /// </summary>
        public static DateTime RoundToMiliseconds(DateTime dt) {
            return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind);
        }
    }
}
