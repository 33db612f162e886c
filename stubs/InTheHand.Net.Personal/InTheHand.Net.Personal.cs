// Stand-in for 32feet.NET (InTheHand.Net.Personal) and the Bluetooth radio, which these machines
// lack. The radio exists while bluetooth-standin.txt is in the current directory; each of its lines
// is a phone in range: "<address, 12 hex digits> <TCP port on 127.0.0.1> <name>". An RFCOMM link to
// a phone is a TCP connection to its port.
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly ulong address;

        public BluetoothAddress(ulong address)
        {
            this.address = address;
        }

        public static BluetoothAddress Parse(string text)
        {
            return new BluetoothAddress(ulong.Parse(text, NumberStyles.HexNumber));
        }

        public override string ToString()
        {
            return address.ToString("X12");
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            // The service GUID is ignored here, while the real class keeps it as Service.
            Address = address;
        }

        public BluetoothAddress Address { get; }
    }

    /// <summary>
    /// The phones of bluetooth-standin.txt, read anew each time they are asked for.
    /// </summary>
    internal static class StandInPhones
    {
        private const string FileName = "bluetooth-standin.txt";

        public static bool RadioExists
        {
            get { return File.Exists(FileName); }
        }

        /// <summary>
        /// Each phone as its address, port and name.
        /// </summary>
        public static List<string[]> Read()
        {
            if (!RadioExists)
                return new List<string[]>();

            return File.ReadAllLines(FileName)
                .Select(line => line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 3)
                .ToList();
        }

        public static string[] Find(BluetoothAddress address)
        {
            return Read().FirstOrDefault(fields => BluetoothAddress.Parse(fields[0]).ToString() == address.ToString());
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public class BluetoothRadio
    {
        public static BluetoothRadio PrimaryRadio
        {
            get { return StandInPhones.RadioExists ? new BluetoothRadio() : null; }
        }

        public BluetoothAddress LocalAddress
        {
            // Always address zero in this stub, while the real property gives the radio's own
            // address.
            get { return new BluetoothAddress(0); }
        }
    }

    public static class BluetoothSecurity
    {
        private static readonly HashSet<string> paired = new HashSet<string>();

        /// <summary>
        /// Any PIN pairs a listed phone, for the rest of the process.
        /// </summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            if (StandInPhones.Find(device) == null)
                return false;

            lock (paired)
                paired.Add(device.ToString());
            return true;
        }

        internal static bool IsPaired(BluetoothAddress device)
        {
            lock (paired)
                return paired.Contains(device.ToString());
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, string name)
        {
            DeviceAddress = address;
            DeviceName = name;
        }

        public BluetoothAddress DeviceAddress { get; }

        public string DeviceName { get; }

        public bool Remembered
        {
            get { return BluetoothSecurity.IsPaired(DeviceAddress); }
        }

        public bool Authenticated
        {
            get { return BluetoothSecurity.IsPaired(DeviceAddress); }
        }
    }

    public class DiscoverDevicesEventArgs : EventArgs
    {
        internal DiscoverDevicesEventArgs(BluetoothDeviceInfo[] devices)
        {
            Devices = devices;
        }

        public BluetoothDeviceInfo[] Devices { get; }
    }

    public class BluetoothClient
    {
        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private bool closed;

        public TimeSpan InquiryLength { get; set; }

        public Socket Client
        {
            get { return socket; }
        }

        public bool Connected
        {
            get { return !closed && StandInPhones.RadioExists && socket.Connected; }
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            if (closed)
                throw new ObjectDisposedException(nameof(BluetoothClient));
            if (!StandInPhones.RadioExists)
                throw new SocketException(10022);

            var phone = StandInPhones.Find(remoteEP.Address);
            if (phone == null)
                throw new SocketException(10060);
            socket.Connect(IPAddress.Loopback, int.Parse(phone[1]));
        }

        public NetworkStream GetStream()
        {
            return new NetworkStream(socket, true);
        }

        public void Close()
        {
            closed = true;
            socket.Close();
        }
    }

    public class BluetoothComponent
    {
        /// <summary>
        /// The client argument is ignored here, while the real component discovers through it.
        /// </summary>
        public BluetoothComponent(BluetoothClient client)
        {
        }

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;
        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        /// <summary>
        /// Reports every listed phone from a pool thread, first as progress, then as the result.
        /// </summary>
        public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state)
        {
            // The four filter flags and the client's InquiryLength are ignored. Every listed phone
            // up to maxDevices is reported at once, whereas the real discovery filters and runs a
            // timed inquiry.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var devices = new DiscoverDevicesEventArgs(StandInPhones.Read()
                    .Take(maxDevices)
                    .Select(fields => new BluetoothDeviceInfo(BluetoothAddress.Parse(fields[0]), fields[2]))
                    .ToArray());

                DiscoverDevicesProgress?.Invoke(this, devices);
                DiscoverDevicesComplete?.Invoke(this, devices);
            });
        }
    }
}
