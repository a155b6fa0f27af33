using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Common.Controls
{
    /// <summary>
    /// Says that a job runs; its Cancel button runs OnCancelClickCommand. It is its own DataContext.
    /// </summary>
    public partial class ProgressMessage : UserControl
    {
        public static readonly DependencyProperty OnCancelClickCommandProperty = DependencyProperty.Register(
            "OnCancelClickCommand", typeof(DelegateCommand<object>), typeof(ProgressMessage));

        public ProgressMessage()
        {
            InitializeComponent();
            DataContext = this;
        }

        public DelegateCommand<object> OnCancelClickCommand
        {
            get { return (DelegateCommand<object>)GetValue(OnCancelClickCommandProperty); }
            set { SetValue(OnCancelClickCommandProperty, value); }
        }
    }
}
