namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// An enum that specifies the operator to use in a search query between the terms
    /// </summary>
    public enum SearchOperator
    {
        /// <summary>
        /// And the items together
        /// </summary>
        AND,

        /// <summary>
        /// Or the items together
        /// </summary>
        OR
    }
}
