using System;

namespace DORDANOR.Utils.Converters {
    /// <summary>
    /// Dates as whole day numbers counted from ZeroDate, as the database stores them.
    /// </summary>
    public static class DateInDays {
        /// <summary>
        /// Day 0, 1970-01-01; the page positions count seconds from it too.
        /// </summary>
        public static readonly DateTime ZeroDate = new DateTime(1970, 1, 1);

        public static int Today {
            get { return ToDays(DateTime.Today); }
        }

        public static int ToDays(DateTime d) {
            return (int)(d.Date - ZeroDate).TotalDays;
        }

        public static DateTime FromDays(int days) {
            return ZeroDate.AddDays(days);
        }
    }
}
