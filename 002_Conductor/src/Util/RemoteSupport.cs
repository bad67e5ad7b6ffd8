/*
 * Builds a ready-to-send support e-mail intent from the player's details and this phone's, leaving
 * it to the caller to start it.
 */
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Talvora.Core.Player;

namespace Conductor.Util
{
    public static class RemoteSupport
    {
        /// <summary>
        /// An e-mail to write, with what support needs to know of this phone and of the player
        /// (its information loaded first).
        /// </summary>
        public static Task<Intent> CreateRemoteSupportEmailAsync(this Context context, ITalvora talvora)
        {
            // Each fact gets one "Label: value" line; a player without ConnectionInfo gives an
            // empty Player IP line rather than failing.
            var body = new StringBuilder()
                .AppendLine($"Player: {talvora.Name}")
                .AppendLine($"Model: {talvora.Model}")
                .AppendLine($"Software version: {talvora.SystemSoftwareVersion}")
                .AppendLine($"Player IP: {talvora.ConnectionInfo?.IPV4Address}")
                .AppendLine($"App version: {context.GetAppVersion(true)}")
                .AppendLine($"Phone: {DeviceUtility.DeviceName}")
                .AppendLine($"Android: {DeviceUtility.OSVersion}")
                .AppendLine($"Phone IP: {context.GetIPAddress()}")
                .AppendLine($"Phone MAC: {context.GetMACAddress()}")
                .AppendLine($"Wi-Fi: {context.GetSSID()}");

            // ActionSendto with a bare mailto: address lets only mail apps take the intent, and
            // the user fills in the recipient.
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:"));
            intent.PutExtra(Intent.ExtraSubject, $"Remote support: {talvora.Name}");
            intent.PutExtra(Intent.ExtraText, body.ToString());
            // Nothing is awaited, so the task is already complete when it is returned.
            return Task.FromResult(intent);
        }
    }
}
