/*
 * Shows ProgressViewModel, injected by the container when StartUpModule resolves the view, as
 * DataContext set before the XAML loads.
 */
using System.Windows.Controls;
using Module.StartUp.ViewModels;

namespace Module.StartUp.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView(ProgressViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
