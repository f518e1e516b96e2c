/*
 * Static helpers that read the clock and return it as a DateTime or as text in the current
 * culture's formats; each member reads the clock afresh, so two calls in a row may see different
 * instants.
 */
#region Using

using System;

#endregion

namespace Grove.Util
{
    /// <summary>
    /// DateUtil
    /// </summary>
    public class DateUtil
    {
        /// <summary>
        /// The private constructor leaves only the static members usable.
        /// </summary>
        private DateUtil()
        {
        }

        public static string GetNowString()
        {
            return DateTime.Now.ToString();
        }

        public static string GetNowString(string format)
        {
            // Format follows DateTime.ToString rules, so an unknown single-letter format throws
            // FormatException.
            return DateTime.Now.ToString(format);
        }

        public static string GetShortDateString()
        {
            return DateTime.Now.ToShortDateString();
        }

        public static string GetShortTimeString()
        {
            return DateTime.Now.ToShortTimeString();
        }

        public static string GetLongDateString()
        {
            return DateTime.Now.ToLongDateString();
        }

        public static string GetLongTimeString()
        {
            return DateTime.Now.ToLongTimeString();
        }

        public static DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }

        public static DateTime Today
        {
            get
            {
                return DateTime.Today;
            }
        }

        public static DateTime UtcNow
        {
            get
            {
                // Unlike Now and Today, this is UTC, not local time.
                return DateTime.UtcNow;
            }
        }
    }
}
