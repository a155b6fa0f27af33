using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.UserInterface.Basics
{
    /// <summary>
    /// A text box that takes digits only.
    /// </summary>
    public class NumericEdit : TextBox
    {
        /// <summary>
        /// Only digits are taken, whether typed or pasted.
        /// </summary>
        public NumericEdit()
        {
            // pasted text comes as no text input: it is taken only when it is digits
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // nor does a space
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Input containing any non-digit is dropped whole; for example, "1a" adds neither
            // character. Empty input counts as all digits and passes.
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }

        private static void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(DataFormats.Text) as string;
            // A non-text paste, or text with any non-digit, cancels the whole paste, so no part of
            // it is kept.
            if (text == null || !text.All(char.IsDigit))
            {
                e.CancelCommand();
            }
        }
    }
}
