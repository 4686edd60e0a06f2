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
} 
