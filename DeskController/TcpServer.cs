/*
 * Sets up a TCP listener and a UDP socket on the same port, then answers discovery datagrams and
 * hands each accepted stream connection to subscribers. Start returns at once, and the address,
 * new connections and failures arrive only through the inherited events. The UDP reply reads
 * localhost, which is assigned before that socket is created.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace DeskController
{
    public class TcpServer : NetworkServer
    {
        private StreamSocketListener listener;
        private DatagramSocket datagram;
        private HostName localhost;

        public TcpServer()
        {
            nwtype = NetworkType.WiFi;
        }

        public void Start(int port)
        {
            // Setup is not awaited, so callers learn of the bound address or a setup failure only
            // through the events.
            StartAsync(port).Forget();
        }

        private async Task StartAsync(int port)
        {
            try
            {
                ConnectionProfile icp = NetworkInformation.GetInternetConnectionProfile();
                try
                {
                    // Matches the IPv4 address on the internet adapter. No match, more than one, or
                    // no internet profile throws and falls back.
                    localhost = NetworkInformation.GetHostNames().Where(q => q.Type == HostNameType.Ipv4).Where(hn => hn.IPInformation != null && hn.IPInformation.NetworkAdapter != null && hn.IPInformation.NetworkAdapter.NetworkAdapterId == icp.NetworkAdapter.NetworkAdapterId).Single();
                }
                catch
                {
                    // If no IPv4 host name exists, First throws, and the outer catch reports it
                    // through the error event.
                    localhost = NetworkInformation.GetHostNames().Where(q => q.Type == HostNameType.Ipv4).First();
                }
                listener = new StreamSocketListener();
                listener.ConnectionReceived += OnConnectionReceived;
                await listener.BindEndpointAsync(localhost, port.ToString());
                // The address is reported only after the TCP bind succeeds, so a later UDP bind
                // failure yields an address event followed by an error event.
                TrigGetAddress(localhost.DisplayName);
                datagram = new DatagramSocket();
                datagram.MessageReceived += OnMessageReceived;
                // Binding by service name alone listens on every local address, so broadcasts can
                // reach it.
                await datagram.BindServiceNameAsync(port.ToString());
            }
            catch (Exception ex)
            {
                ExecErrorEvent(ex);
            }
        }

        private async void OnMessageReceived(DatagramSocket s, DatagramSocketMessageReceivedEventArgs a)
        {
            // Read or reply failures are swallowed and never reach the error event.
            try
            {
                DataReader dr = a.GetDataReader();
                dr.ByteOrder = ByteOrder.LittleEndian;
                byte[] inbf = new byte[dr.UnconsumedBufferLength];
                dr.ReadBytes(inbf);
                // Other datagrams get no answer; a match is answered at the sender's address and
                // port with "DeskContHost:" followed by the host address.
                if (Encoding.UTF8.GetString(inbf).StartsWith("DeskContGuest"))
                {
                    byte[] outbf = Encoding.UTF8.GetBytes("DeskContHost:" + localhost.DisplayName);
                    IOutputStream os = await s.GetOutputStreamAsync(a.RemoteAddress, a.RemotePort);
                    await os.WriteAsync(outbf.AsBuffer());
                    await os.FlushAsync();
                    os.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnConnectionReceived(StreamSocketListener l, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            try
            {
                // With no CreateNetwork subscriber, the wrapped socket is passed to nobody.
                ExecCreateEvent(new StreamSocketData(args.Socket));
            }
            catch (Exception ex)
            {
                ExecErrorEvent(ex);
            }
        }
    }
}
