using Common.UIServiceInterfaces;
using Common.UserInterface;
using Common.UserInterface.MenuItems;
using Microsoft.Practices.Prism.Regions;
using System.Windows;
using Symelor.Safelock.Globalization;

namespace Module.CB30Standard.ViewModels
{
    public class CB30StandardMenuViewModel
    {
        private readonly IRegionManager _regionManager;
        private readonly IMainMenuService _mainMenuService;
        private readonly ICombiBApiService _combiBApiService;

        public CB30StandardMenuViewModel(IRegionManager regionManager, IMainMenuService mainMenuService, ICombiBApiService combiBApiService)
        {
            _regionManager = regionManager;
            _mainMenuService = mainMenuService;
            _combiBApiService = combiBApiService;
        }

        public void Initialize()
        {
        }

        
    }
}
