/*
 * Starts the Windows Forms app with embedded assemblies loaded and lets only one copy run at a
 * time. Main wraps StartApp: a damaged configuration file is deleted and the user is asked to
 * start again, with the file's path shown if deletion fails, while any other failure is logged and
 * reported. StartApp takes a named mutex to claim the single running instance. Started with
 * "/restart <pid>", it instead waits for that process to end, takes the mutex over and restores
 * the saved window state. A copy that cannot run broadcasts a window message asking the running
 * one to show its main form, and window geometry is kept in application Settings.
 */
using Cytator.BluetoothTelephony.Properties;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Cytator.BluetoothTelephony
{
    static class Program
    {
        #region Main
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Hooked up before anything else so assemblies embedded in the executable can be
            // resolved when first needed.
            Costura.AssemblyLoader.Attach();
            try
            {
                StartApp();
            }
            catch (ConfigurationException cEx)
            {
                // .NET wraps the exception that carries the file name in another; Mono throws that
                // one itself.
                string configFilePath = ((cEx.InnerException as ConfigurationException) ?? cEx).Filename;
                try
                {
                    // Removing the file lets the next start fall back to default settings; the
                    // message says so and asks the user to restart.
                    File.Delete(configFilePath);

                    MessageBox.Show("Ошибка запуска программы."
                                + "\r\nПрограмма обнаружила, что файл настроек был испорчен."
                                + "\r\nЭто могло произойти по причине аварийного завершения программы или неправильного выключения компьютера."
                                + "\r\nМы обо всем позаботились: испорченный файл был удален, при следующем запуске эта ошибка не появится."
                                + "\r\n\r\nПожалуйста, запустите программу заново.", "Ошибка запуска", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception)
                {
                    // Deletion failed, so the error is logged and the message shows the path for
                    // the user to delete by hand.
                    Tools.WriteToLog("Program exception: " + cEx.Message, cEx);

                    MessageBox.Show("Ошибка запуска программы."
                                + "\r\nПрограмма обнаружила, что файл настроек был испорчен."
                                + "\r\nЭто могло произойти по причине аварийного завершения программы или неправильного выключения компьютера."
                                + "\r\nДля запуска программы необходимо удалить испорченный файл настроек, чтобы программа загрузила настройки по умолчанию."
                                + "\r\n\r\nУдалите следующий файл вручную и запустите программу заново:"
                                + "\r\n\r\n" + configFilePath, "Ошибка запуска", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }
            catch (Exception ex)
            {
                // Any other startup failure is logged to the file Tools.WriteToLog writes, which
                // the message asks the user to send.
                Tools.WriteToLog("Program exception: " + ex.Message, ex);

                MessageBox.Show("Ошибка запуска программы."
                            + "\r\nПожалуйста, отправьте разработчикам информацию об этой ошибке."
                            + "\r\nОтправьте разработчикам файл otmechalka.pc.bluetooth.log.txt, который находится рядом с программой.", "Ошибка запуска", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Requests initial ownership: when this process creates the mutex it already holds it, and
        /// the WaitOne below succeeds. When another running copy created it, the zero-timeout wait
        /// fails.
        /// </summary>
        private static Mutex singleInstanceMutex = new Mutex(true, "{FC370A28-80A4-4907-90E2-9F65A87A8572}");
        private static void StartApp()
        {
            WindowStateParameters previousSessionWindowState = null;
            var args = Environment.GetCommandLineArgs();
            bool isRestart = false;
            string restartprevPID = "";
            int restartprevPIDValue = 0;

            bool canWork = true;

            // Index 0 is the program path. "/restart" counts only when a value follows it, and the
            // scan stops at the first such pair.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "/restart" && args.Length > i + 1)
                {
                    restartprevPID = args[i + 1];
                    try
                    {
                        // A non-numeric id leaves isRestart false, so the normal
                        // single-instance check applies.
                        restartprevPIDValue = Convert.ToInt32(restartprevPID);
                        isRestart = true;
                        previousSessionWindowState = GetSavedWindowState();
                    }
                    catch (FormatException) { }
                    break;
                }
            }
            // canWork is already true; a restart skips the single-instance refusal.
            if (isRestart)
            {
                canWork = true;
                //Wait for  previous instance close, than open App.
                try
                {
                    System.Diagnostics.Process prevInstance = System.Diagnostics.Process.GetProcessById(restartprevPIDValue);
                    // Blocks until the old instance ends, so the two copies never run side by
                    // side. Polled, as Mono's WaitForExit returns at once for a process it did not
                    // start.
                    while (!prevInstance.HasExited)
                        Thread.Sleep(100);
                }
                catch (Exception) { }
                // Takes over the mutex the previous instance held, so that later starts find this
                // copy running.
                try { singleInstanceMutex.WaitOne(TimeSpan.Zero, true); }
                catch (AbandonedMutexException) { }
            }
            else
            {
                // A zero timeout returns at once; false means another process holds the mutex.
                if (!singleInstanceMutex.WaitOne(TimeSpan.Zero, true))      //Check single instance
                    canWork = false;
            }

            // Only the copy holding the mutex shows its form. Otherwise WM_CYTATOR_SHOW_MAIN_FORM
            // is broadcast to all top-level windows so the running copy can show its main form.
            if (canWork)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the main form closes.
                Application.Run(new MainForm(previousSessionWindowState));
            }
            else
                NativeMethods.SendMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_CYTATOR_SHOW_MAIN_FORM, IntPtr.Zero, IntPtr.Zero);
        }
        #endregion

        #region Save/restore window state
        /// <summary>
        /// Copies all five values into Settings and saves them in one write.
        /// </summary>
        public static void SaveWindowState(WindowStateParameters windowParameters)
        {
            Settings.Default.prevSessionIsWindowMinimized = windowParameters.IsMinimized;
            Settings.Default.prevSessionWindowPositionX = windowParameters.PositionX;
            Settings.Default.prevSessionWindowPositionY = windowParameters.PositionY;
            Settings.Default.prevSessionWindowWidth = windowParameters.Width;
            Settings.Default.prevSessionWindowHeight = windowParameters.Height;

            Settings.Default.Save();
        }

        /// <summary>
        /// Reading through the WindowStateParameters setters replaces out-of-range positions with 0
        /// and non-positive sizes with defaults.
        /// </summary>
        public static WindowStateParameters GetSavedWindowState()
        {
            WindowStateParameters wnd = new WindowStateParameters();
            wnd.IsMinimized = Settings.Default.prevSessionIsWindowMinimized;
            wnd.PositionX = Settings.Default.prevSessionWindowPositionX;
            wnd.PositionY = Settings.Default.prevSessionWindowPositionY;
            wnd.Width = Settings.Default.prevSessionWindowWidth;
            wnd.Height = Settings.Default.prevSessionWindowHeight;

            return wnd;
        }
        #endregion
    }
}
