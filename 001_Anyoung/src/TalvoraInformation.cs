/*
 * Splits a colon-separated discovery reply into name, model code and version, and keeps the raw
 * text and sender address. The constructor is internal, and the browser only calls it after
 * checking the reply has at least four fields.
 */
using System;
using System.Net;

namespace Anyoung
{
    public class TalvoraInformation
    {
        internal TalvoraInformation(string message, IPAddress ipAddress)
        {
            RawMessage = message;
            IPAddress = ipAddress;

            // e.g: "<<ACK>>:Talvora N125:N125:v3.01.011"
            var splitted = message.Split(':');
            Name = splitted[1];
            ModelCode = splitted[2];
            Version = splitted[3];
        }

        public string RawMessage { get; }
        public string Name { get; }
        public string ModelCode { get; }
        public string Version { get; }
        public IPAddress IPAddress { get; }

        public override string ToString()
        {
            return $"{{ {Name} ({ModelCode}, {Version}): {IPAddress} }}";
        }
    }
}
