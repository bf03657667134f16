namespace Lanteno.Utils.Interfaces.Enums
{
    /// <summary>
    /// What is the best way in a UI interface to represent this Setting Item?
    /// </summary>
    public enum SettingItemUIType
    {
        /// <summary>
        /// Use the default
        /// </summary>
        Default,
        /// <summary>
        /// Use a directory selector
        /// </summary>
        Directory,
        /// <summary>
        /// Use a path selection
        /// </summary>
        Path,
        /// <summary>
        /// Use a Color picker
        /// </summary>
        Color,
        /// <summary>
        /// Use a numeric up/down
        /// </summary>
        Integer,
        /// <summary>
        /// Use a Date Picker
        /// </summary>
        Date,
        /// <summary>
        /// Use an Enum Picker
        /// </summary>
        Enum,
        /// <summary>
        /// Use a Bit or Boolean Flag
        /// </summary>
        Boolean,
        /// <summary>
        /// Select a font
        /// </summary>
        Font,
    }
}
