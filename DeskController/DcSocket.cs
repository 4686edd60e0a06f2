using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Networking.Sockets;

namespace DeskController
{
    /// <summary>
    /// One guest's connection, handed on by a NetworkServer.
    /// </summary>
    public abstract class DcSocket : IDisposable
    {
        public abstract string RemoteAddress { get; }

        /// <summary>
        /// Reads up to count bytes; 0 means that the connection has ended.
        /// </summary>
        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count);

        public abstract void Dispose();
    }

    /// <summary>
    /// A connection over a stream socket.
    /// </summary>
    public class StreamSocketData : DcSocket
    {
        private StreamSocket socket;
        private Stream input;

        public StreamSocketData(StreamSocket s)
        {
            socket = s;
            input = s.InputStream.AsStreamForRead();
        }

        public override string RemoteAddress
        {
            get { return socket.Information.RemoteAddress.DisplayName; }
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            return input.ReadAsync(buffer, offset, count);
        }

        public override void Dispose()
        {
            socket.Dispose();
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited; its exception is observed and dropped.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
