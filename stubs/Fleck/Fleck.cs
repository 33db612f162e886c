// Stand-in for Fleck, which NuGet here does not serve: the members that WebsocketServer calls, with
// the WebSocket protocol handed on to websocket-sharp.
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
            // A restarted program binds again while the closed connections of the old one wait.
            server.ReuseAddress = true;
        }

        /// <summary>
        /// Listens, and hands each new connection to config before its OnOpen fires.
        /// </summary>
        public void Start(Action<WebSocketConnection> config)
        {
            server.AddWebSocketService("/", () => new Session(config));
            server.Start();
        }

        /// <summary>
        /// Closes the connections and frees the port.
        /// </summary>
        public void Dispose()
        {
            server.Stop();
        }

        private class Session : WebSocketBehavior
        {
            private readonly WebSocketConnection connection;

            public Session(Action<WebSocketConnection> config)
            {
                connection = new WebSocketConnection(Send);
                config(connection);
            }

            protected override void OnOpen()
            {
                connection.OnOpen?.Invoke();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                    connection.OnMessage?.Invoke(e.Data);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                connection.OnClose?.Invoke();
            }
        }
    }

    public class WebSocketConnection
    {
        private readonly Action<string> send;

        internal WebSocketConnection(Action<string> send)
        {
            this.send = send;
        }

        public Action OnOpen { get; set; }
        public Action OnClose { get; set; }
        public Action<string> OnMessage { get; set; }

        public void Send(string message)
        {
            send(message);
        }
    }
}
