/*
 * Code-behind for the authorisation grid. A change of current cell starts edit mode, and when a
 * cell is prepared for editing, focus moves to the PIN box or checkbox inside it. The PIN boxes
 * copy their text into the row's IUserCodeSettings when it changes, because a WPF PasswordBox
 * cannot bind its Password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.UIServiceInterfaces;
using Core.ApiInterfaces;
using Module.CB30Standard.ViewModels;

namespace Module.CB30Standard.Views
{
    /// <summary>
    /// Interaction logic for AuthorisationView.xaml
    /// </summary>
    public partial class AuthorisationView 
    {
        private IInputElement lastDataGridFocus = null;
        private int selectedcolumnindex = 0;

        public AuthorisationView(AuthorisationViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }

        private void Grid_OnCurrentCellChanged(object sender, EventArgs e)
        {
            // Putting each newly selected cell into edit mode lets the user type a PIN without
            // first starting an edit.
            grid.BeginEdit();
        }

        private void Grid_OnPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // The cast expects the editing element to be a ContentPresenter, as it is for a
            // template column.
            var editContentPresenter = (ContentPresenter)e.EditingElement;
            // The first visual child of the template is checked. The "as" cast gives null when the
            // child is a different control.
            var passwordBox = VisualTreeHelper.GetChild(editContentPresenter, 0) as PasswordBox;
            if (passwordBox != null && (passwordBox.Name == "PinConfirmation" || passwordBox.Name == "Pin"))
            {
                passwordBox.Focus();
            }   

            var checkBox = VisualTreeHelper.GetChild(editContentPresenter, 0) as CheckBox;
            // Only the named delete and disable checkboxes receive focus.
            if (checkBox != null && (checkBox.Name == "_checkBoxDelete" || checkBox.Name == "_checkBoxDisable"))
            {
                checkBox.Focus();
            }   
        }

        private void Pin_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The box's DataContext is the grid row, which is expected to be an IUserCodeSettings.
            var passwordBox = (PasswordBox)sender;
            ((IUserCodeSettings)passwordBox.DataContext).Pin = passwordBox.Password;
        }

        private void PinConfirmation_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            ((IUserCodeSettings)passwordBox.DataContext).PinConfirmed = passwordBox.Password;
        }
    }
}
