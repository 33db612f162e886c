/*
 * Runs a websocket server on the loopback address and passes its traffic on through callbacks set
 * by other code. Incoming text goes to OnMessageReceived, and connects and disconnects raise
 * OnClientConnect and OnClientDisconnect. A single lazily created instance holds the server. Start
 * must run before any client can connect, and SendMessageToClient writes only to the last
 * connection accepted.
 */
using Fleck;
using Cytator.BluetoothTelephony.Common.Logger;
using System;

namespace Cytator.BluetoothTelephony.Net
{
    public class WebsocketServer
    {
        private WebSocketServer server;
        /// <summary>
        /// Holds the most recently accepted connection; each new client replaces it, and closing a
        /// connection does not clear it.
        /// </summary>
        private WebSocketConnection socket;

        private static WebsocketServer websocketServer;

        public Action<string> OnMessageReceived { get; set; }
        public Action OnClientConnect { get; set; }
        public Action OnClientDisconnect { get; set; }

        private string websocketLogSource = "WebSocketServer";

        private WebsocketServer()
        {
            Logger.WriteInfo(websocketLogSource, "Websocket Server init");
            server = new WebSocketServer("ws://127.0.0.1:6863");
        }

        public static WebsocketServer GetInstance()
        {
            if (websocketServer == null)
            {
                websocketServer = new WebsocketServer();
            }

            return websocketServer;
        }

        public void Start()
        {
            Logger.WriteInfo(websocketLogSource, "Websocket Server starting");

            server.Start(socket =>
            {
                // Runs once for each accepted connection and overwrites the stored socket.
                this.socket = socket as WebSocketConnection;
                // Handlers are added to any already set on the connection instead of replacing
                // them.
                socket.OnOpen = socket.OnOpen + OnOpen;
                socket.OnClose = socket.OnClose + OnClose;
                socket.OnMessage = socket.OnMessage + OnMessage;
            });

            Logger.WriteInfo(websocketLogSource, "Websocket Server started");
        }

        public void Stop()
        {
            server.Dispose();
        }

        private void OnMessage(string message)
        {
            // The callbacks are optional; if no handler is set, the message is dropped.
            if (OnMessageReceived != null)
            {
                OnMessageReceived(message);
            }
        }

        private void OnOpen()
        {
            if (OnClientConnect != null)
            {
                OnClientConnect();
            }

            Logger.WriteInfo(websocketLogSource, "Connected new client");
        }

        private void OnClose()
        {
            if (OnClientDisconnect != null)
            {
                OnClientDisconnect();
            }

            Logger.WriteInfo(websocketLogSource, "Client disconnected");
        }
        
        /// <summary>
        /// Sends to the single most recent connection only; with no client yet it logs and drops
        /// the message.
        /// </summary>
        public void SendMessageToClient(string message)
        {
            if (this.socket != null)
            {
                this.socket.Send(message);
            }
            else
            {
                Logger.WriteDebug("WebsocketServer", "this.socket is null");
            }
        }
    }
}
