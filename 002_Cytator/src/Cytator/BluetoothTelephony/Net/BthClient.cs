/*
 * Singleton that finds nearby Bluetooth devices, pairs with a chosen one and keeps a socket
 * connection open to it, exchanging JSON commands. Connecting starts two background loops that
 * share the client, the stream, the command queue and one cancellation token. connectionLoop
 * reconnects, queues a ping every four seconds and writes one queued command per pass;
 * dataMangementLoop reads incoming JSON and hands each object to CommandProcessor. lastOkPingDate
 * is refreshed on each successful dial and through NotifyPingOk, and it decides when a silent link
 * is dropped and redialled. StopServer must end the old loops before new ones start, and each real
 * status change is reported through OnStatusChanged.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Cytator.BluetoothTelephony.BL;
using Cytator.BluetoothTelephony.Common;
using Cytator.BluetoothTelephony.Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Cytator.BluetoothTelephony.Net
{
    public class BthClient
    {
        #region Local vars
        /// <summary>
        /// Winsock's invalid-argument code; a SocketException carrying it while dialling raises
        /// OnAppRestartRequested instead of going back to Connecting.
        /// </summary>
        private int WSAEINVAL = 10022;

        private const string currentLogSource = "BthClient";

        /// <summary>
        /// Seconds between pings queued by connectionLoop once connected.
        /// </summary>
        private const int pingFreequencySeconds = 4;

        /// <summary>
        /// With pings every 4 seconds, about three can go unanswered before connectionLoop closes
        /// the client and dials again.
        /// </summary>
        private const int disconnectAfterNoPingSeconds = 13;
        /// <summary>
        /// Replaced by StartScan and by connectionLoop after a disposed-client failure, so it is
        /// whichever client was created last.
        /// </summary>
        private InTheHand.Net.Sockets.BluetoothClient localClient;
        private System.Net.Sockets.NetworkStream connectionStream;

        /// <summary>
        /// Single instance, created on the first GetInstance call.
        /// </summary>
        static BthClient client;

        /// <summary>
        /// Task.Run over an async lambda that returns the loop's task. The loops contain no await,
        /// so each runs entirely on its pool thread and the outer task finishes only when the loop
        /// exits; StopServer waits on that.
        /// </summary>
        Task<Task> connectionTask;
        Task<Task> readDataTask;

        /// <summary>
        /// Captured when each loop starts, so StopServer can abort a loop that does not finish
        /// within its wait.
        /// </summary>
        Thread connectionTaskThread;
        Thread readDataTaskThread;

        /// <summary>
        /// Replaced on every StartConnectionMaintainer call and checked by both loops on every
        /// pass.
        /// </summary>
        CancellationTokenSource connectionCancellationToken;

        CommandProcessor commandProcessor;

        BthClientStatuses currentStatus = BthClientStatuses.Disconnected;

        /// <summary>
        /// Guards commandsQueue and the swap of connectionStream, so a queued command is not
        /// written while the stream is being replaced.
        /// </summary>
        Object lockObj = new Object();

        /// <summary>
        /// Starts at the current time, so the first connected pass queues a ping at once.
        /// </summary>
        DateTime nextPing = DateTime.Now;

        Guid mySspGuid = Guid.Parse("ee767d0a-0bfc-45e4-b150-bd81efdbc2aa");

        /// <summary>
        /// Because this starts at MinValue, the first authenticated pass finds the timeout passed
        /// and closes the client before dialling.
        /// </summary>
        DateTime lastOkPingDate = DateTime.MinValue;

        /// <summary>
        /// Pending outgoing commands, holding at most one per command name; they are sent oldest
        /// first, one per connectionLoop pass.
        /// </summary>
        List<CommandBase> commandsQueue = new List<CommandBase>();
        #endregion

        #region Public events
        /// <summary>
        /// Plain delegate fields, invoked on whatever thread raises them: discovery callbacks or
        /// the background loops.
        /// </summary>
        public Action<BluetoothDeviceInfo> OnDeviceDiscovered;
        public Action OnDeviceDiscoverComplete;
        public Action<BthClientStatuses, BthClientStatuses> OnStatusChanged;
        public Action OnNewPairCompleted;
        public Action OnAppRestartRequested;
        #endregion

        #region Get instance
        /// <summary>
        /// The SetStatus call here raises nothing, since the status already starts as Disconnected.
        /// </summary>
        private BthClient()
        {
            commandProcessor = CommandProcessor.GetInstance();

            SetStatus(BthClientStatuses.Disconnected);
        }

        public static BthClient GetInstance()
        {
            if (client == null)
                client = new BthClient();
            return client;
        }
        #endregion

        #region Get status
        public BthClientStatuses CurrentStatus
        {
            get
            {
                return currentStatus;
            }
        }
        #endregion

        #region Discover devices
        /// <summary>
        /// Replaces localClient with a fresh client whose inquiry lasts three seconds, then starts
        /// an asynchronous search. Results arrive through DiscoverDevicesProgress and
        /// DiscoverDevicesComplete. Returns without searching when no primary radio is found.
        /// </summary>
        public void StartScan()
        {
            BluetoothRadio radio = BluetoothRadio.PrimaryRadio;
            if (radio == null)
            {
                Logger.WriteInfo(currentLogSource, "No radio hardware or unsupported software stack");
                return;
            }

            localClient?.Close();
            localClient = new BluetoothClient();
            localClient.InquiryLength = new TimeSpan(0, 0, 3);


            var myEndpoint = new BluetoothEndPoint(radio.LocalAddress, mySspGuid);

            var bluetoothComponent = new BluetoothComponent(localClient);
            bluetoothComponent.DiscoverDevicesProgress += DiscoverDevicesProgress;
            bluetoothComponent.DiscoverDevicesComplete += DiscoverDevicesComplete;
            // Asks for up to 255 devices, including authenticated, remembered and unknown ones,
            // and does not limit the search to discoverable devices.
            bluetoothComponent.DiscoverDevicesAsync(255, true, true, true, false, null);
        }
        #endregion

        #region Discover devices: Devices progress update
        /// <summary>
        /// Progress can fire several times during one search; each batch of devices is passed on
        /// one by one.
        /// </summary>
        private void DiscoverDevicesProgress(object sender, DiscoverDevicesEventArgs e)
        {
            for (int i = 0; i < e.Devices.Length; i++)
            {
                DeviceDiscovered(e.Devices[i]);
            }
        }
        #endregion

        #region Maintain connection
        /// <summary>
        /// Returns at once; pairing and connecting run on a pool thread.
        /// </summary>
        public async void ConnectToClientAndMaintainConnection(BluetoothDeviceInfo device, bool forceStartConnectionMainainer = false)
        {
            Task.Run(async () => ConnectToClientAndMaintainConnectionInternal(device, forceStartConnectionMainainer));
        }

        /// <summary>
        /// An unknown device is only paired: success raises OnNewPairCompleted, and the status then
        /// returns to Disconnected without connecting. A remembered device is paired again. If that
        /// succeeds, or forceStartConnectionMainainer is set, running loops are stopped and new
        /// ones started; otherwise the status falls back to Disconnected.
        /// </summary>
        private async Task ConnectToClientAndMaintainConnectionInternal(BluetoothDeviceInfo device, bool forceStartConnectionMainainer)
        {
            SetStatus(BthClientStatuses.Connecting);

            var radio = BluetoothRadio.PrimaryRadio;

            if (!device.Remembered)
            {

                // Pairs with a fixed PIN; the result only drives logging and the pairing event.
                bool authenticated = BluetoothSecurity.PairRequest(device.DeviceAddress, "00000");

                if (authenticated)
                {
                    Logger.WriteInfo(currentLogSource, "Paired");
                }
                else
                {
                    Logger.WriteInfo(currentLogSource, "Not paired");
                }
                if (authenticated)
                    NewPairingCompleted();
                SetStatus(BthClientStatuses.Disconnected);
            }
            else
            {
                if (BluetoothSecurity.PairRequest(device.DeviceAddress, "00000") || forceStartConnectionMainainer)
                {
                    // Awaited so the old loops have ended before the new ones take over the shared
                    // fields.
                    await StopServer();
                    StartConnectionMaintainer(device);
                }
                else
                    SetStatus(BthClientStatuses.Disconnected);
            }
        }

        private void StartConnectionMaintainer(BluetoothDeviceInfo device)
        {
            // A fresh token source is needed because StopServer leaves the previous one cancelled.
            connectionCancellationToken = new CancellationTokenSource();
            connectionTask = Task.Run(async () => connectionLoop(device));
            readDataTask = Task.Run(async () => dataMangementLoop());
        }

        /// <summary>
        /// Runs every 500 ms until cancelled. Each authenticated pass first drops a link that has
        /// been silent too long. It then dials when not connected or queues a ping when one is due,
        /// and finally sends one queued command. The ping is only queued here; it leaves through
        /// ProcessCommandsQueue at the end of the same pass.
        /// </summary>
        private async Task connectionLoop(BluetoothDeviceInfo device)
        {
            connectionTaskThread = Thread.CurrentThread;

            Logger.WriteDebug(currentLogSource, "connectionLoop start");
            while (!connectionCancellationToken.IsCancellationRequested)
            {
                if (device.Authenticated)
                {
                    // For example, with the last good ping at t, the first pass after t+13 s
                    // closes the client; the check below then finds it disconnected and dials
                    // again in the same pass.
                    if (DateTime.Now > lastOkPingDate.AddSeconds(disconnectAfterNoPingSeconds))
                    {
                        Logger.WriteDebug(currentLogSource, "No good ping in " + disconnectAfterNoPingSeconds + " seconds. Closing current connection.");
                        localClient.Close();
                        SetStatus(BthClientStatuses.Connecting);
                    }

                    // Both the client and its underlying socket must report a connection.
                    if (!localClient.Connected || !localClient.Client.Connected)
                    {
                        try
                        {
                            BluetoothEndPoint ep = new BluetoothEndPoint(device.DeviceAddress, mySspGuid);

                            try
                            {
                                // A closed client throws ObjectDisposedException here; a new one
                                // is made but not connected, so it dials on the next pass.
                                localClient.Connect(ep);
                                Logger.WriteDebug(currentLogSource, "Using existing BTH client");
                            }
                            catch (ObjectDisposedException)
                            {
                                Logger.WriteDebug(currentLogSource, "Creating new BTH client");
                                localClient = new BluetoothClient();
                            }
                            // A failed dial sets the stream to null, which makes sends throw
                            // ConnectionLostException, so queued commands stay in the queue.
                            lock (lockObj)
                            {
                                if (localClient.Connected)
                                {
                                    connectionStream = localClient.GetStream();
                                    SetStatus(BthClientStatuses.Connected);
                                }
                                else
                                    connectionStream = null;
                            }

                            // Reset after every dial that did not throw, giving the new link a
                            // full 13 seconds before the timeout check.
                            lastOkPingDate = DateTime.Now;
                        }
                        catch (System.Net.Sockets.SocketException ex)
                        {
                            Logger.WriteDebug(currentLogSource, ex.Message);
                            Logger.WriteDebug(currentLogSource, "Bluetooth PrimaryRadio is" + (BluetoothRadio.PrimaryRadio != null ? " NOT" : "") + " null");
                            localClient.Close();


                            // On WSAEINVAL the status is left unchanged and the app is asked to
                            // restart.
                            if (ex.ErrorCode == WSAEINVAL)
                            {
                                SendAppRestartRequest();
                            }
                            else
                            {
                                SetStatus(BthClientStatuses.Connecting);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteDebug(currentLogSource, ex.Message);
                            localClient.Close();
                            SetStatus(BthClientStatuses.Connecting);
                        }
                    }
                    else
                    {
                        SetStatus(BthClientStatuses.Connected);

                        if (DateTime.Now > nextPing)
                        {
                            Logger.WriteInfo(currentLogSource, "Pinging...");
                            try
                            {
                                SendCommandToPhone(new PingCommand());
                            }
                            catch (ConnectionLostException)
                            {
                                SetStatus(BthClientStatuses.Connecting);
                                Logger.WriteInfo(currentLogSource, "Connection lost!");
                            }
                            catch (Exception)
                            {
                                SetStatus(BthClientStatuses.Connecting);
                            }

                            // The next ping is due 4 seconds after this one was queued.
                            nextPing = DateTime.Now.AddSeconds(pingFreequencySeconds);
                        }
                    }

                    // Only the head of the queue is sent per 500 ms pass, so a burst of commands
                    // drains over several passes.
                    ProcessCommandsQueue();
                }
                else
                {
                    Logger.WriteInfo(currentLogSource, "Device not authenricated.");
                }

                // Skipping the sleep after cancellation lets the loop end sooner while StopServer
                // waits.
                if (!connectionCancellationToken.IsCancellationRequested)
                    System.Threading.Thread.Sleep(500);
            }

            // Reached only after cancellation; the status then becomes Disconnected.
            localClient.Close();

            SetStatus(BthClientStatuses.Disconnected);
        }

        /// <summary>
        /// Returns the first network interface whose name contains "bluetooth" in any letter case,
        /// or null.
        /// </summary>
        private System.Net.NetworkInformation.NetworkInterface getBluetoothInterface()
        {
            System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            for (int i = 0; i < networkInterfaces.Length; i++)
            {
                if (networkInterfaces[i].Name.ToLower().IndexOf("bluetooth") >= 0)
                {
                    return networkInterfaces[i];
                }
            }

            return null;
        }

        /// <summary>
        /// For each address collection of the interface, logs only whether it is read-only.
        /// </summary>
        private void printInterfaceProperties(System.Net.NetworkInformation.NetworkInterface ni)
        {
            System.Net.NetworkInformation.IPInterfaceProperties ipProps = ni.GetIPProperties();
            Logger.WriteDebug(currentLogSource, "AnycastAddresses " + ipProps.AnycastAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "DhcpServerAddresses " + ipProps.DhcpServerAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "DnsAddresses " + ipProps.DnsAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "GatewayAddresses " + ipProps.GatewayAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "MulticastAddresses " + ipProps.MulticastAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "UnicastAddresses " + ipProps.UnicastAddresses.IsReadOnly.ToString());

            Logger.WriteDebug(currentLogSource, "WinsServersAddresses " + ipProps.WinsServersAddresses.IsReadOnly.ToString());
        }

        /// <summary>
        /// Polls every 250 ms and reads only while a readable stream is set. Any exception is
        /// logged and the loop carries on, so it runs until cancelled.
        /// </summary>
        private async Task dataMangementLoop()
        {
            readDataTaskThread = Thread.CurrentThread;
            Logger.WriteDebug(currentLogSource, "Start read data loop.");
            while (!connectionCancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (connectionStream != null && connectionStream.CanRead)
                    {
                        ProcessIncommingData();
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteDebug(currentLogSource, "GLOBAL read from socket exception: " + ex.ToString());
                }

                if (!connectionCancellationToken.IsCancellationRequested)
                    System.Threading.Thread.Sleep(250);
            }

            Logger.WriteDebug(currentLogSource, "Exit read data loop.");
        }


        /// <summary>
        /// Read blocks until data arrives. Reading then continues while more is already buffered,
        /// so back-to-back chunks form one string, which is then split into JSON objects and handed
        /// to CommandProcessor.
        /// </summary>
        private void ProcessIncommingData()
        {
            Byte[] data = new Byte[2048];
            String jsonString = "";

            do
            {
                int bytes = connectionStream.Read(data, 0, data.Length);

                if (bytes > 0)
                {
                    // Each byte is taken as one character, so only single-byte ASCII JSON is read
                    // correctly. Only the bytes this read returned are taken.
                    for (int i = 0; i < bytes; i++)
                    {
                        char c = (char)data[i];
                        // A NUL byte ends the current chunk; the rest of that chunk is skipped,
                        // but later chunks are still appended.
                        if (c == 0)
                            break;

                        jsonString += c;
                    }
                }
            }
            while (connectionStream.DataAvailable);

            Logger.WriteInfo(currentLogSource, "Message: " + jsonString);

            // A message is a single flat JSON object, ending at its first '}'; one read may hold
            // several. Empty reads produce no command.
            foreach (Match message in Regex.Matches(jsonString, @"\{[^}]*\}"))
            {
                CommandBase command = CommandProcessor.GetCommandFromJson(message.Value);
                commandProcessor.ProcessCommand(command);
            }
        }


        public void SendCommandToPhone(CommandBase command)
        {
            AddCommandToQueue(command);
        }

        /// <summary>
        /// Earlier entries with the same command name are removed before the new one is added at
        /// the end, e.g. queue [A, B] plus a new A gives [B, A].
        /// </summary>
        private void AddCommandToQueue(CommandBase command)
        {
            lock (lockObj)
            {
                commandsQueue
                    .Where(c => c.command == command.command)
                    .ToList()
                    .ForEach(c =>
                    {
                        Logger.WriteInfo(currentLogSource, "Removing existing command in the queue: " + command.command);
                        commandsQueue.Remove(c);
                    });

                commandsQueue.Add(command);
            }
        }

        /// <summary>
        /// Sends the head of the queue and removes it only on success; a failed send is swallowed
        /// and the same command is tried again on the next pass.
        /// </summary>
        private void ProcessCommandsQueue()
        {
            lock (lockObj)
            {
                if (commandsQueue.Count > 0)
                {
                    try
                    {
                        SendCommandToPhoneInternal(commandsQueue[0].command, commandsQueue[0].data);
                        commandsQueue.RemoveAt(0);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the JSON with CommandBuilder and writes it as ASCII; a missing stream or any
        /// write error becomes ConnectionLostException.
        /// </summary>
        private void SendCommandToPhoneInternal(string command, byte[] data = null)
        {
            if (connectionStream != null)
            {
                string commandJson = CommandBuilder.BuildCommandAndGetJson(command, data);
                byte[] commandArray = Encoding.ASCII.GetBytes(commandJson);
                try
                {
                    connectionStream.Write(commandArray, 0, commandArray.Length);
                }
                catch (Exception)
                {

                    throw new ConnectionLostException();
                }
            }
            else
            {
                throw new ConnectionLostException();
            }
        }

        /// <summary>
        /// Wait for finish maintain connection loop and close stream and client and server
        /// </summary>
        /// <returns></returns>
        public async Task StopServer(bool changeStatusToDisconnected=false)
        {
            // Cancelling first makes both loops leave at their next check; the stream is then
            // closed with a 300 ms timeout.
            if (connectionCancellationToken != null)
                connectionCancellationToken.Cancel();

            if (connectionStream != null)
                connectionStream.Close(300);

            if (connectionTask != null)
            {
                try
                {
                    // Each loop gets up to 2.5 seconds, and if it has not finished, its recorded
                    // thread is aborted. Errors are ignored, and the task field is cleared either
                    // way.
                    if(!connectionTask.Wait(2500) && connectionTaskThread != null)
                    {
                        connectionTaskThread.Abort();
                    }
                }
                catch (Exception) { }

                connectionTask = null;
            }
            
            if (readDataTask != null)
            {
                try
                {
                    if(!readDataTask.Wait(2500) && readDataTaskThread!=null)
                    {
                        readDataTaskThread.Abort();
                    }
                }
                catch (Exception) { }
                readDataTask = null;
            }
            // Status is set here only when asked; otherwise connectionLoop sets Disconnected
            // itself as it exits.
            if (changeStatusToDisconnected)
                SetStatus(BthClientStatuses.Disconnected);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Refreshes the time connectionLoop checks; if neither this call nor a successful dial
        /// comes within 13 seconds, the link is closed and redialled.
        /// </summary>
        public void NotifyPingOk()
        {
            lastOkPingDate = DateTime.Now;
        }

        private void DiscoverDevicesComplete(object sender, DiscoverDevicesEventArgs e)
        {
            if (OnDeviceDiscoverComplete != null)
                OnDeviceDiscoverComplete();
        }

        private void DeviceDiscovered(BluetoothDeviceInfo device)
        {
            if (OnDeviceDiscovered != null)
                OnDeviceDiscovered(device);
        }

        /// <summary>
        /// Raises OnStatusChanged, with the previous and new values, only when the status actually
        /// changes.
        /// </summary>
        private void SetStatus(BthClientStatuses status)
        {
            if (currentStatus != status)
            {
                BthClientStatuses prevStatus = currentStatus;
                currentStatus = status;
                StatusChanged(prevStatus, status);
            }
        }

        /// <summary>
        /// Handler exceptions are swallowed so the background loops keep running.
        /// </summary>
        private void StatusChanged(BthClientStatuses prevStatus, BthClientStatuses newStatus)
        {
            if (OnStatusChanged != null)
            {
                try
                {
                    OnStatusChanged(prevStatus, newStatus);
                }
                catch (Exception) { }
            }
        }

        private void NewPairingCompleted()
        {
            if (OnNewPairCompleted != null)
            {
                OnNewPairCompleted();
            }
        }

        /// <summary>
        /// Raised from connectionLoop after a WSAEINVAL socket error.
        /// </summary>
        private void SendAppRestartRequest()
        {
            if (OnAppRestartRequested != null)
            {
                OnAppRestartRequested();
            }
        }
        #endregion
    }
}
