using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObbeZa;
using Xunit;

namespace RPCFTViewer.Tests
{
    // The LAN channel every upload goes through, against a host stand-in on 127.0.0.1: the file's chunks arrive whole,
    // a reply the host writes in pieces is read as one, and a host that has closed the connection reads as 0
    public class SocketCommunicationTests
    {
        [Fact]
        public void FileChunksReachTheHostAndItsSplitReplyIsReadWhole()
        {
            byte[] file = Enumerable.Range(0, 120000).Select(i => (byte)(i * 31 + 7)).ToArray();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<byte[]> host = Task.Run(() =>
            {
                using (Socket viewerSide = listener.AcceptSocket())
                {
                    byte[] received = new byte[file.Length];
                    int got = 0;
                    while (got < file.Length)
                        got += viewerSide.Receive(received, got, file.Length - got, SocketFlags.None);
                    byte[] ack = BitConverter.GetBytes(got);
                    viewerSide.Send(ack, 0, 1, SocketFlags.None);
                    Thread.Sleep(100);
                    viewerSide.Send(ack, 1, 3, SocketFlags.None);
                    return received;
                }
            });
            try
            {
                using (var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    sock.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    App.connType = (int)App.ConnectionTypes.LAN_FULL_MODE;
                    SocketCommunication.GetInstance.SetSocketObject(sock);

                    for (int offset = 0; offset < file.Length; offset += 51200)
                    {
                        byte[] chunk = file.Skip(offset).Take(51200).ToArray();
                        SocketCommunication.GetInstance.Send(chunk, chunk.Length);
                    }
                    byte[] reply = new byte[4];
                    Assert.Equal(4, SocketCommunication.GetInstance.Receive(ref reply, 4));
                    Assert.Equal(file.Length, BitConverter.ToInt32(reply, 0));
                    Assert.Equal(file, host.Result);

                    Assert.Equal(0, SocketCommunication.GetInstance.Receive(ref reply, 4));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ReceiveWithoutAConnectedSocketReadsNothing()
        {
            App.connType = (int)App.ConnectionTypes.LAN_FULL_MODE;
            SocketCommunication.GetInstance.SetSocketObject((Socket)null);
            byte[] reply = new byte[4];
            Assert.Equal(0, SocketCommunication.GetInstance.Receive(ref reply, 4));
        }
    }
}
