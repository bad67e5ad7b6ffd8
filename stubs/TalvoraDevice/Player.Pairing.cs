// Stand-in for the player device: pairing. A phone it doesn't know is shown a 6-digit passcode
// (printed here, as the player's display would show it) and is registered when it sends it back.
// Only a registered phone connects.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private readonly HashSet<string> _pairedPhones = new HashSet<string>();

        /// <summary>The passcode on the display, or null when none is shown.</summary>
        public string ShownPasscode { get; private set; }

        [Request("pair.status")]
        private object PairStatus(Session session, JObject p)
        {
            var phone = (string)p["phone"];
            lock (Gate)
            {
                if (_pairedPhones.Contains(phone))
                    return new { registered = true, passcode = (string)null };
                ShownPasscode ??= Random.Shared.Next(0, 1000000).ToString("D6");
                Console.WriteLine($"{Options.Name} shows the passcode {ShownPasscode}");
                return new { registered = false, passcode = ShownPasscode };
            }
        }

        [Request("pair.register")]
        private object PairRegister(Session session, JObject p)
        {
            lock (Gate)
            {
                if (ShownPasscode == null || (string)p["passcode"] != ShownPasscode)
                    throw new DeviceException("wrong passcode");
                _pairedPhones.Add((string)p["phone"]);
                ShownPasscode = null;
                return null;
            }
        }

        [Request("pair.hide")]
        private object PairHide(Session session, JObject p)
        {
            lock (Gate)
                ShownPasscode = null;
            return null;
        }

        [Request("connect")]
        private object Connect(Session session, JObject p)
        {
            var phone = (string)p["phone"];
            lock (Gate)
            {
                if (!_pairedPhones.Contains(phone))
                    throw new DeviceException("this phone is not registered");
            }
            session.Phone = phone;
            session.Connected = true;
            return null;
        }
    }
}
