/*
 * Shared fixture for the window tests. It writes bluetooth-standin.txt with two phone entries,
 * starts a PhoneProcess on port 7101, and runs MainForm with Application.Run on a separate STA
 * thread, blocking until the form's Shown event fires. Controls are read and clicked only through
 * Ui, which marshals each delegate onto that thread with Form.Invoke, so helpers may be called
 * from any thread. The helpers build on each other: ConnectPhone uses Scan and ClickConnect and,
 * on first pairing, CloseMessageBoxes, while WaitFor does all the polling.
 */
using Cytator.BluetoothTelephony;
using Cytator.BluetoothTelephony.Net;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cytator.Tests
{
    /// <summary>
    /// The main window on its own UI thread, with bluetooth-standin.txt listing the phone stand-in
    /// (running) and a second phone that nothing answers for.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// The same number goes into the first line of bluetooth-standin.txt and to the phone
        /// process, so Test phone is the listed device that answers; nothing is started for the
        /// second entry's 7102.
        /// </summary>
        public const int PhonePort = 7101;
        public MainForm Form;
        /// <summary>
        /// A test disposes this process and assigns a new one on the same port, so the field is
        /// writable and Dispose kills whichever is current.
        /// </summary>
        public PhoneProcess Phone = new PhoneProcess(PhonePort);

        public AppFixture()
        {
            // Written before the window is created; each line holds an address, a port and a name,
            // and Scan later waits for exactly two listed devices.
            File.WriteAllText("bluetooth-standin.txt", "00112233AABB " + PhonePort + " Test phone\n0011223344CC 7102 Second phone\n");
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Form = new MainForm(null);
                // Form is assigned before Shown can fire, so once the constructor's wait returns,
                // other threads can use Form.
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // WinForms needs an STA thread for its message loop; Application.Run blocks this
            // thread until Dispose closes the form.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Runs func on the UI thread and casts the boxed result back; callers with nothing to
        /// return pass a lambda that returns 0.
        /// </summary>
        public T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        public string Log
        {
            get { return Ui(() => Form.logRichTextBox.Text); }
        }

        /// <summary>
        /// Checks condition first, so a true condition returns at once; otherwise it sleeps 100 ms
        /// between checks and throws TimeoutException carrying what once the deadline passes, about
        /// 300 checks for the default 30 seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException(what);
                Thread.Sleep(100);
            }
        }

        public void Scan()
        {
            Ui(() => { Form.scanButton.PerformClick(); return 0; });
            // Exactly two items, one per file line, ends the wait; any other count keeps polling
            // until the timeout.
            WaitFor(() => Ui(() => Form.devicesListView.Items.Count) == 2, "both phones listed");
        }

        public void ClickConnect(int phoneIndex)
        {
            // Selection and click happen in one UI call, so the click sees the chosen row.
            Ui(() => { Form.devicesListView.Items[phoneIndex].Selected = true; Form.connectButton.PerformClick(); return 0; });
        }

        /// <summary>
        /// Scans, pairs the running phone if it is not yet, and connects to it.
        /// </summary>
        public void ConnectPhone()
        {
            // Returns at once when the BthClient singleton already reports Connected, so tests can
            // call this in any order and only the first scans and pairs.
            if (BthClient.GetInstance().CurrentStatus == BthClientStatuses.Connected)
                return;
            Scan();
            // Row 0 is Test phone, the one with a running process; its Tag holds the
            // BluetoothDeviceInfo whose Remembered flag shows pairing.
            var phone = Ui(() => (BluetoothDeviceInfo)Form.devicesListView.Items[0].Tag);
            if (!phone.Remembered)
            {
                // On an unpaired phone the first click pairs it and opens a notice, which is
                // closed before the second click connects.
                ClickConnect(0);
                WaitFor(() => phone.Remembered, "paired");
                CloseMessageBoxes();
            }
            ClickConnect(0);
            WaitFor(() => Ui(() => Form.statusLabel.Text) == "Телефон: подключен", "connected");
        }

        /// <summary>
        /// Closes the pairing notices, returning how many there were.
        /// </summary>
        public int CloseMessageBoxes()
        {
            // The pause lets notices opened just before appear in Application.OpenForms before the
            // list is taken.
            Thread.Sleep(500);
            return Ui(() =>
            {
                // Every open form other than the main window counts as a notice.
                var boxes = Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList();
                boxes.ForEach(f => f.Close());
                return boxes.Count;
            });
        }

        public static WebSocket ConnectPage(List<string> received)
        {
            var page = new WebSocket("ws://127.0.0.1:6863");
            // Messages arrive on the socket's thread and are added under a lock on the list, so
            // readers must lock it too.
            page.OnMessage += (s, e) => { lock (received) received.Add(e.Data); };
            page.Connect();
            Assert.Equal(WebSocketState.Open, page.ReadyState);
            return page;
        }

        public void Dispose()
        {
            // Closing the form ends Application.Run and lets the UI thread finish; the phone is
            // then killed and the file removed.
            Ui(() => { Form.Close(); return 0; });
            Phone.Dispose();
            File.Delete("bluetooth-standin.txt");
        }
    }

    /// <summary>
    /// The phone stand-in as a user runs it, with what it prints kept line by line.
    /// </summary>
    public class PhoneProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public PhoneProcess(int port)
        {
            // Runs Phone.exe from the test directory under mono with the port as its only
            // argument, redirecting stdin and stdout so tests can type lines and read what it
            // prints.
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Phone.exe") + " " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Lines arrive on another thread and are stored under the lines lock; e.Data can be
            // null, which Has skips and Count never matches.
            process.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // The constructor returns only after a line starting with "Phone listening" appears,
            // or throws after 30 seconds.
            AppFixture.WaitFor(() => Has("Phone listening"), "phone listening");
        }

        /// <summary>
        /// Matches by prefix, so a command line with more text after it still counts; Count needs
        /// the whole line to be equal.
        /// </summary>
        public bool Has(string line)
        {
            lock (lines)
                return lines.Any(l => l != null && l.StartsWith(line));
        }

        public int Count(string line)
        {
            lock (lines)
                return lines.Count(l => l == line);
        }

        public void Type(string line)
        {
            // WriteLine adds a newline, so text holding \n sends several lines in one write.
            process.StandardInput.WriteLine(line);
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting for exit means a new PhoneProcess on the same port starts only after this
            // one is gone.
            process.WaitForExit();
        }
    }
}
