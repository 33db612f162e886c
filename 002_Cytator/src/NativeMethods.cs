/*
 * Declares user32 imports for registering a named window message and for sending messages,
 * including to all top-level windows.
 */
using System.Runtime.InteropServices;

/// <summary>
/// NativeMethods.
/// </summary>
internal class NativeMethods
{
    #region Fields

    /// <summary>
    /// Passed as the window handle, this sends to every top-level window.
    /// </summary>
    public const int HWND_BROADCAST = 0xffff;
    /// <summary>
    /// Any process that registers this same string gets the same message id.
    /// </summary>
    public static readonly int WM_CYTATOR_SHOW_MAIN_FORM = RegisterWindowMessage("WM_CYTATOR_SHOW_MAIN_FORM");

    #endregion

    #region Methods

    [DllImport("user32")]
    public static extern bool SendMessage(System.IntPtr hwnd, int msg, System.IntPtr wparam, System.IntPtr lparam);

    [DllImport("user32")]
    public static extern int RegisterWindowMessage(string message);

    #endregion
}
