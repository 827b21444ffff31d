// Stand-in for UNET (Unity's networking): server, client and connections over real TCP on 127.0.0.1; events reach scripts on the main thread.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        internal NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    // Socket threads queue their events here; the engine's frame loop hands them out on the main thread.
    internal static class NetworkQueue
    {
        private static readonly ConcurrentQueue<Action> Events = new ConcurrentQueue<Action>();
        private static bool _hooked;

        internal static void Hook()
        {
            if (_hooked)
            {
                return;
            }
            _hooked = true;
            EngineHost.NetworkUpdate += Pump;
            EngineHost.Resetting += Reset;
        }

        internal static void Enqueue(Action action) => Events.Enqueue(action);

        internal static void StartThread(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        private static void Pump()
        {
            while (Events.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        private static void Reset()
        {
            NetworkServer.Manager = null;
            NetworkServer.Shutdown();
            NetworkServer.Handlers.Clear();
            foreach (var client in NetworkClient.All.ToArray())
            {
                client.Shutdown();
            }
            Events.Clear();
        }
    }

    /// <summary>
    /// Each connection carries its messages over one TCP socket here, ordered and reliable, while
    /// UNET sends over UDP through NetworkTransport with its own channels.
    /// </summary>
    public class NetworkConnection
    {
        public int connectionId;
        internal bool Closed;
        private readonly TcpClient _tcp;
        private readonly string _address;
        private readonly Dictionary<short, NetworkMessageDelegate> _handlers;
        private readonly Action<NetworkConnection> _lost;

        internal NetworkConnection(int id, TcpClient tcp, string address, Dictionary<short, NetworkMessageDelegate> handlers, Action<NetworkConnection> lost)
        {
            connectionId = id;
            _tcp = tcp;
            _address = address;
            _handlers = handlers;
            _lost = lost;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (Closed)
            {
                return false;
            }
            var writer = new NetworkWriter();
            writer.Write(msgType);
            writer.Write(0);
            msg.Serialize(writer);
            var frame = writer.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(2), frame.Length - 6);
            try
            {
                _tcp.GetStream().Write(frame);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return false;
            }
        }

        public override string ToString() => $"connectionId: {connectionId} address: {_address}";

        internal void Close()
        {
            Closed = true;
            try
            {
                _tcp.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _tcp.Close();
        }

        // Runs on the connection's own thread: one frame is the type (short), the payload length (int) and the payload.
        internal void ReadLoop()
        {
            try
            {
                var reader = new BinaryReader(_tcp.GetStream());
                while (true)
                {
                    var type = reader.ReadInt16();
                    var length = reader.ReadInt32();
                    var payload = reader.ReadBytes(length);
                    if (payload.Length < length)
                    {
                        break;
                    }
                    NetworkQueue.Enqueue(() => Dispatch(type, payload));
                }
            }
            catch (Exception)
            {
            }
            NetworkQueue.Enqueue(Lose);
        }

        internal void Lose()
        {
            if (!Closed)
            {
                Close();
                _lost(this);
            }
        }

        private void Dispatch(short type, byte[] payload)
        {
            if (Closed)
            {
                return;
            }
            if (_handlers.TryGetValue(type, out var handler))
            {
                handler(new NetworkMessage { msgType = type, conn = this, reader = new NetworkReader(payload) });
            }
            else
            {
                Debug.LogError($"Unknown message ID {type} connId:{connectionId}");
            }
        }
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static NetworkManager Manager;
        private static readonly List<NetworkConnection> Connections = new List<NetworkConnection>();
        private static TcpListener _listener;
        private static int _lastId;

        public static bool active { get; private set; }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => Handlers[msgType] = handler;

        public static void UnregisterHandler(short msgType) => Handlers.Remove(msgType);

        /// <summary>
        /// Returns nothing here; UNET's SendToAll returns a bool.
        /// </summary>
        public static void SendToAll(short msgType, MessageBase msg)
        {
            foreach (var conn in Connections.ToArray())
            {
                conn.Send(msgType, msg);
            }
        }

        public static void Shutdown()
        {
            _listener?.Stop();
            _listener = null;
            active = false;
            var connections = Connections.ToArray();
            Connections.Clear();
            foreach (var conn in connections)
            {
                conn.Close();
                Lost(conn);
            }
            Manager = null;
        }

        /// <summary>
        /// Internal here and tied to a manager, unlike UNET's public Listen(int); it accepts only
        /// connections to 127.0.0.1.
        /// </summary>
        internal static bool Listen(int port, NetworkManager manager)
        {
            NetworkQueue.Hook();
            Shutdown();
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"StartServer listen failed on port {port}: {e.Message}");
                return false;
            }
            _listener = listener;
            _lastId = 0;
            Manager = manager;
            active = true;
            NetworkQueue.StartThread(() => Accept(listener));
            return true;
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                tcp.NoDelay = true;
                var conn = new NetworkConnection(Interlocked.Increment(ref _lastId), tcp, tcp.Client.RemoteEndPoint?.ToString(), Handlers, Lost);
                NetworkQueue.Enqueue(() =>
                {
                    if (listener != _listener)
                    {
                        conn.Close();
                        return;
                    }
                    Connections.Add(conn);
                    // The manager is called directly here, while in UNET connecting and
                    // disconnecting arrive as the system messages MsgType.Connect and
                    // MsgType.Disconnect, so handlers registered for those types get no connect or
                    // disconnect events here.
                    if (Manager != null)
                    {
                        Manager.OnServerConnect(conn);
                    }
                });
                NetworkQueue.StartThread(conn.ReadLoop);
            }
        }

        private static void Lost(NetworkConnection conn)
        {
            Connections.Remove(conn);
            if (Manager != null)
            {
                Manager.OnServerDisconnect(conn);
            }
        }
    }

    public class NetworkClient
    {
        internal static readonly List<NetworkClient> All = new List<NetworkClient>();
        private readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection _connection;
        private bool _connected;

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => _handlers[msgType] = handler;

        public void UnregisterHandler(short msgType) => _handlers.Remove(msgType);

        public bool Send(short msgType, MessageBase msg)
        {
            if (!_connected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return _connection.Send(msgType, msg);
        }

        public void Shutdown()
        {
            _connected = false;
            _connection?.Close();
            All.Remove(this);
        }

        /// <summary>
        /// Internal here; UNET's NetworkClient has a public Connect that takes the server's address
        /// and port.
        /// </summary>
        internal void Connect(string address, int port, NetworkManager manager)
        {
            NetworkQueue.Hook();
            All.Add(this);
            var tcp = new TcpClient { NoDelay = true };
            var conn = _connection = new NetworkConnection(1, tcp, $"{address}:{port}", _handlers, lost =>
            {
                _connected = false;
                if (manager != null)
                {
                    manager.OnClientDisconnect(lost);
                }
            });
            NetworkQueue.StartThread(() =>
            {
                try
                {
                    tcp.Connect(address, port);
                }
                catch (Exception)
                {
                    NetworkQueue.Enqueue(conn.Lose);
                    return;
                }
                NetworkQueue.Enqueue(() =>
                {
                    if (!conn.Closed)
                    {
                        _connected = true;
                        if (manager != null)
                        {
                            manager.OnClientConnect(conn);
                        }
                    }
                });
                conn.ReadLoop();
            });
        }
    }
}
