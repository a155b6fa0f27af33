/*
 * Holds shared main menu state: one fixed collection of menu item data, a composite save command,
 * and a menu visibility command that DisableMenu and EnableMenu execute with Collapsed or Visible.
 */
using System.Windows;
using System.Collections.ObjectModel;
using Common.MainMenu;
using Microsoft.Practices.Prism.Commands;
using Common.UIServiceInterfaces;

namespace Common.UIServices
{
    public class MainMenuService : IMainMenuService
    {
        private readonly ObservableCollection<MainMenuItemData> _mainMenuDataCollection = new ObservableCollection<MainMenuItemData>();
        public ObservableCollection<MainMenuItemData> MainMenuDataCollection
        {
            get { return _mainMenuDataCollection; }
        }
        public CompositeCommand SaveCommand { get; private set; }

        public MainMenuService()
        {
            // Passing true makes the composite command track whether its registered child commands
            // are active.
            SaveCommand = new CompositeCommand(true);
        }

        /// <summary>
        /// Must be assigned before DisableMenu or EnableMenu is called, because both execute it
        /// directly.
        /// </summary>
        public DelegateCommand<object> MenuVisibilityCommand { get; set; }

        public void DisableMenu()
        {
            MenuVisibilityCommand.Execute(Visibility.Collapsed);
        }

        public void EnableMenu()
        {
            MenuVisibilityCommand.Execute(Visibility.Visible);
        }
    }
}
