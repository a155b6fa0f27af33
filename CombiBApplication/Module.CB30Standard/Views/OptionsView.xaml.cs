/*
 * Code-behind for the options view. It sets the view model as data context and, when dual mode is
 * set, checks that there are enough users for it.
 */
using Symelor.Safelock.Globalization;
using Module.CB30Standard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Module.CB30Standard.Views
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl
    {
        private readonly OptionViewModel _viewModel;

        public OptionsView(OptionViewModel viewModel)
        {
            this.DataContext = viewModel;
            _viewModel = viewModel;
            InitializeComponent();
        }

        private void OnDualModeSet(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Dual mode needs at least two users. For example, with one user and dual mode on,
                // an error is shown and dual mode is switched back off.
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
