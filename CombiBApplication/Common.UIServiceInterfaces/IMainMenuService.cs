/*
 * Main menu state for the shell: its items, a save command combining several commands, enabling
 * and disabling, and a visibility command that Shell sets to show or hide the menu.
 */
using System.Collections.ObjectModel;
using Common.MainMenu;
using Microsoft.Practices.Prism.Commands;

namespace Common.UIServiceInterfaces
{
    public interface IMainMenuService
    {
        ObservableCollection<MainMenuItemData> MainMenuDataCollection { get; }

        CompositeCommand SaveCommand { get; }

        DelegateCommand<object> MenuVisibilityCommand { get; set; }

        void DisableMenu();

        void EnableMenu();
    }
}
