/*
 * Code-behind for the time view. It makes the injected TimeViewModel the data context before the
 * markup loads.
 */
using System.Windows;
using System.Windows.Controls;
using Core.ApiInterfaces;
using Module.CB30Standard.ViewModels;
using NumericEdit = Common.UserInterface.Basics.NumericEdit;

namespace Module.CB30Standard.Views
{
    /// <summary>
    /// Interaction logic for TimeView.xaml
    /// </summary>
    public partial class TimeView : UserControl
    {
        
        public TimeView(TimeViewModel viewModel)
        {
            // The data context is set before InitializeComponent, so bindings resolve against the
            // view model as soon as the markup loads.
            this.DataContext = viewModel;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
