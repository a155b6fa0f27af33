/*
 * Modules register under a name and are later activated by that name.
 */
namespace Common.UIServiceInterfaces
{
    public interface IModuleService
    {
        void RegisterModule(string moduleName, IModuleViewManager moduleViewManager);

        void ActivateModule(string moduleName);
    }
}
