// Stand-in for Prism 4's regions (Prism 4 is served by no package registry): only the members this program calls.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A named place in the window that holds views; one of them at a time is the active (shown) view.
    /// </summary>
    public interface IRegion
    {
        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }

        void Add(object view);

        void Activate(object view);

        void Deactivate(object view);
    }
}
