// Stand-in for Prism 4's IModule (Prism 4 is served by no package registry).
namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
