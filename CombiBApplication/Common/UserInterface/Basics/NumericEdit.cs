using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.UserInterface.Basics
{
    /// <summary>
    /// A text box that takes digits only.
    /// </summary>
    public class NumericEdit : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }
    }
}
