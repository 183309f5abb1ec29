// A plain stand-in for Unity's NetworkTransport (UNET), carried over TCP: each message is one frame,
// a 4-byte little-endian length and then the bytes. Every channel goes over the same stream, reliable and in order.
// Like Unity's, its state is per process. It is not Unity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public enum QosType { Reliable, Unreliable }

    public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }

    public class ConnectionConfig
    {
        byte channels;

        /// <summary>
        /// The QosType argument is ignored here and ids just count up from 0, whereas in Unity each
        /// channel keeps its own quality of service.
        /// </summary>
        public byte AddChannel(QosType value) { return channels++; }
    }

    public class HostTopology
    {
        internal readonly ConnectionConfig config;
        internal readonly int maxConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            config = defaultConfig;
            maxConnections = maxDefaultConnections;
        }
    }

    public static class NetworkTransport
    {
        const byte Ok = 0, WrongConnection = 2, Timeout = 6;

        static readonly object gate = new object();
        static readonly List<(int port, TcpListener listener)> hosts = new List<(int, TcpListener)>();
        static readonly Dictionary<int, TcpClient> connections = new Dictionary<int, TcpClient>();
        static readonly ConcurrentQueue<(NetworkEventType type, int host, int connection, byte[] data)> events = new ConcurrentQueue<(NetworkEventType, int, int, byte[])>();
        static int nextConnection = 1, generation;

        /// <summary>
        /// Does nothing in this stub; Unity's Init sets up the transport before any host is added.
        /// </summary>
        public static void Init() { }

        // Port 0 makes a client host; any other port listens on it.
        public static int AddHost(HostTopology topology, int port = 0, string ip = null)
        {
            lock (gate)
            {
                TcpListener listener = null;
                if (port != 0)
                {
                    listener = new TcpListener(ip == null ? IPAddress.Loopback : IPAddress.Parse(ip), port);
                    listener.Start();
                    int host = hosts.Count, gen = generation;
                    new Thread(() => Accept(listener, host, gen)) { IsBackground = true }.Start();
                }
                hosts.Add((port, listener));
                return hosts.Count - 1;
            }
        }

        // There is no websocket protocol here: on a port that a host already listens on, it shares that listener.
        public static int AddWebsocketHost(HostTopology topology, int port, string ip)
        {
            lock (gate)
            {
                if (!hosts.Exists(h => h.port == port && h.listener != null)) return AddHost(topology, port, ip);
                hosts.Add((port, null));
                return hosts.Count - 1;
            }
        }

        /// <summary>
        /// Blocks until the TCP connection is made or fails, unlike Unity's Connect, which returns
        /// at once and reports the outcome later through Receive; here a failure gives Timeout and
        /// connection id 0, with no event.
        /// </summary>
        public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
        {
            TcpClient tcp = new TcpClient();
            try { tcp.Connect(address, port); }
            catch (SocketException)
            {
                error = Timeout;
                return 0;
            }
            error = Ok;
            lock (gate) return Open(tcp, hostId, generation);
        }

        /// <summary>
        /// hostId and channelId are ignored: the message goes out on the one stream of that
        /// connection.
        /// </summary>
        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            TcpClient c;
            lock (gate) connections.TryGetValue(connectionId, out c);
            error = WrongConnection;
            if (c == null) return false;
            byte[] frame = new byte[size + 4];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), size);
            Array.Copy(buffer, 0, frame, 4, size);
            try
            {
                lock (c) c.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception e) when (e is System.IO.IOException || e is InvalidOperationException || e is ObjectDisposedException)
            {
                return false;
            }
            error = Ok;
            return true;
        }

        // The next event of any host in this process, or Nothing.
        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            (NetworkEventType type, int host, int connection, byte[] data) e;
            // channelId always stays 0 here, whereas Unity reports the channel that the message
            // was sent on.
            hostId = connectionId = channelId = receivedSize = 0;
            error = Ok;
            if (!events.TryDequeue(out e)) return NetworkEventType.Nothing;
            hostId = e.host;
            connectionId = e.connection;
            if (e.data != null)
            {
                receivedSize = Math.Min(e.data.Length, bufferSize);
                Array.Copy(e.data, buffer, receivedSize);
            }
            return e.type;
        }

        internal static void Reset()
        {
            lock (gate)
            {
                generation++;
                foreach ((int port, TcpListener listener) h in hosts) h.listener?.Stop();
                foreach (TcpClient c in connections.Values) c.Close();
                hosts.Clear();
                connections.Clear();
                events.Clear();
                nextConnection = 1;
            }
        }

        static void Accept(TcpListener listener, int host, int gen)
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    lock (gate)
                    {
                        if (gen != generation) tcp.Close();
                        else Open(tcp, host, gen);
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        static int Open(TcpClient tcp, int host, int gen)
        {
            tcp.NoDelay = true;
            int id = nextConnection++;
            connections[id] = tcp;
            events.Enqueue((NetworkEventType.ConnectEvent, host, id, null));
            new Thread(() => Read(tcp, host, id, gen)) { IsBackground = true }.Start();
            return id;
        }

        static void Read(TcpClient tcp, int host, int id, int gen)
        {
            try
            {
                System.IO.Stream s = tcp.GetStream();
                byte[] length = new byte[4];
                while (true)
                {
                    s.ReadExactly(length, 0, 4);
                    byte[] data = new byte[BitConverter.ToInt32(length, 0)];
                    s.ReadExactly(data, 0, data.Length);
                    lock (gate) if (gen == generation) events.Enqueue((NetworkEventType.DataEvent, host, id, data));
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
            lock (gate)
            {
                if (gen == generation && connections.Remove(id)) events.Enqueue((NetworkEventType.DisconnectEvent, host, id, null));
            }
            tcp.Close();
        }
    }
}
