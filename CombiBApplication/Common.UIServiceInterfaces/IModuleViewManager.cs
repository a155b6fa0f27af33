/*
 * Implemented by a module to show itself on activation, as StartUpModule does.
 */
namespace Common.UIServiceInterfaces
{
    public interface IModuleViewManager
    {
        void ActivateModule();
    }
}
