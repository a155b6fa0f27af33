/*
 * Shows StartUpViewModel, injected by the container when StartUpModule resolves the view, as
 * DataContext set before the XAML loads.
 */
using System.Windows.Controls;
using Module.StartUp.ViewModels;

namespace Module.StartUp.Views
{
    /// <summary>
    /// Interaction logic for StartUpView.xaml
    /// </summary>
    public partial class StartUpView : UserControl
    {
        public StartUpView(StartUpViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
