/*
 * Appends coloured text to a RichTextBox by moving an empty selection to the end, colouring it,
 * appending, then restoring the default colour; disposed boxes are skipped.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cytator.BluetoothTelephony
{
    public static class RichTextBoxExtensions
    {
        public static void AppendText(this RichTextBox box, string text, Color color)
        {
            if (!box.IsDisposed)
            {
                box.SelectionStart = box.TextLength;
                box.SelectionLength = 0;

                box.SelectionColor = color;
                box.AppendText(text);
                box.SelectionColor = box.ForeColor;
            }
        }
    }
}
