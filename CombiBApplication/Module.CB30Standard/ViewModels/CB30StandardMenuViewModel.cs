/*
 * Adds four main menu entries for the CB30 module: save, export settings, import settings and
 * disconnect. Save is added to the shared SaveCommand composite. It is enabled only while a lock
 * is available and audit-only mode is off, and it is re-checked on every change to the application
 * settings. The other three entries are wrapped in their own composite commands, so they are
 * always enabled. Save runs on a background task behind a progress message whose cancel button
 * cancels the save.
 */
using Common.UIServiceInterfaces;
using Common.UserInterface;
using Common.UserInterface.MenuItems;
using Microsoft.Practices.Prism.Regions;
using System.Windows;
using Symelor.Safelock.Globalization;
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.MainMenu;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Module.CB30Standard.ViewModels
{
    public class CB30StandardMenuViewModel
    {
        private readonly IRegionManager _regionManager;
        private readonly IMainMenuService _mainMenuService;
        private readonly ICombiBApiService _combiBApiService;
        private readonly IWindowService _windowService;

        public CB30StandardMenuViewModel(IRegionManager regionManager, IMainMenuService mainMenuService, ICombiBApiService combiBApiService, IWindowService windowService)
        {
            _regionManager = regionManager;
            _mainMenuService = mainMenuService;
            _combiBApiService = combiBApiService;
            _windowService = windowService;
        }

        public void Initialize()
        {
            var applicationSettings = _combiBApiService.CombiBApi.ApplicationSettings;
            // The condition reads the settings object captured here on each check, so it follows
            // later changes.
            var saveCommand = new DelegateCommand<object>(ExecuteSaveCommand,
                obj => applicationSettings.IsLockAvailable && !applicationSettings.IsOnlyAuditModeEnabled);
            ((NotificationObject)applicationSettings).PropertyChanged += (s, e) => saveCommand.RaiseCanExecuteChanged();
            // Registering the command in the shared composite makes the menu's SaveCommand follow
            // this command's CanExecute.
            _mainMenuService.SaveCommand.RegisterCommand(saveCommand);

            AddMenuItem(MenuItemNames.SaveSettings, _mainMenuService.SaveCommand);
            AddMenuItem(MenuItemNames.ExportSettings, Compose(ExecuteExportCommand));
            AddMenuItem(MenuItemNames.ImportSettings, Compose(ExecuteImportCommand));
            AddMenuItem(MenuItemNames.Disconnect, Compose(ExecuteDisconnectCommand));
        }

        private void AddMenuItem(string translationKey, CompositeCommand menuClickCommand)
        {
            _mainMenuService.MainMenuDataCollection.Add(new MainMenuItemData(translationKey) { MenuClickCommand = menuClickCommand });
        }

        /// <summary>
        /// AddMenuItem takes a CompositeCommand, so a single delegate is wrapped in one. It has no
        /// CanExecute, so it is always enabled.
        /// </summary>
        private static CompositeCommand Compose(Action<object> executeMethod)
        {
            var compositeCommand = new CompositeCommand();
            compositeCommand.RegisterCommand(new DelegateCommand<object>(executeMethod));
            return compositeCommand;
        }

        private void ExecuteSaveCommand(object obj)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // Closing the progress message through its cancel callback cancels the token passed to
            // the save.
            _windowService.ShowProgressMessage(o => cancellationTokenSource.Cancel());

            Task.Factory.StartNew(() =>
            {
                // The progress callback does nothing. A null or empty error message means the save
                // succeeded.
                var errorMessage = _combiBApiService.CombiBApi.SaveAllSettings((s, e) => { }, cancellationTokenSource.Token);
                _windowService.CloseProgressMessage();

                // If the user cancelled, no result message is shown.
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    // The message box is shown through the dispatcher because this code runs on a
                    // worker thread. The error text is added after a line break.
                    Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(string.IsNullOrEmpty(errorMessage)
                        ? TranslationManager.Translate("SaveSettingsSuccessful")
                        : TranslationManager.Translate("ErrorSaveAllSettings") + "\r\n" + errorMessage)));
                }
            });
        }

        private void ExecuteExportCommand(object obj)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Settings file|*.cbs",
                Title = "Export Settings",
                FileName = "Settings Export",
            };

            if (true == saveFileDialog.ShowDialog())
            {
                // The settings are exported only when the user confirms the dialog.
                _combiBApiService.CombiBApi.ExportSettings(saveFileDialog.FileName);
            }
        }

        private void ExecuteImportCommand(object obj)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".cbs",
                Filter = "Settings file|*.cbs",
                Title = "Import Settings",
            };

            if (true == openFileDialog.ShowDialog())
            {
                // The settings are imported only when the user picks a file and confirms.
                _combiBApiService.CombiBApi.ImportSettings(openFileDialog.FileName);
            }
        }

        private void ExecuteDisconnectCommand(object obj)
        {
            // The disconnect command is sent to the device first, and only then is the connection
            // cancelled. The send cannot be cancelled.
            _combiBApiService.CombiBApi.CombiB30Functions.SendDisconnectCommand(CancellationToken.None);
            _combiBApiService.CancelConnection();
        }
    }
}
