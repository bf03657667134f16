// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (Prism is not served by any registry).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region holding its views; what shows them listens to <see cref="Views"/>.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly Dictionary<string, object> namedViews = new Dictionary<string, object>();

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
            if (namedViews.ContainsKey(viewName))
            {
                throw new InvalidOperationException(String.Format("Region '{0}' already holds a view named '{1}'.", Name, viewName));
            }
            namedViews.Add(viewName, view);
            views.Add(view);
        }

        public object GetView(string viewName)
        {
            object view;
            namedViews.TryGetValue(viewName, out view);
            return view;
        }

        private class ViewsCollection : ObservableCollection<object>, IViewsCollection
        {
        }
    }
}
