using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Talvora.Core.Player;
using Talvora.Core.Setting;

namespace Talvora.Core.Abstractions
{
    /// <summary>
    /// Pairing: a player shows a 6-digit passcode to a phone it doesn't know, and registers the
    /// phone when the phone sends that passcode back.
    /// </summary>
    public static class RegisterHelper
    {
        /// <summary>
        /// Whether this phone is registered and, if not, the passcode the player now shows;
        /// TalvoraPassCodeInfo.NotTalvora for an address where no player answers.
        /// </summary>
        public static async Task<TalvoraPassCodeInfo> GetPasscodeAsync(ITalvora talvora)
        {
            try
            {
                var answer = await ((TalvoraClient)talvora).RequestAsync("pair.status", new { phone = UserSetting.Setting.PhoneId }).ConfigureAwait(false);
                return new TalvoraPassCodeInfo((bool)answer["registered"], (string)answer["passcode"]);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is TimeoutException || ex is Newtonsoft.Json.JsonException)
            {
                return new TalvoraPassCodeInfo(false, TalvoraPassCodeInfo.NotTalvora);
            }
        }

        /// <summary>Registers this phone; the player refuses (TalvoraRequestException) a wrong passcode.</summary>
        public static Task RegisterAsync(ITalvora talvora, string passcode, string input) =>
            ((TalvoraClient)talvora).RequestAsync("pair.register", new { phone = UserSetting.Setting.PhoneId, passcode = input });

        /// <summary>Takes the passcode off the player's display.</summary>
        public static Task HidePasscodeAsync(ITalvora talvora) =>
            ((TalvoraClient)talvora).RequestAsync("pair.hide");
    }

    public class TalvoraPassCodeInfo
    {
        /// <summary>The passcode of an address where no player answers.</summary>
        public const string NotTalvora = "NOT_TALVORA";

        public TalvoraPassCodeInfo(bool isRegistered, string passcode)
        {
            IsRegistered = isRegistered;
            Passcode = passcode;
        }

        public bool IsRegistered { get; }
        public string Passcode { get; }
    }
}
