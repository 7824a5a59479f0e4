namespace Lantedor.ITS.Common.ITSCommon.DeviceComms
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using Lantedor.ITS.Common.ITSCommon.GPS.Nmea;
    using Lantedor.Sdk.Diagnostics.Logging.Core;

    /// <summary>
    /// Reads a serial port given by name, line by line, on a background thread and hands each line
    /// to ParseData. When no line arrives within ReadTimeout, DataTimeout is raised and reading
    /// goes on.
    /// </summary>
    public abstract class SerialParser : IDisposable
    {
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(SerialParser));
        private SerialPort _port;
        private volatile bool _running;

        public event EventHandler<NmeaTimeoutEventArgs> DataTimeout;

        /// <summary>
        /// Milliseconds to wait for a line; a GPS receiver sends every second.
        /// </summary>
        public int ReadTimeout { get; set; } = 5000;

        /// <summary>
        /// 4800 baud is the NMEA 0183 rate.
        /// </summary>
        public void Start(string portName, int baudRate = 4800)
        {
            _port = new SerialPort(portName, baudRate) { NewLine = "\n", ReadTimeout = ReadTimeout };
            _port.Open();
            _running = true;
            new Thread(ReadLines) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _running = false;
            _port?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        protected abstract void ParseData(string data);

        private void ReadLines()
        {
            while (_running)
            {
                string line;
                try
                {
                    line = _port.ReadLine();
                }
                catch (TimeoutException)
                {
                    DataTimeout?.Invoke(this, new NmeaTimeoutEventArgs { Message = $"No data on {_port.PortName} for {ReadTimeout} ms." });
                    continue;
                }
                catch (Exception ex)
                {
                    if (_running)
                        _logger.TraceError(ex, "Serial parser stopped reading " + _port.PortName);
                    return;
                }

                try
                {
                    ParseData(line);
                }
                catch (Exception ex)
                {
                    _logger.TraceError(ex, "Serial parser could not parse '" + line + "'");
                }
            }
        }
    }
}
