// Replacement for Lextm.SharpSnmpLib (not served here): the exception for a response with an error status.
using System.Linq;
using System.Net;

namespace Lextm.SharpSnmpLib.Messaging
{
    public sealed class ErrorException : SnmpException
    {
        private ErrorException(string message, IPAddress agent, ISnmpMessage body) : base(message)
        {
            Agent = agent;
            Body = body;
        }

        public IPAddress Agent { get; }

        /// <summary>
        /// The response that carried the error status.
        /// </summary>
        public ISnmpMessage Body { get; }

        public static ErrorException Create(string message, IPAddress agent, ISnmpMessage body)
        {
            var pdu = body.Pdu();
            var index = pdu.ErrorIndex.ToInt32();
            var text = string.Format("{0}. Agent: {1}; status: {2}; index: {3}", message, agent, (ErrorCode)pdu.ErrorStatus.ToInt32(), index);
            if (index > 0 && index <= pdu.Variables.Count)
            {
                text += "; oid: " + pdu.Variables.ElementAt(index - 1).Id;
            }

            return new ErrorException(text, agent, body);
        }
    }
}
