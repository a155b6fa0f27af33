/*
 * Maps module names to view managers so a module can later be activated by name; registering a
 * name twice or activating a name never registered throws from the dictionary.
 */
using System.Collections.Generic;
using Common.UIServiceInterfaces;

namespace Common.UIServices
{
    public class ModuleService : IModuleService
    {
        private readonly Dictionary<string, IModuleViewManager> _moduleViewLoaders = new Dictionary<string, IModuleViewManager>();

        public void RegisterModule(string moduleName, IModuleViewManager moduleViewManager)
        {
            _moduleViewLoaders.Add(moduleName, moduleViewManager);
        }

        public void ActivateModule(string moduleName)
        {
            _moduleViewLoaders[moduleName].
                ActivateModule();

        }
    }
}
