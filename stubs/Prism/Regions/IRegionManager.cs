// Stand-in for Prism 4's regions (Prism 4 is served by no package registry): only the members this program calls.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager AddToRegion(string regionName, object view);

        /// <summary>
        /// Activates the view of the region whose type name is the source.
        /// </summary>
        void RequestNavigate(string regionName, Uri source);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }
}
