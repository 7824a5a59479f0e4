namespace Lantedor.ITS.Common.ITSCommon.DeviceComms
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Lantedor.Sdk.Diagnostics.Logging.Core;

    /// <summary>
    /// Receives TCP byte streams and hands every read to DataReceived. Given only a port it listens
    /// on all interfaces and reads each client that connects; given an address it connects to that
    /// device and reads it. Each connection is read on its own background thread.
    /// </summary>
    public abstract class TcpSocketParser : IDisposable
    {
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(TcpSocketParser));
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly IPAddress _ipAddress;
        private readonly int _port;
        private TcpListener _listener;
        private volatile bool _running;

        protected TcpSocketParser(int port)
        {
            _port = port;
        }

        protected TcpSocketParser(IPAddress ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;
        }

        public void Start()
        {
            _running = true;
            if (_ipAddress == null)
            {
                _listener = new TcpListener(IPAddress.Any, _port);
                _listener.Start();
                StartThread(AcceptClients);
            }
            else
            {
                var client = new TcpClient();
                client.Connect(_ipAddress, _port);
                StartReading(client);
            }
        }

        public void Stop()
        {
            _running = false;
            _listener?.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Called with the receive buffer and the number of bytes read into it. The buffer is reused
        /// for the next read, so keep a copy of anything needed later.
        /// </summary>
        protected abstract void DataReceived(byte[] buffer, int dataLength, string remoteHost);

        protected static string GetHexString(byte[] buffer, int dataLength)
        {
            return BitConverter.ToString(buffer, 0, dataLength).Replace("-", string.Empty);
        }

        private void AcceptClients()
        {
            while (_running)
            {
                try
                {
                    StartReading(_listener.AcceptTcpClient());
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    if (_running)
                        _logger.TraceError(ex, "Tcp parser stopped accepting clients on port " + _port);
                    return;
                }
            }
        }

        private void StartReading(TcpClient client)
        {
            lock (_clients)
                _clients.Add(client);
            StartThread(() => ReadClient(client));
        }

        private void ReadClient(TcpClient client)
        {
            var remoteHost = client.Client.RemoteEndPoint.ToString();
            var buffer = new byte[4096];
            try
            {
                var stream = client.GetStream();
                int count;
                while (_running && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    DataReceived(buffer, count, remoteHost);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                if (_running)
                    _logger.TraceError(ex, "Tcp parser lost the connection to " + remoteHost);
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }
    }
}
