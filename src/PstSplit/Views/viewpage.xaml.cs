/*
 * Code-behind that limits what can be typed or pasted on a page. A date picker ignores every key
 * but Tab, one text filter admits digits, commas and hyphens, and another filter plus the paste
 * handler admit digits only. Errors in the digit handlers are logged and the input is rejected.
 */
using PstSplit.loggers;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace PstSplit.Views
{
    /// <summary>
    /// Interaction logic for ViewPage.xaml
    /// </summary>
    public partial class ViewPage
    {
        /// <summary>
        /// Each typed chunk must consist wholly of digits, commas or hyphens; for example "7" or
        /// "," pass and "a" is blocked. Only the new text is tested, not the box's whole content.
        /// </summary>
        private static readonly Regex _regex = new Regex("^[0-9,-]+$");

        public ViewPage()
        {
            this.InitializeComponent();
        }
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                // Marking keys handled stops typing into the picker, while Tab still moves focus.
                e.Handled = true;
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !_regex.IsMatch(e.Text);
        }

        private void TextBox_PreviewTextInput1(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // char.IsDigit also accepts non-ASCII Unicode digits.
                e.Handled = !e.Text.All(char.IsDigit);
            }
            catch (Exception ex)
            { CLogger.GetObject().WriteLog(ex.ToString()); e.Handled = true; }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                if (!e.DataObject.GetDataPresent(DataFormats.Text))
                {
                    e.CancelCommand();
                    return;
                }

                var text = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;
                // An empty pasted string passes, because All is true for an empty sequence.
                if (!text.All(char.IsDigit))
                {
                    e.CancelCommand();
                }
            }
            catch (Exception ex)
            { CLogger.GetObject().WriteLog(ex.ToString()); e.CancelCommand(); }
        }
    }
}
