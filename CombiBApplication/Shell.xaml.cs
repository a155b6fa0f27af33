using System.Windows;
using Common.UIServiceInterfaces;
using Microsoft.Practices.Prism.Commands;

namespace CombiBApplication
{
    /// <summary>
    /// The main window: the main menu, the language window and the regions MainRegion and MessageRegion.
    /// </summary>
    public partial class Shell : Window
    {
        private readonly IWindowService _windowService;

        public Shell(IMainMenuService mainMenuService, IWindowService windowService)
        {
            _windowService = windowService;
            InitializeComponent();

            DataContext = mainMenuService;
            mainMenuService.MenuVisibilityCommand = new DelegateCommand<object>(visibility => mainMenu.Visibility = (Visibility)visibility);
        }

        private void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            _windowService.ShowLanguageWindow();
        }
    }
}
