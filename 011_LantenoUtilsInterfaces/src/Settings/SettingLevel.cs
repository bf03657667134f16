namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Which levels can settings be stored
    /// </summary>
    public enum SettingLevel
    {
        /// <summary>
        /// Settings at a global level accross all PCs all Users
        /// </summary>
        Global,

        /// <summary>
        /// Settings on this workstation accross all users
        /// </summary>
        Workstation,

        /// <summary>
        /// Settings for the current logged in user
        /// </summary>
        User
    }
}
