/*
 * Terminal and input helpers shared by the screens: time-stamped coloured lines in the terminal
 * box, Enter moving the focus on, and key filters for byte and float entry boxes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RotameterTools
{
    public static class ViewModel
    {
        /// <summary>
        /// Appends "time text", green and ending in "...OK" when ok, red when not, and scrolls to
        /// the end.
        /// </summary>
        public static void WriteTerminal(RichTextBox terminal, string text, bool ok)
        {
            AppendLine(terminal, DateTime.Now.ToString("HH:mm:ss") + "  " + text + (ok ? " ...OK" : ""), ok ? Color.Green : Color.Red);
        }

        /// <summary>
        /// Appends a plain line, such as the start of an operation whose outcome follows.
        /// </summary>
        public static void WriteTerminal_string(RichTextBox terminal, string text)
        {
            AppendLine(terminal, DateTime.Now.ToString("HH:mm:ss") + "  " + text, terminal.ForeColor);
        }

        /// <summary>
        /// Appends the outcome of the line before it.
        /// </summary>
        public static void WriteTerminal_status(RichTextBox terminal, bool ok)
        {
            AppendLine(terminal, ok ? "...OK" : "...Ошибка", ok ? Color.Green : Color.Red);
        }

        private static void AppendLine(RichTextBox terminal, string line, Color color)
        {
            terminal.SelectionStart = terminal.TextLength;
            terminal.SelectionLength = 0;
            terminal.SelectionColor = color;
            terminal.AppendText(line + "\n");
            terminal.SelectionColor = terminal.ForeColor;
            terminal.ScrollToCaret();
        }

        /// <summary>
        /// Enter moves the focus to the next control, so that the box's Leave handler takes the value.
        /// </summary>
        public static void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                Control box = (Control)sender;
                box.Parent.SelectNextControl(box, true, true, true, true);
                e.SuppressKeyPress = true;
            }
        }

        public static void textBoxBYTE_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true;
        }

        /// <summary>
        /// Digits, control keys and one decimal separator of the current culture.
        /// </summary>
        public static void textBoxFLOAT_KeyPress(object sender, KeyPressEventArgs e)
        {
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar)) return;
            if (e.KeyChar.ToString() == separator && !((Control)sender).Text.Contains(separator)) return;
            e.Handled = true;
        }
    }
}
