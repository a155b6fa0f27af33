/*
 * Code-behind for the audit tab. It sets the injected view model as the data context and keeps a
 * reference so that the Loaded handler can ask it to re-check its commands.
 */
using Module.CB30Standard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Module.CB30Standard.Views
{
    /// <summary>
    /// Interaction logic for AuditView.xaml
    /// </summary>
    public partial class AuditView : UserControl
    {
        private AuditViewModel _viewModel;

        public AuditView(AuditViewModel viewModel)
        {
            _viewModel = viewModel;
            this.DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the view is loaded, so whether loading is allowed reflects the current
        /// lock availability.
        /// </summary>
        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.LoadCommands();
            }
        }
    }
}
