// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (Prism is not served by any registry).
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region holding its views; what shows them listens to <see cref="Views"/>.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IViewsCollection Views
        {
            get { return views; }
        }

        public void Add(object view)
        {
            views.Add(view);
        }

        public void Add(object view, string viewName)
        {
            views.Add(view);
        }

        private class ViewsCollection : ObservableCollection<object>, IViewsCollection
        {
        }
    }
}
