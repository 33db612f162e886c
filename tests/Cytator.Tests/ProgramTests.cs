using Cytator.BluetoothTelephony;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

namespace Cytator.Tests
{
    /// <summary>
    /// Cytator.exe started as a user starts it, each run with settings of its own.
    /// </summary>
    public class ProgramTests
    {
        private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string data = NewFolder();

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private Process Start(string folder, string arguments, bool display = true)
        {
            // Runs the exe in folder with that folder as the working directory, which is where the
            // start-up test reads the log file.
            var start = new ProcessStartInfo("mono", Path.Combine(folder, "Cytator.exe") + " " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = folder
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            // Without DISPLAY, mono cannot open a window; the start-up error test depends on this.
            if (!display)
                start.EnvironmentVariables.Remove("DISPLAY");
            return Process.Start(start);
        }

        private static bool PageAnswers()
        {
            var page = new WebSocket("ws://127.0.0.1:6863");
            // Silences websocket-sharp's own logging, since the probe is expected to fail while
            // the program is still starting.
            page.Log.Output = (d, f) => { };
            page.Connect();
            // Open means a server accepted; a failed connect leaves another state, so the method
            // returns false instead of throwing.
            bool open = page.ReadyState == WebSocketState.Open;
            page.Close();
            return open;
        }

        private static void Stop(Process program)
        {
            program.Kill();
            program.WaitForExit();
        }

        [Fact]
        public void OneFileStartAnswersAPage()
        {
            var folder = NewFolder();
            // Only the exe, its config and these libraries are copied into an empty folder, so the
            // program must start from these files alone.
            foreach (var file in new[] { "Cytator.exe", "Cytator.exe.config", "libuser32.so", "websocket-sharp.dll", "System.Resources.Extensions.dll", "System.Memory.dll", "System.Buffers.dll", "System.Numerics.Vectors.dll", "System.Runtime.CompilerServices.Unsafe.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));

            var program = Start(folder, "");
            try
            {
                AppFixture.WaitFor(PageAnswers, "page answered");
            }
            finally
            {
                Stop(program);
            }
        }

        [Fact]
        public void RestartWaitsForThePreviousProcess()
        {
            // The sleep process's Id is passed after /restart as the previous process.
            var previous = Process.Start("sleep", "60");
            var program = Start(bin, "/restart " + previous.Id);
            try
            {
                // Three seconds on, the server must still be closed while that process lives; once
                // it is killed, the page must answer.
                Thread.Sleep(3000);
                Assert.False(PageAnswers());
                Stop(previous);
                AppFixture.WaitFor(PageAnswers, "page answered after the previous process ended");
            }
            finally
            {
                Stop(program);
            }
        }

        [Fact]
        public void RestartedWindowOpensAtTheSavedState()
        {
            // Saves out-of-range values and builds a window from them: Y of -40 comes back as 0,
            // height 0 as 500, while X, width and the minimized flag are kept.
            Program.SaveWindowState(new WindowStateParameters() { PositionX = 30, PositionY = -40, Width = 500, Height = 0, IsMinimized = true });
            using (var form = new MainForm(Program.GetSavedWindowState()))
            {
                Assert.Equal(new Point(30, 0), form.Location);
                Assert.Equal(new Size(500, 500), form.Size);
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
            }
        }

        [Fact]
        public void BrokenSettingsFileIsDeletedAtStart()
        {
            // Mono keeps user settings under <data>/<product>/<exe>_Url_<SHA-1 of the exe's URI>.
            var uri = Encoding.UTF8.GetBytes(new Uri(Path.Combine(bin, "Cytator.exe")).AbsoluteUri);
            // The digest bytes as lower-case two-digit hex, joined with no separator, form the
            // folder name.
            var hash = string.Concat(SHA1.Create().ComputeHash(uri).Select(b => b.ToString("x2")));
            var settings = Path.Combine(data, "Cytator", "Cytator.exe_Url_" + hash, "user.config");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            // Truncated XML that cannot be parsed.
            File.WriteAllText(settings, "<configuration><broken");

            var program = Start(bin, "/restart 999999");
            try
            {
                // The test passes as soon as the file is gone and then kills the program.
                AppFixture.WaitFor(() => !File.Exists(settings), "broken settings deleted");
            }
            finally
            {
                Stop(program);
            }
        }

        [Fact]
        public void OtherStartUpErrorGoesToTheLogFile()
        {
            var folder = NewFolder();
            File.Copy(Path.Combine(bin, "Cytator.exe"), Path.Combine(folder, "Cytator.exe"));
            // Only the exe is copied and DISPLAY is removed; the program must exit within 30
            // seconds and leave its exception in the log file in its working folder.
            var program = Start(folder, "", display: false);
            Assert.True(program.WaitForExit(30000));
            Assert.Contains("Program exception: ", File.ReadAllText(Path.Combine(folder, "otmechalka.pc.bluetooth.log.txt")));
        }
    }
}
