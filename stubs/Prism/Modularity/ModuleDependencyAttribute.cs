// Stand-in for Prism 4's ModuleDependencyAttribute (Prism 4 is served by no package registry).
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Names the module that must be initialized before the module it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
