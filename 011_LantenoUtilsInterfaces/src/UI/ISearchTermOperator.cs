namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// An interface to support a Binary operator between two search terms e.g. AND, OR
    /// </summary>
    public interface ISearchTermOperator : ISearchTermBase
    {
        /// <summary>
        /// What should this BinaryOperatior be? Does nothing unless its the last branche on the tree.
        /// </summary>
        SearchOperator SearchOperator { get; set; }
    }
}
