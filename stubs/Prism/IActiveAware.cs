// Stand-in for Prism 4's IActiveAware (Prism 4 is served by no package registry).
using System;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// A view or view model that is told when its region activates or deactivates it.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
