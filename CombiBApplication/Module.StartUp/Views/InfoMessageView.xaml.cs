/*
 * Shows InfoMessageViewModel, which the container injects when StartUpModule resolves the view;
 * the view model becomes the DataContext before the XAML loads.
 */
using System.Windows.Controls;
using Module.StartUp.ViewModels;

namespace Module.StartUp.Views
{
    /// <summary>
    /// Interaction logic for InfoMessageView.xaml
    /// </summary>
    public partial class InfoMessageView : UserControl
    {
        public InfoMessageView(InfoMessageViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
