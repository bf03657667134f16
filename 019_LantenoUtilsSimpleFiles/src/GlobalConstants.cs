/*
 * Shared regular-expression patterns and date format strings, kept as compile-time constants.
 */
namespace Lanteno.Utils.SimpleFiles
{
    public static class GlobalConstants
    {
        public static class RegularExpressions
        {
            public const string Email = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            /// <summary>
            /// Negated character class: a match means the input holds some character outside the
            /// set.
            /// </summary>
            public const string Phone = @"[^()xX0-9 ]";
            public const string Numeric = @"^\d*\.?\d*";
            public const string Integer = @"[^0-9]";
            public const string Alphanumeric = @"[^a-zA-Z0-9]";
            public const string Alpha = @"[^a-zA-Z]";
        }

        /// <summary>
        /// Day, three-letter month name and four-digit year.
        /// </summary>
        public const string c_dateFormatStringWithoutTime = "dd/MMM/yyyy";
        /// <summary>
        /// ISO-style timestamp with milliseconds and no time zone.
        /// </summary>
        public const string c_dateFormatStringIncTime = "yyyy-MM-ddTHH:mm:ss.fff";
    }
}
