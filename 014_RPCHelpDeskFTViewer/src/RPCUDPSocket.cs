// RPCUDPSocket: the UDP channel of the viewer. GetUDPPairInfo gives this end's "ip:port"
// to send to the host through the websocket (protocol 137); ConnectToHostUDP punches towards the host's pair info
// ("ip:port" entries separated by '|') until a datagram comes back; SendData/RecieveDataAsBinary then carry the byte
// stream in datagrams. Plain UDP: no retransmission (the transfer engines fall back to TCP/websocket on failure).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObbeZa
{
    public class RPCUDPSocket : IDisposable
    {
        private static readonly byte[] Punch = Encoding.ASCII.GetBytes("RPCUDPPUNCH");
        private const int MaxDatagram = 60000;
        private readonly UdpClient client;
        private readonly int index;
        private IPEndPoint remote;
        private readonly Queue<byte> received = new Queue<byte>();
        private Thread receiveThread;
        private volatile bool closed;

        public bool IsConnected { get; private set; }
        public bool IsConnectionFailed { get; private set; }
        // Milliseconds the punching took (used as the channel's round-trip estimate).
        public int UDPConnectionTime { get; private set; }
        public string remotepairinfo { get; set; }

        public RPCUDPSocket() : this(0)
        {
        }

        public RPCUDPSocket(int index)
        {
            this.index = index;
            client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        }

        public string GetUDPPairInfo(bool publicAddress)
        {
            int port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            return GetLocalIPAddress() + ":" + port;
        }

        private static string GetLocalIPAddress()
        {
            try
            {
                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    s.Connect("10.255.255.255", 1);
                    return ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                }
            }
            catch (Exception)
            {
                return IPAddress.Loopback.ToString();
            }
        }

        public void ConnectToHostUDP()
        {
            IsConnectionFailed = false;
            List<IPEndPoint> candidates = new List<IPEndPoint>();
            foreach (string entry in (remotepairinfo ?? string.Empty).Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = entry.LastIndexOf(':');
                IPAddress ip;
                int port;
                if (colon > 0 && IPAddress.TryParse(entry.Substring(0, colon).Trim(), out ip) && int.TryParse(entry.Substring(colon + 1), out port))
                    candidates.Add(new IPEndPoint(ip, port));
            }
            if (candidates.Count == 0)
            {
                IsConnectionFailed = true;
                RPCFTLog.WriteLogFile("UDP " + index + " : no remote pair info");
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            client.Client.ReceiveTimeout = 500;
            while (watch.ElapsedMilliseconds < 10000 && !IsConnected)
            {
                foreach (IPEndPoint ep in candidates)
                    client.Send(Punch, Punch.Length, ep);
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = client.Receive(ref from);
                    remote = from;
                    IsConnected = true;
                    if (!IsPunch(data))
                        lock (received) foreach (byte b in data) received.Enqueue(b);
                    client.Send(Punch, Punch.Length, from);
                }
                catch (SocketException)
                {
                }
            }
            UDPConnectionTime = (int)watch.ElapsedMilliseconds;
            if (!IsConnected)
            {
                IsConnectionFailed = true;
                RPCFTLog.WriteLogFile("UDP " + index + " : punching timed out");
                return;
            }
            client.Client.ReceiveTimeout = 0;
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true };
            receiveThread.Start();
        }

        private static bool IsPunch(byte[] data)
        {
            if (data.Length != Punch.Length)
                return false;
            for (int i = 0; i < data.Length; i++)
                if (data[i] != Punch[i])
                    return false;
            return true;
        }

        private void ReceiveLoop()
        {
            while (!closed)
            {
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = client.Receive(ref from);
                    if (IsPunch(data) || !from.Equals(remote))
                        continue;
                    lock (received)
                    {
                        foreach (byte b in data)
                            received.Enqueue(b);
                        Monitor.PulseAll(received);
                    }
                }
                catch (Exception)
                {
                    if (closed)
                        break;
                }
            }
            lock (received)
                Monitor.PulseAll(received);
        }

        public void SendData(byte[] data, int size)
        {
            if (!IsConnected || remote == null)
                throw new SocketException((int)SocketError.NotConnected);
            for (int offset = 0; offset < size; offset += MaxDatagram)
            {
                int len = Math.Min(MaxDatagram, size - offset);
                byte[] chunk = new byte[len];
                Buffer.BlockCopy(data, offset, chunk, 0, len);
                client.Send(chunk, len, remote);
            }
        }

        // Fills data with exactly size bytes; timeout -1 waits forever, 0 means 20 seconds.
        public void RecieveDataAsBinary(ref byte[] data, int size, int timeout)
        {
            int wait = timeout < 0 ? Timeout.Infinite : (timeout == 0 ? 20000 : timeout);
            Stopwatch watch = Stopwatch.StartNew();
            if (data == null || data.Length < size)
                data = new byte[size];
            lock (received)
            {
                while (received.Count < size)
                {
                    if (closed)
                        throw new SocketException((int)SocketError.NotConnected);
                    int left = wait == Timeout.Infinite ? Timeout.Infinite : wait - (int)watch.ElapsedMilliseconds;
                    if (wait != Timeout.Infinite && left <= 0)
                        throw new SocketException((int)SocketError.TimedOut);
                    Monitor.Wait(received, left);
                }
                for (int i = 0; i < size; i++)
                    data[i] = received.Dequeue();
            }
        }

        public void CloseConnection()
        {
            closed = true;
            IsConnected = false;
            try { client.Close(); } catch (Exception) { }
        }

        public void Dispose()
        {
            CloseConnection();
        }
    }
}
