/*
 * Code-behind for the settings tab. It sets the view model as data context and, when dual mode is
 * set, checks that at least two users exist.
 */
using Symelor.Safelock.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Module.CB30Standard.Views
{
    using ViewModels;

    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        private readonly SettingsViewModel _viewModel;

        public SettingsView(SettingsViewModel viewModel)
        {
            this.DataContext = viewModel;
            _viewModel = viewModel;
            InitializeComponent();
        }
      
        private void OnDualModeSet(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // With fewer than two users, turning dual mode on shows a translated error and
                // resets DualMode to false. For example, one user gives the error.
                if ((_viewModel.CombiB30Settings.UserCount() < 2) && (_viewModel.CombiB30Settings.DualMode))
                {
                    var caption = "ErrorDualModeDeleteUser".Translate();
                    MessageBox.Show(caption);
                    _viewModel.CombiB30Settings.DualMode = false;
                }
            }
        }   
    }
}
