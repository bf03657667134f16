// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (Prism is not served by any registry).
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the regions the shell names, so modules can put their views into them.
    /// </summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    /// <summary>
    /// The regions of a region manager, by name.
    /// </summary>
    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>
    /// A named place in the shell that shows the views added to it.
    /// </summary>
    public interface IRegion
    {
        string Name { get; }

        IViewsCollection Views { get; }

        void Add(object view);

        /// <summary>
        /// Adds a view under a name.
        /// </summary>
        void Add(object view, string viewName);
    }

    /// <summary>
    /// The views of a region, in the order they were added; tells when one is added.
    /// </summary>
    public interface IViewsCollection : System.Collections.Generic.IEnumerable<object>, System.Collections.Specialized.INotifyCollectionChanged
    {
    }
}
