/*
 * Shows messages to the user in modal WinForms message boxes with one OK button and right-to-left
 * reading order.
 */
using System.Windows.Forms;
using Solvorio.Common;

namespace Solvorio.CommonWin
{
    /// <summary>
    /// Messages shown to the user in a WinForms message box.
    /// </summary>
    public static class BehWinForms
    {
        public static void Msg(string xMessage)
        {
            // Information icon; the call returns once the user closes the box.
            MessageBox.Show(xMessage, "پيام", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
        }

        public static void Msg(MsgKind xKind, string xMessage)
        {
            // Error icon and error caption.
            MessageBox.Show(xMessage, "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
        }
    }
}
