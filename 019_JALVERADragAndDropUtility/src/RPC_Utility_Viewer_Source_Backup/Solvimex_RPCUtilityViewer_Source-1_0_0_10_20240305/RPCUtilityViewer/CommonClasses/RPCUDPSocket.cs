using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZalleRix.CommonClasses
{
    // The viewer end of the peer-to-peer UDP channel (plain form): the pair info is "ip:port" of the local UDP socket,
    // exchanged over the WebSocket; data goes out in datagrams of at most 60 000 bytes and is read back as a byte stream.
    // It does no retransmission or NAT traversal.
    public class RPCUDPSocket : IDisposable
    {
        private const int MaxDatagram = 60000;
        private const byte HELLO = 0xFF;
        private UdpClient udp;
        private IPEndPoint remote;
        private Thread receiveThread;
        private readonly BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
        private byte[] pending;
        private int pendingOffset;

        public string remotepairinfo;
        public bool IsConnected { get; private set; }
        public bool IsConnectionFailed { get; private set; }
        public int UDPConnectionTime { get; private set; }

        public RPCUDPSocket()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        }

        public string GetUDPPairInfo()
        {
            string ip = string.IsNullOrEmpty(App.ViewerLocalIP) ? "127.0.0.1" : App.ViewerLocalIP;
            return ip + ":" + ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        // Sends a hello to the remote pair until the remote answers (up to 60 s).
        public void ConnectToHostUDP()
        {
            try
            {
                string[] parts = remotepairinfo.Split(':');
                remote = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
                Stopwatch sw = Stopwatch.StartNew();
                udp.Client.ReceiveTimeout = 500;
                while (sw.ElapsedMilliseconds < 60000)
                {
                    udp.Send(new byte[] { HELLO }, 1, remote);
                    try
                    {
                        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] data = udp.Receive(ref from);
                        if (from.Equals(remote))
                        {
                            UDPConnectionTime = Math.Max(1, (int)sw.ElapsedMilliseconds);
                            udp.Send(new byte[] { HELLO }, 1, remote);
                            if (!(data.Length == 1 && data[0] == HELLO))
                            {
                                received.Add(data);
                            }
                            IsConnected = true;
                            break;
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }
                if (!IsConnected)
                {
                    IsConnectionFailed = true;
                    return;
                }
                udp.Client.ReceiveTimeout = 0;
                receiveThread = new Thread(ReceiveLoop) { IsBackground = true };
                receiveThread.Start();
            }
            catch (Exception ex)
            {
                IsConnectionFailed = true;
                RPCViewerDnDLog.WriteLogFile("E @ ConnectToHostUDP : " + ex.ToString());
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                while (IsConnected)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    if (from.Equals(remote) && !(data.Length == 1 && data[0] == HELLO))
                    {
                        received.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsConnected)
                {
                    RPCViewerDnDLog.WriteLogFile("E @ ReceiveLoop : " + ex.ToString());
                }
                IsConnected = false;
            }
            received.CompleteAdding();
        }

        public void SendData(byte[] data, int size)
        {
            if (!IsConnected)
            {
                throw new SocketException((int)SocketError.NotConnected);
            }
            for (int offset = 0; offset < size; offset += MaxDatagram)
            {
                int count = Math.Min(MaxDatagram, size - offset);
                byte[] datagram = new byte[count];
                Buffer.BlockCopy(data, offset, datagram, 0, count);
                udp.Send(datagram, count, remote);
            }
        }

        // Fills data with exactly size bytes; timeout in ms (0 = 20 s, negative = no limit).
        public void RecieveDataAsBinary(ref byte[] data, int size, int timeout = 0)
        {
            int wait = timeout < 0 ? Timeout.Infinite : (timeout == 0 ? 20000 : timeout);
            int filled = 0;
            while (filled < size)
            {
                if (pending == null || pendingOffset >= pending.Length)
                {
                    if (!received.TryTake(out pending, wait))
                    {
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                    pendingOffset = 0;
                }
                int count = Math.Min(size - filled, pending.Length - pendingOffset);
                Buffer.BlockCopy(pending, pendingOffset, data, filled, count);
                pendingOffset += count;
                filled += count;
            }
        }

        public void CloseConnection()
        {
            IsConnected = false;
            udp.Close();
        }

        public void Dispose()
        {
            CloseConnection();
        }
    }
}
