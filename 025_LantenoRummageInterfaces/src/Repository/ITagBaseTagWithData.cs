namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding data of type U
    /// </summary>
    /// <typeparam name="U">Type of the data</typeparam>
    public interface ITagBaseTagWithData<U> : IBaseTag
    {
        /// <summary>
        /// The data of the tag
        /// </summary>
        U TagData { get; set; }
    }
}
