// Stand-in for an NTCIP 1203 sign controller (see README "Stand-ins"): the SNMP agent on 127.0.0.1 that
// answers GET and SET from a SignObjects store, through the stubs/SharpSnmpLib codec: SNMP v1 and v2c with any
// community, and SNMPv3 for the one user of the data file, as the authoritative engine of the user-based security
// model (discovery, reports of failed checks, authenticated and encrypted requests and responses).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace NtcipSign
{
    public sealed class SignAgent : IDisposable
    {
        /// <summary>
        /// snmpEngineID (RFC 3411): enterprise 1206 (NEMA), then text.
        /// </summary>
        private static readonly OctetString EngineId = new OctetString(new byte[] { 0x80, 0x00, 0x04, 0xB6, 0x04 }.Concat(Encoding.ASCII.GetBytes("NtcipSign")).ToArray());
        /// <summary>
        /// This stays fixed at 1, unlike RFC 3414, where snmpEngineBoots grows at each restart. A
        /// restarted agent therefore starts its engine time again from 0 with the same boots value.
        /// </summary>
        private const int EngineBoots = 1;
        private const int TimeWindowSeconds = 150;

        private readonly UdpClient _socket;
        private readonly SignObjects _objects;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly OctetString _userName;
        private readonly IPrivacyProvider _privacy;
        private readonly Levels _userLevels;
        private readonly Dictionary<string, uint> _usmStats = new Dictionary<string, uint>();
        private volatile bool _disposed;

        /// <param name="dataFile">The sign's identity and preloaded objects (see sign.txt).</param>
        /// <param name="port">UDP port on 127.0.0.1; 0 takes a free one.</param>
        public SignAgent(string dataFile, int port)
        {
            _objects = SignObjects.Load(dataFile);
            if (_objects.User != null)
            {
                _userName = new OctetString(_objects.User[0]);
                _privacy = Privacy(_objects.User);
                _userLevels = (_privacy.AuthenticationProvider is DefaultAuthenticationProvider ? Levels.None : Levels.Authentication)
                    | (_privacy is DefaultPrivacyProvider ? Levels.None : Levels.Privacy);
            }

            _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)_socket.Client.LocalEndPoint).Port;
            new Thread(Serve) { IsBackground = true, Name = "NtcipSign" }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// snmpEngineTime: seconds since the agent started.
        /// </summary>
        private int EngineTime
        {
            get { return (int)_clock.Elapsed.TotalSeconds; }
        }

        /// <summary>
        /// Where each SET is written, and each SNMPv3 request that fails a security check other than a discovery; null
        /// writes nothing.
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
                    var response = Answer(MessageFactory.ParseMessage(request, request.Length, FindUser));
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
            if (request == null || message is ResponseMessage || message is ReportMessage)
            {
                return null;
            }

            // A v1 or v2c request is answered whatever its community is, while an agent under RFC
            // 1157 drops a request with a community it does not know.
            if (request.Version == VersionCode.V3)
            {
                var failed = CheckSecurity(request);
                if (failed != null)
                {
                    if (request.EngineId.GetRaw().Length > 0)
                    {
                        Log?.WriteLine("REPORT " + UsmStats.Name(failed));
                    }

                    _usmStats[failed.ToString()] = _usmStats.TryGetValue(failed.ToString(), out var count) ? count + 1 : 1;
                    return (request.Levels & Levels.Reportable) == 0 ? null
                        : new ReportMessage(request, EngineId, EngineBoots, EngineTime, new Variable(failed, new Counter32(_usmStats[failed.ToString()]))).ToBytes();
                }
            }

            var variables = request.Variables;
            // The user has access at its own security level only.
            var error = request.Version == VersionCode.V3 && (request.Levels & (Levels.Authentication | Levels.Privacy)) != _userLevels
                ? ErrorCode.AuthorizationError : ErrorCode.NoError;
            var index = 0;
            lock (_objects)
            {
                if (error != ErrorCode.NoError)
                {
                    // Answered with the request's bindings.
                }
                else if (message is SetRequestMessage)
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

                        // This is always noSuchInstance, while RFC 3416 gives noSuchObject when
                        // the OID names no object type the agent knows.
                        values.Add(new Variable(variables[i].Id, value ?? new Null(SnmpType.NoSuchInstance)));
                    }

                    if (error == ErrorCode.NoError)
                    {
                        variables = values;
                    }
                }
            }

            return request.Version == VersionCode.V3
                ? new ResponseMessage(request, EngineId, EngineBoots, EngineTime, error, index, variables).ToBytes()
                : new ResponseMessage(request.RequestId, request.Version, request.Community, error, index, variables).ToBytes();
        }

        /// <summary>
        /// The usmStats counter of the check of RFC 3414 3.2 that an SNMPv3 request fails; null when it passes.
        /// </summary>
        private ObjectIdentifier CheckSecurity(SnmpMessage request)
        {
            if (request.EngineId.ToHexString() != EngineId.ToHexString())
            {
                return UsmStats.UnknownEngineIds;
            }

            if (request.SecurityError != null)
            {
                return request.SecurityError;
            }

            if ((request.Levels & Levels.Authentication) != 0 && (request.EngineBoots != EngineBoots || Math.Abs(request.EngineTime - EngineTime) > TimeWindowSeconds))
            {
                return UsmStats.NotInTimeWindows;
            }

            return null;
        }

        private IPrivacyProvider FindUser(OctetString name)
        {
            return _userName != null && name.ToHexString() == _userName.ToHexString() ? _privacy : null;
        }

        /// <summary>
        /// The providers of the data file's user: name [MD5|SHA|SHA256 password [DES|AES|AES192|AES256 password]].
        /// </summary>
        private static IPrivacyProvider Privacy(string[] user)
        {
            IAuthenticationProvider auth = DefaultAuthenticationProvider.Instance;
            if (user.Length > 2)
            {
                var phrase = new OctetString(user[2]);
                switch (user[1])
                {
                    case "MD5":
                        auth = new MD5AuthenticationProvider(phrase);
                        break;
                    case "SHA":
                        auth = new SHA1AuthenticationProvider(phrase);
                        break;
                    case "SHA256":
                        auth = new SHA256AuthenticationProvider(phrase);
                        break;
                    default:
                        throw new InvalidDataException("Unknown authentication protocol " + user[1]);
                }
            }

            if (user.Length <= 4)
            {
                return new DefaultPrivacyProvider(auth);
            }

            var privacyPhrase = new OctetString(user[4]);
            switch (user[3])
            {
                case "DES":
                    return new DESPrivacyProvider(privacyPhrase, auth);
                case "AES":
                    return new AESPrivacyProvider(privacyPhrase, auth);
                case "AES192":
                    return new AES192PrivacyProvider(privacyPhrase, auth);
                case "AES256":
                    return new AES256PrivacyProvider(privacyPhrase, auth);
                default:
                    throw new InvalidDataException("Unknown privacy protocol " + user[3]);
            }
        }

        private static string Show(ISnmpData data)
        {
            var octets = data as OctetString;
            return octets != null && octets.GetRaw().Any(b => b < 32 || b > 126) ? BitConverter.ToString(octets.GetRaw()) : data.ToString();
        }
    }
}
