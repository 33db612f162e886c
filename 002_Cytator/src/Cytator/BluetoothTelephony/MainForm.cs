/*
 * Wires the Bluetooth client and the WebSocket server singletons to the window. Their callbacks
 * arrive on other threads and are passed to the UI thread through OnUiThread. Discovery fills the
 * device list, and status changes refresh the label, tray icon and loader. Page messages are
 * parsed into commands for CommandProcessor. Load installs a RichTextBoxLogger as the global
 * Logger. Closing stops the Bluetooth server, then the WebSocket server, then disposes the logger,
 * so later log calls are dropped.
 */
using Cytator.BluetoothTelephony.BL;
using Cytator.BluetoothTelephony.Common.Logger;
using Cytator.BluetoothTelephony.Net;
using Cytator.BluetoothTelephony.Properties;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Cytator.BluetoothTelephony
{
    /// <summary>
    /// Main window: joins the phone link, the WebSocket server for the page and the log box.
    /// </summary>
    public partial class MainForm : Form
    {
        private const string currentLogSource = "MainForm";

        private ILogger logger;

        /// <summary>
        /// Set when a scan starts and cleared by OnDeviceDiscoverComplete; it only feeds the
        /// loader's visibility in ShowStatus.
        /// </summary>
        private bool scanning;

        /// <summary>
        /// Once set it stays set, because Restart ends with Close.
        /// </summary>
        private bool restartRequested;

        public MainForm(WindowStateParameters previousSessionWindowState)
        {
            InitializeComponent();

            // A restarted copy reopens where the previous one was.
            if (previousSessionWindowState != null)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(previousSessionWindowState.PositionX, previousSessionWindowState.PositionY);
                Size = new Size(previousSessionWindowState.Width, previousSessionWindowState.Height);
                if (previousSessionWindowState.IsMinimized)
                    WindowState = FormWindowState.Minimized;
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Created in Load rather than the constructor because the logger calls BeginInvoke on
            // the box, which throws until the box has a window handle.
            logger = new RichTextBoxLogger(logRichTextBox);
            Logger.SetLogger(logger, LogLevel.Debug);

            var bthClient = BthClient.GetInstance();
            bthClient.OnDeviceDiscovered = device => OnUiThread(() => AddDevice(device));
            // The end of discovery clears the scanning flag, so the loader hides unless a
            // connection is still in progress.
            bthClient.OnDeviceDiscoverComplete = () => OnUiThread(() => { scanning = false; ShowStatus(); });
            bthClient.OnStatusChanged = (prevStatus, newStatus) => OnUiThread(ShowStatus);
            bthClient.OnNewPairCompleted = () => OnUiThread(() => MessageBox.Show(this, "Телефон сопряжен. Нажмите «Подключить» еще раз, чтобы подключиться к нему.", "Cytator", MessageBoxButtons.OK, MessageBoxIcon.Information));
            bthClient.OnAppRestartRequested = () => OnUiThread(Restart);
            ShowStatus();

            var websocketServer = WebsocketServer.GetInstance();
            websocketServer.OnClientConnect = () => OnUiThread(() => websocketStatusPictureBox.Image = Resources.serverConnected);
            websocketServer.OnClientDisconnect = () => OnUiThread(() => websocketStatusPictureBox.Image = Resources.serverDisconnected);
            websocketServer.OnMessageReceived = message => OnUiThread(() => ProcessWebsocketMessage(message));
            // All handlers are assigned before Start, so events raised once the server runs find
            // them set.
            websocketServer.Start();
        }

        /// <summary>
        /// The parts raise their events on their own threads; the window handles them on its own.
        /// </summary>
        private void OnUiThread(Action action)
        {
            // BeginInvoke throws before the handle exists or after disposal, so events in those
            // windows are dropped rather than queued.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        private void AddDevice(BluetoothDeviceInfo device)
        {
            // The device info rides in Tag, so connectButton_Click can hand the selected row's
            // device straight to BthClient.
            var item = new ListViewItem(new[] { device.DeviceName, device.DeviceAddress.ToString() });
            item.Tag = device;
            devicesListView.Items.Add(item);
        }

        private void ShowStatus()
        {
            var status = BthClient.GetInstance().CurrentStatus;
            switch (status)
            {
                case BthClientStatuses.Connected:
                    statusLabel.Text = "Телефон: подключен";
                    notifyIcon.Icon = Resources.trayConnected;
                    break;
                case BthClientStatuses.Connecting:
                    statusLabel.Text = "Телефон: подключение...";
                    notifyIcon.Icon = Resources.trayConnecting;
                    break;
                default:
                    statusLabel.Text = "Телефон: отключен";
                    notifyIcon.Icon = Resources.trayDisconnected;
                    break;
            }
            // The loader spins for either activity, e.g. scanning with status Disconnected still
            // shows it.
            loaderPictureBox.Visible = scanning || status == BthClientStatuses.Connecting;
        }

        private void ProcessWebsocketMessage(string message)
        {
            try
            {
                var commandProcessor = CommandProcessor.GetInstance();
                // Both parsing and execution sit inside the try, so bad JSON or a failing command
                // is logged and never escapes into the UI thread's message loop.
                commandProcessor.ProcessCommand(CommandProcessor.GetCommandFromJson(message));
            }
            catch (Exception ex)
            {
                Logger.WriteError(currentLogSource, "Bad command from the page: " + ex.Message, ex.StackTrace);
            }
        }

        private void scanButton_Click(object sender, EventArgs e)
        {
            devicesListView.Items.Clear();
            // Without a radio no scan starts, so none completes.
            scanning = BluetoothRadio.PrimaryRadio != null;
            ShowStatus();
            // Called even without a radio; with none, scanning is already false, so the loader
            // stays hidden.
            BthClient.GetInstance().StartScan();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // With no row selected the click does nothing.
            if (devicesListView.SelectedItems.Count > 0)
                BthClient.GetInstance().ConnectToClientAndMaintainConnection((BluetoothDeviceInfo)devicesListView.SelectedItems[0].Tag);
        }

        private void disconnectButton_Click(object sender, EventArgs e)
        {
            // Wait blocks the UI thread until the stop task finishes, so the window does not
            // respond during disconnect.
            BthClient.GetInstance().StopServer(true).Wait();
        }

        /// <summary>
        /// Saves where the window is and starts this program again, which waits for this process to
        /// end; the loop that asks does so every pass, so only its first request counts.
        /// </summary>
        private void Restart()
        {
            if (restartRequested)
                return;
            restartRequested = true;

            // While minimized or maximized, Bounds is not the normal size. RestoreBounds is used
            // instead, so a maximized window saves its pre-maximize rectangle.
            var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Program.SaveWindowState(new WindowStateParameters()
            {
                IsMinimized = WindowState == FormWindowState.Minimized,
                PositionX = bounds.X,
                PositionY = bounds.Y,
                Width = bounds.Width,
                Height = bounds.Height
            });
            // The new process gets this process's id in its arguments.
            Process.Start(Application.ExecutablePath, "/restart " + Process.GetCurrentProcess().Id);
            Close();
        }

        protected override void WndProc(ref Message m)
        {
            // The custom message shows the window, and the message still goes on to the base
            // handler afterwards.
            if (m.Msg == NativeMethods.WM_CYTATOR_SHOW_MAIN_FORM)
                ShowMainForm();
            base.WndProc(ref m);
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowMainForm();
        }

        private void ShowMainForm()
        {
            Show();
            // Show alone leaves a minimized window minimized; setting Normal restores it before
            // activation.
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Wait makes the Bluetooth stop finish before the WebSocket server stops and the
            // logger is disposed.
            BthClient.GetInstance().StopServer(true).Wait();
            WebsocketServer.GetInstance().Stop();
            logger.Dispose();
            notifyIcon.Dispose();
        }
    }
}
