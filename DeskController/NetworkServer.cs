using System;

namespace DeskController
{
    /// <summary>
    /// Receives the bound IPv4 address text once listening has started.
    /// </summary>
    public delegate void GetAddressHandler(string addr);
    public delegate void CreateNetworkHandler(NetworkServer sender, DcSocket sdata);
    public delegate void DisposeNetworkHandler(NetworkServer sender);
    public delegate void NetworkErrorHandler(NetworkServer sender, Exception ex);

    public enum NetworkType { WiFi, Bluetooth, Internet };

    /// <summary>
    /// Base of the servers that accept guests: reports the bound address, each new connection,
    /// each ended connection and each error through its events.
    /// </summary>
    public class NetworkServer
    {
        protected NetworkType nwtype;

        public event GetAddressHandler GetAddress;
        public event CreateNetworkHandler CreateNetwork;
        public event DisposeNetworkHandler DisposeNetwork;
        public event NetworkErrorHandler NetworkError;

        public NetworkType NetworkType { get { return nwtype; } }

        protected void TrigGetAddress(string addr)
        {
            GetAddress?.Invoke(addr);
        }

        protected void ExecCreateEvent(DcSocket sdata)
        {
            CreateNetwork?.Invoke(this, sdata);
        }

        /// <summary>
        /// Called by the connection that this server handed on, once it has ended.
        /// </summary>
        public void ExecDisposeEvent()
        {
            DisposeNetwork?.Invoke(this);
        }

        protected void ExecErrorEvent(Exception ex)
        {
            NetworkError?.Invoke(this, ex);
        }
    }
} 
