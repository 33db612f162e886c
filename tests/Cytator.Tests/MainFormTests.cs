/*
 * Tests the main window through the shared AppFixture. xunit gives the whole class one fixture, so
 * the window, the phone process and the pairing and connection a test leaves behind carry over to
 * later tests. Controls are read and clicked through Ui, and results are awaited with WaitFor
 * because the phone, the WebSocket page and the logger answer on other threads. Tests that need a
 * link call ConnectPhone, which returns at once when already connected.
 */
using Cytator.BluetoothTelephony;
using Cytator.BluetoothTelephony.Common.Logger;
using Cytator.BluetoothTelephony.Net;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Cytator.Tests
{
    public class MainFormTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture app;

        public MainFormTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void StartShowsTheLogAndTheConnectedPage()
        {
            Assert.Contains("Websocket Server started", app.Log);

            // The picture box swaps Image objects to show page state, so the test compares
            // references: it records the current image, waits for a different one after the page
            // connects, then for another after it closes.
            var disconnectedImage = app.Ui(() => app.Form.websocketStatusPictureBox.Image);
            var page = AppFixture.ConnectPage(new List<string>());
            AppFixture.WaitFor(() => app.Ui(() => app.Form.websocketStatusPictureBox.Image) != disconnectedImage, "page shown as connected");
            var connectedImage = app.Ui(() => app.Form.websocketStatusPictureBox.Image);
            page.Close();
            AppFixture.WaitFor(() => app.Ui(() => app.Form.websocketStatusPictureBox.Image) != connectedImage, "page shown as disconnected");
        }

        [Fact]
        public void ScanListsThePhonesAndConnectPairsANewOne()
        {
            app.Scan();
            // Text is the device name and SubItems[1] the address; the order must follow the lines
            // of the file.
            var items = app.Ui(() => app.Form.devicesListView.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToList());
            Assert.Equal(new[] { "Test phone 00112233AABB", "Second phone 0011223344CC" }, items);

            var second = app.Ui(() => (BluetoothDeviceInfo)app.Form.devicesListView.Items[1].Tag);
            // Nothing runs on the second phone's port, yet clicking Connect must still pair it and
            // open exactly one notice.
            app.ClickConnect(1);
            AppFixture.WaitFor(() => second.Remembered, "second phone paired");
            Assert.Equal(1, app.CloseMessageBoxes());
        }

        [Fact]
        public void ConnectKeepsTheLinkAndReconnectsToAPhoneThatComesBack()
        {
            app.ConnectPhone();
            // Baseline of pings printed so far; waiting for two more shows they keep coming while
            // connected.
            int pings = app.Phone.Count("ping");
            AppFixture.WaitFor(() => app.Phone.Count("ping") >= pings + 2, "two more pings");
            Assert.Equal(BthClientStatuses.Connected, BthClient.GetInstance().CurrentStatus);

            // Killing the phone must move the status to the reconnecting text, and a new process
            // on the same port must bring it back to connected without any click; Phone is
            // replaced so later tests and Dispose use the live process.
            app.Phone.Dispose();
            AppFixture.WaitFor(() => app.Ui(() => app.Form.statusLabel.Text) == "Телефон: подключение...", "link lost");
            app.Phone = new PhoneProcess(AppFixture.PhonePort);
            AppFixture.WaitFor(() => app.Ui(() => app.Form.statusLabel.Text) == "Телефон: подключен", "reconnected");
        }

        [Fact]
        public void DisconnectClosesTheLink()
        {
            app.ConnectPhone();
            // Earlier tests may already have made the phone print Disconnected, so only an
            // increase over this count is awaited.
            int closed = app.Phone.Count("Disconnected");
            app.Ui(() => { app.Form.disconnectButton.PerformClick(); return 0; });
            // Checked straight after the click with no wait, so the click must set the label
            // before PerformClick returns.
            Assert.Equal("Телефон: отключен", app.Ui(() => app.Form.statusLabel.Text));
            AppFixture.WaitFor(() => app.Phone.Count("Disconnected") > closed, "phone sees the link closed");
        }

        [Fact]
        public void IncomingCallReachesThePage()
        {
            app.ConnectPhone();
            var received = new List<string>();
            var page = AppFixture.ConnectPage(received);
            // A typed number makes the phone send an incoming call, and the page must receive JSON
            // carrying that phoneNumber.
            app.Phone.Type("+79001112233");
            AppFixture.WaitFor(() => { lock (received) return received.Any(m => m.Contains("\"phoneNumber\":\"+79001112233\"")); }, "call on the page");

            // Two calls sent at once reach the program in one read.
            app.Phone.Type("+79002220000\n+79003330000");
            // Only the second number is awaited; its arrival shows the later call in the same read
            // was not lost.
            AppFixture.WaitFor(() => { lock (received) return received.Any(m => m.Contains("\"phoneNumber\":\"+79003330000\"")); }, "second of two calls on the page");
            page.Close();
        }

        [Fact]
        public void CallFromThePageReachesThePhoneAfterABadCommandIsLogged()
        {
            app.ConnectPhone();
            var page = AppFixture.ConnectPage(new List<string>());
            // The unknown command goes first on the same connection, and the valid call after it
            // must still reach the phone.
            page.Send("{\"command\":\"dial\"}");
            page.Send("{\"command\":\"make_phone_call\",\"phoneNumber\":\"+79004445566\"}");
            AppFixture.WaitFor(() => app.Phone.Has("make_phone_call +79004445566"), "call at the phone");
            page.Close();
            // The log line for the rejected command must be shown in red.
            Assert.Equal(Color.Red, LineColour("Unknown command \"dial\""));
        }

        [Fact]
        public void LogBoxColoursErrorsApart()
        {
            // Logger calls end up in the window's log box; waiting for the last line ensures all
            // three are shown before colours are read.
            Logger.WriteError("Test", "error line");
            Logger.WriteInfo("Test", "info line");
            Logger.WriteDebug("Test", "debug line");
            AppFixture.WaitFor(() => app.Log.Contains("debug line"), "log lines shown");
            // Only that info differs from error and from debug is checked, not the exact colours.
            Assert.NotEqual(LineColour("info line"), LineColour("error line"));
            Assert.NotEqual(LineColour("info line"), LineColour("debug line"));
        }

        [Fact]
        public void ShowMessageRestoresTheWindow()
        {
            app.Ui(() => { app.Form.WindowState = FormWindowState.Minimized; app.Form.Hide(); return 0; });
            app.Ui(() =>
            {
                // WndProc is protected, so the custom message is passed to it through reflection
                // on the UI thread; the hidden, minimized window must come back visible and
                // Normal.
                var message = Message.Create(app.Form.Handle, NativeMethods.WM_CYTATOR_SHOW_MAIN_FORM, IntPtr.Zero, IntPtr.Zero);
                typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.Form, new object[] { message });
                return 0;
            });
            Assert.True(app.Ui(() => app.Form.Visible && app.Form.WindowState == FormWindowState.Normal));
        }

        private Color LineColour(string text)
        {
            return app.Ui(() =>
            {
                var box = app.Form.logRichTextBox;
                // Selects the first occurrence only, so repeated text reports the colour of its
                // earliest line.
                box.Select(box.Text.IndexOf(text), text.Length);
                return box.SelectionColor;
            });
        }
    }
}
