// Stand-in for an NTCIP 1203 sign controller (see README "Stand-ins"): the SNMP agent on 127.0.0.1 that
// answers GET and SET from a SignObjects store, through the stubs/SharpSnmpLib codec.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace NtcipSign
{
    public sealed class SignAgent : IDisposable
    {
        private readonly UdpClient _socket;
        private readonly SignObjects _objects;
        private volatile bool _disposed;

        /// <param name="dataFile">The sign's identity and preloaded objects (see sign.txt).</param>
        /// <param name="port">UDP port on 127.0.0.1; 0 takes a free one.</param>
        public SignAgent(string dataFile, int port)
        {
            _objects = SignObjects.Load(dataFile);
            _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)_socket.Client.LocalEndPoint).Port;
            new Thread(Serve) { IsBackground = true, Name = "NtcipSign" }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// Where each SET is written; null writes nothing.
        /// </summary>
        public TextWriter Log { get; set; }

        public void Dispose()
        {
            _disposed = true;
            _socket.Close();
        }

        private void Serve()
        {
            while (!_disposed)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = _socket.Receive(ref from);
                    var response = Answer(MessageFactory.ParseMessage(request, request.Length));
                    if (response != null)
                    {
                        _socket.Send(response, response.Length, from);
                    }
                }
                catch (Exception ex) when (!_disposed && !(ex is ObjectDisposedException))
                {
                    Console.Error.WriteLine("NtcipSign: request dropped: " + ex.Message);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private byte[] Answer(ISnmpMessage message)
        {
            var request = message as SnmpMessage;
            if (request == null || message is ResponseMessage)
            {
                return null;
            }

            var variables = request.Variables;
            var error = ErrorCode.NoError;
            var index = 0;
            lock (_objects)
            {
                if (message is SetRequestMessage)
                {
                    error = _objects.Set(variables, request.Version, out index);
                    if (Log != null)
                    {
                        foreach (var variable in variables)
                        {
                            Log.WriteLine("SET {0} = {1}{2}", variable.Id, Show(variable.Data), error == ErrorCode.NoError ? "" : " -> " + error);
                        }
                    }
                }
                else
                {
                    var values = new List<Variable>();
                    for (var i = 0; i < variables.Count && error == ErrorCode.NoError; i++)
                    {
                        var value = _objects.Get(variables[i].Id.ToString());
                        if (value == null && request.Version == VersionCode.V1)
                        {
                            error = ErrorCode.NoSuchName;
                            index = i + 1;
                        }

                        values.Add(new Variable(variables[i].Id, value ?? new Null(SnmpType.NoSuchInstance)));
                    }

                    if (error == ErrorCode.NoError)
                    {
                        variables = values;
                    }
                }
            }

            return new ResponseMessage(request.RequestId, request.Version, request.Community, error, index, variables).ToBytes();
        }

        private static string Show(ISnmpData data)
        {
            var octets = data as OctetString;
            return octets != null && octets.GetRaw().Any(b => b < 32 || b > 126) ? BitConverter.ToString(octets.GetRaw()) : data.ToString();
        }
    }
}
