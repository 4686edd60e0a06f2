// Stand-in for the Windows Runtime networking types (Windows.Networking, .Connectivity,
// .Sockets, Windows.Storage.Streams and the buffer and stream extensions), which Mono lacks.
// Only the members that DeskController calls, doing the real work over System.Net.Sockets.
// Which adapter stands for the internet connection is set by the environment variable
// WINRT_STUB_INTERNET_ADAPTER (an interface name such as "lo"); unset, there is no internet
// profile. Datagram sockets bind to that adapter's IPv4 address if it has one, else to every
// address. As in the Windows Runtime, the events are raised on thread-pool threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Networking
{
    public enum HostNameType { DomainName, Ipv4, Ipv6, Bluetooth }

    public sealed class HostName
    {
        public HostName(string name)
        {
            DisplayName = name;
            IPAddress ip;
            if (IPAddress.TryParse(name, out ip))
                Type = ip.AddressFamily == AddressFamily.InterNetwork ? HostNameType.Ipv4 : HostNameType.Ipv6;
        }

        public string DisplayName { get; private set; }
        public HostNameType Type { get; private set; }
        public IPInformation IPInformation { get; internal set; }
    }
}

namespace Windows.Networking.Connectivity
{
    public sealed class NetworkAdapter
    {
        internal NetworkInterface nic;
        public Guid NetworkAdapterId { get; internal set; }
    }

    public sealed class IPInformation
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }

    public sealed class ConnectionProfile
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }

    public static class NetworkInformation
    {
        static NetworkAdapter Adapter(NetworkInterface nic)
        {
            // Unlike the Windows Runtime, the id is not the adapter's own GUID but an MD5 of the
            // interface id, stable for the same interface.
            byte[] id = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(nic.Id));
            return new NetworkAdapter { nic = nic, NetworkAdapterId = new Guid(id) };
        }

        /// <summary>The adapter named by WINRT_STUB_INTERNET_ADAPTER, or null.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            string name = Environment.GetEnvironmentVariable("WINRT_STUB_INTERNET_ADAPTER");
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == name);
            return nic == null ? null : new ConnectionProfile { NetworkAdapter = Adapter(nic) };
        }

        /// <summary>The addresses of this machine's adapters that are up.</summary>
        public static IReadOnlyList<HostName> GetHostNames()
        {
            var list = new List<HostName>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Down)
                    continue;
                foreach (UnicastIPAddressInformation a in nic.GetIPProperties().UnicastAddresses)
                    list.Add(new HostName(a.Address.ToString()) { IPInformation = new IPInformation { NetworkAdapter = Adapter(nic) } });
            }
            return list;
        }

        internal static IPAddress InternetAddress()
        {
            ConnectionProfile p = GetInternetConnectionProfile();
            if (p == null)
                return IPAddress.Any;
            return p.NetworkAdapter.nic.GetIPProperties().UnicastAddresses
                .Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Any;
        }
    }
}

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocketInformation
    {
        public HostName RemoteAddress { get; internal set; }
    }

    public sealed class StreamSocket : IDisposable
    {
        TcpClient client;

        internal StreamSocket(TcpClient c)
        {
            client = c;
            InputStream = new SocketStream { stream = c.GetStream() };
            Information = new StreamSocketInformation { RemoteAddress = new HostName(((IPEndPoint)c.Client.RemoteEndPoint).Address.ToString()) };
        }

        public IInputStream InputStream { get; private set; }
        public StreamSocketInformation Information { get; private set; }

        public void Dispose()
        {
            client.Close();
        }
    }

    public sealed class StreamSocketListenerConnectionReceivedEventArgs
    {
        public StreamSocket Socket { get; internal set; }
    }

    public sealed class StreamSocketListener
    {
        TcpListener listener;

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        public Task BindEndpointAsync(HostName localHostName, string localServiceName)
        {
            listener = new TcpListener(IPAddress.Parse(localHostName.DisplayName), int.Parse(localServiceName));
            listener.Start();
            Task.Run(AcceptLoop);
            return Task.FromResult(0);
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient c = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs { Socket = new StreamSocket(c) });
            }
        }
    }

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        internal byte[] data;
        public HostName RemoteAddress { get; internal set; }
        public string RemotePort { get; internal set; }

        public DataReader GetDataReader()
        {
            return new DataReader(data);
        }
    }

    /// <summary>
    /// Unlike the Windows Runtime class, this socket has no Dispose, so nothing here closes its
    /// port or ends its receive loop.
    /// </summary>
    public sealed class DatagramSocket
    {
        UdpClient udp;

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public Task BindServiceNameAsync(string localServiceName)
        {
            // An empty service name throws FormatException here, whereas the Windows Runtime picks
            // a free port. Names such as "http" also fail here.
            udp = new UdpClient(new IPEndPoint(NetworkInformation.InternetAddress(), int.Parse(localServiceName)));
            Task.Run(ReceiveLoop);
            return Task.FromResult(0);
        }

        async Task ReceiveLoop()
        {
            while (true)
            {
                UdpReceiveResult r = await udp.ReceiveAsync().ConfigureAwait(false);
                MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs
                {
                    data = r.Buffer,
                    RemoteAddress = new HostName(r.RemoteEndPoint.Address.ToString()),
                    RemotePort = r.RemoteEndPoint.Port.ToString()
                });
            }
        }

        /// <summary>A stream whose flushed bytes go out as one datagram to the remote end.</summary>
        public Task<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            var ep = new IPEndPoint(IPAddress.Parse(remoteHostName.DisplayName), int.Parse(remoteServiceName));
            return Task.FromResult<IOutputStream>(new DatagramOutputStream { udp = udp, remote = ep });
        }
    }

    sealed class DatagramOutputStream : IOutputStream
    {
        internal UdpClient udp;
        internal IPEndPoint remote;
        MemoryStream pending = new MemoryStream();

        public Task<uint> WriteAsync(IBuffer buffer)
        {
            byte[] b = ((WindowsRuntimeBuffer)buffer).data;
            pending.Write(b, 0, b.Length);
            return Task.FromResult((uint)b.Length);
        }

        public async Task<bool> FlushAsync()
        {
            byte[] b = pending.ToArray();
            pending.SetLength(0);
            await udp.SendAsync(b, b.Length, remote).ConfigureAwait(false);
            return true;
        }

        public void Dispose()
        {
        }
    }

    public sealed class SocketStream : IInputStream
    {
        internal Stream stream;
    }
}

namespace Windows.Storage.Streams
{
    public enum ByteOrder { LittleEndian, BigEndian }

    public interface IBuffer
    {
    }

    public interface IInputStream
    {
    }

    public interface IOutputStream : IDisposable
    {
        Task<uint> WriteAsync(IBuffer buffer);
        Task<bool> FlushAsync();
    }

    sealed class WindowsRuntimeBuffer : IBuffer
    {
        internal byte[] data;
    }

    public sealed class DataReader
    {
        byte[] data;
        int pos;

        internal DataReader(byte[] d)
        {
            data = d;
        }

        public ByteOrder ByteOrder { get; set; }
        public uint UnconsumedBufferLength { get { return (uint)(data.Length - pos); } }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, pos, value, 0, value.Length);
            pos += value.Length;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new WindowsRuntimeBuffer { data = source };
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            // Only a SocketStream works here, and any other IInputStream throws
            // InvalidCastException. The Windows Runtime accepts any input stream.
            return ((global::Windows.Networking.Sockets.SocketStream)windowsRuntimeStream).stream;
        }
    }
}
