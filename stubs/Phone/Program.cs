// Stand-in for the phone: listens on 127.0.0.1:<port> for the program's RFCOMM link (a TCP
// connection through the InTheHand.Net.Personal stand-in), answers each ping with a pong, prints
// every other command, and sends each line typed on its input as an incoming call from that number.
using Cytator.BluetoothTelephony.Common;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Phone
{
    static class Program
    {
        /// <summary>
        /// The latest connection; the program opens a new one at each reconnect.
        /// </summary>
        private static NetworkStream current;

        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Phone listening on 127.0.0.1:" + args[0]);

            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string number;
            while ((number = Console.ReadLine()) != null)
            {
                try
                {
                    Send(current, new IncommingCallCommand(number.Trim()));
                }
                catch (Exception)
                {
                    Console.WriteLine("Not connected");
                }
            }
        }

        /// <summary>
        /// Commands arrive as flat JSON objects, so each one ends at its first '}'.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            current = stream;
            Console.WriteLine("Connected");
            var json = new StringBuilder();
            try
            {
                int code;
                while ((code = stream.ReadByte()) != -1)
                {
                    json.Append((char)code);
                    if (code != '}')
                        continue;

                    var command = CommandBase.ReadFromJsonString(json.ToString());
                    json.Clear();
                    if (command.command == TelephonyCommands.PING)
                        Send(stream, new PongCommand());
                    Console.WriteLine(command.command + (command.data != null ? " " + Encoding.UTF8.GetString(command.data) : ""));
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("Disconnected");
        }

        private static void Send(NetworkStream stream, CommandBase command)
        {
            var bytes = Encoding.ASCII.GetBytes(command.GetJson());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
