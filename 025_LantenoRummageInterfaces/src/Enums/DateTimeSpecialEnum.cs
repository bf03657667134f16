namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The date groups kept under the Date master tag, each a range relative to now
    /// </summary>
    public enum DateTimeSpecialEnum
    {
        /// <summary>
        /// Yesterday
        /// </summary>
        Yesterday,

        /// <summary>
        /// Tomorrow
        /// </summary>
        Tomorrow,

        /// <summary>
        /// Five years ago
        /// </summary>
        FiveYearsAgo,

        /// <summary>
        /// Five years from now
        /// </summary>
        FiveYearsFromNow,

        /// <summary>
        /// One year ago
        /// </summary>
        OneYearAgo,

        /// <summary>
        /// One year from now
        /// </summary>
        OneYearFromNow,

        /// <summary>
        /// Ten years ago
        /// </summary>
        TenYearsAgo,

        /// <summary>
        /// Ten years from now
        /// </summary>
        TenYearsFromNow,

        /// <summary>
        /// Last week
        /// </summary>
        LastWeek,

        /// <summary>
        /// Next week
        /// </summary>
        NextWeek,

        /// <summary>
        /// Last month
        /// </summary>
        LastMonth,

        /// <summary>
        /// Next month
        /// </summary>
        NextMonth,

        /// <summary>
        /// Two hours ago
        /// </summary>
        TwoHoursAgo,

        /// <summary>
        /// In two hours
        /// </summary>
        InTwoHours
    }
}
